/*
 * Records what happens in a game as a flat, ordered list of named events, each holding its values
 * in a fixed order for its kind. The Add methods only append, and GameEvent turns an event into
 * one line of text for printing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	public class GameEvent
	{
		public string mzName;
		/// <summary>
		/// The values in the order the Add method lists them.
		/// </summary>
		public object[] maValues;

		public GameEvent(string zName, params object[] aValues)
		{
			mzName = zName;
			maValues = aValues;
		}

		public override string ToString()
		{
			// Collections other than strings print in brackets, so a list of 3 and 4 prints as [3
			// 4]. Strings are excluded because they are themselves enumerable.
			return mzName + " " + string.Join(" ", maValues.Select(p => (p is IEnumerable aList && !(p is string)) ? "[" + string.Join(" ", aList.Cast<object>()) + "]" : p));
		}
	}

	public class GameEventsServer
	{
		/// <summary>
		/// Public, and the methods here only append to it; the example prints it after the game.
		/// </summary>
		public List<GameEvent> maEvents = new List<GameEvent>();

		public virtual void AddAchievement(PlayerType ePlayer, AchievementType eAchievement)
		{
			maEvents.Add(new GameEvent("Achievement", ePlayer, eAchievement));
		}

		public virtual void AddClaimFinish(PlayerType ePlayer, int iTile)
		{
			maEvents.Add(new GameEvent("ClaimFinish", ePlayer, iTile));
		}

		public virtual void AddConstructionStarted(PlayerType ePlayer, BuildingType eBuilding, int iTile)
		{
			maEvents.Add(new GameEvent("ConstructionStarted", ePlayer, eBuilding, iTile));
		}

		public virtual void AddHQUpgrade(PlayerType ePlayer, HQLevelType eLevel)
		{
			maEvents.Add(new GameEvent("HQUpgrade", ePlayer, eLevel));
		}

		public virtual void AddHologramRevealed(PlayerType ePlayer, BuildingType eBuilding, int iTile)
		{
			maEvents.Add(new GameEvent("HologramRevealed", ePlayer, eBuilding, iTile));
		}

		public virtual void AddPatentSent(PlayerType eFrom, PlayerType eTo, PatentType ePatent)
		{
			maEvents.Add(new GameEvent("PatentSent", eFrom, eTo, ePatent));
		}

		public virtual void AddSteamStat(PlayerServer pPlayer, string zStat)
		{
			// Stores the player's number, not the player object.
			maEvents.Add(new GameEvent("SteamStat", pPlayer.getPlayer(), zStat));
		}

		public virtual void AddQuip(PlayerType eFrom, PlayerType eTo, TextType eText)
		{
			maEvents.Add(new GameEvent("Quip", eFrom, eTo, eText));
		}

		public virtual void AddSabotageReversalEvent(SabotageType eDefend, SabotageType eSabotage, int iTile, PlayerType eAttacker, PlayerType eDefender)
		{
			maEvents.Add(new GameEvent("SabotageReversal", eDefend, eSabotage, iTile, eAttacker, eDefender));
		}

		public virtual void AddSabotageEvent(TileServer pTile, PlayerType ePlayer, PlayerType eResourcesChanged, List<int> aiTiles, List<int> aiUnits, List<int> aiTileTimes, HashSet<PlayerType> aeReportPlayers, SabotageType eSabotage)
		{
			// The tile is stored by its id, and the other arguments are stored as passed.
			maEvents.Add(new GameEvent("Sabotage", pTile.getID(), ePlayer, eResourcesChanged, aiTiles, aiUnits, aiTileTimes, aeReportPlayers, eSabotage));
		}
	}
}
