/*
 * Adds the writes the server makes to a tile. init places the tile and sizes its arrays, so it
 * must run before any getter that reads them. Setters change one field each, and doUpdate runs the
 * timers down once per call, handing a tile back when its takeover ends.
 */
using System;
using System.Linq;

namespace Offworld.GameCore
{
	public class TileServer : TileClient
	{
		public TileServer(GameClient pGame)
		 : base(pGame)
		{
		}

		public virtual void init(GameServer pGame, int iID)
		{
			// The server game replaces the one given to the constructor.
			mGame = pGame;
			miID = iID;
			// Ids run row by row: with width 10, id 23 is x 3, y 2.
			miX = iID % pGame.gameSettings().miWidth;
			miY = iID / pGame.gameSettings().miWidth;
			meTerrain = pGame.infos().Globals.DEFAULT_TERRAIN;
			maeResourceLevel = Enumerable.Repeat(ResourceLevelType.NONE, (int)pGame.infos().resourcesNum()).ToArray();
			// Every player starts at the enum's zero value.
			maeVisibility = new VisibilityType[pGame.gameSettings().maPlayers.Count];
			maiSabotagedCount = new int[(int)pGame.infos().sabotagesNum()];
		}

		// bReal sets the real owner too; a takeover changes only the current owner.
		public virtual void setOwner(PlayerType ePlayer, bool bReal)
		{
			meOwner = ePlayer;
			if (bReal)
			{
				meRealOwner = ePlayer;
			}
		}

		public virtual void setVisibility(PlayerType ePlayer, VisibilityType eVisibility)
		{
			maeVisibility[(int)ePlayer] = eVisibility;
		}

		public virtual void increaseVisibility(PlayerType ePlayer, VisibilityType eVisibility)
		{
			// Only raises: a lower value never replaces a higher one, since enum order is
			// visibility order.
			if (eVisibility > getVisibility(ePlayer))
			{
				setVisibility(ePlayer, eVisibility);
			}
		}

		public virtual void changeResourceLevel(ResourceType eResource, int iChange)
		{
			// Clamped between NONE and the last level: with levels 0 to 3, level 2 plus 3 stays at
			// 3.
			maeResourceLevel[(int)eResource] = (ResourceLevelType)Utils.clamp((int)maeResourceLevel[(int)eResource] + iChange, (int)ResourceLevelType.NONE, (int)mGame.infos().resourceLevelsNum() - 1);
		}

		public virtual void setHQID(int iID)
		{
			miHQID = iID;
		}

		public virtual void setBuildingID(int iID)
		{
			miBuildingID = iID;
		}

		public virtual void setConstructionID(int iID)
		{
			miConstructionID = iID;
		}

		public virtual void setDoubleTime(int iTime)
		{
			miDoubleTime = iTime;
		}

		public virtual void setHalfTime(int iTime)
		{
			miHalfTime = iTime;
		}

		public virtual void setOverloadTime(int iTime)
		{
			miOverloadTime = iTime;
		}

		public virtual void setVirusTime(int iTime)
		{
			miVirusTime = iTime;
		}

		public virtual void setFrozenTime(int iTime)
		{
			miFrozenTime = iTime;
		}

		public virtual void setFrozenSabotage(SabotageType eSabotage)
		{
			meFrozenSabotage = eSabotage;
		}

		public virtual void setTakeoverTime(int iTime)
		{
			miTakeoverTime = iTime;
		}

		public virtual void setDefendTime(int iTime)
		{
			miDefendTime = iTime;
		}

		public virtual void setDefendSabotage(SabotageType eSabotage)
		{
			meDefendSabotage = eSabotage;
		}

		public virtual void setRevealDefendSabotage(bool bReveal)
		{
			mbRevealDefendSabotage = bReveal;
		}

		public virtual void setHologram(bool bHologram)
		{
			mbHologram = bHologram;
		}

		public virtual void setRevealBuilding(int iTeam, bool bReveal)
		{
			if (bReveal)
			{
				maiRevealBuildingTeams.Add(iTeam);
			}
			else
			{
				maiRevealBuildingTeams.Remove(iTeam);
			}
		}

		public virtual void setClaimBlockPlayer(PlayerType ePlayer)
		{
			meClaimBlockPlayer = ePlayer;
		}

		public virtual void setClaimBlockTime(int iTime)
		{
			miClaimBlockTime = iTime;
		}

		public virtual void setFirstClaimTurn(int iTurn)
		{
			miFirstClaimTurn = iTurn;
		}

		// The sabotage timers and the claim block lose one an update; a takeover run out gives the tile back to its real owner.
		public virtual void doUpdate()
		{
			// Each timer stops at 0 and never goes below it.
			miDoubleTime = Math.Max(0, miDoubleTime - 1);
			miHalfTime = Math.Max(0, miHalfTime - 1);
			miOverloadTime = Math.Max(0, miOverloadTime - 1);
			miVirusTime = Math.Max(0, miVirusTime - 1);
			miFrozenTime = Math.Max(0, miFrozenTime - 1);
			miDefendTime = Math.Max(0, miDefendTime - 1);
			miClaimBlockTime = Math.Max(0, miClaimBlockTime - 1);
			// A takeover ends only on its step down to 0: a time of 1 reverts on the next update,
			// and 0 does nothing. The real owner stays as it is.
			if (miTakeoverTime > 0 && --miTakeoverTime == 0)
			{
				setOwner(meRealOwner, false);
			}
		}

		public virtual void incrementSabotagedCount(SabotageType eSabotage)
		{
			// Counts how often each sabotage kind has hit this tile, indexed by its value.
			maiSabotagedCount[(int)eSabotage]++;
		}
	}
}
