/*
 * Holds the options a game is built from: map size, seed, location, rules, options and the
 * calendar. It also holds one PlayerSettings per player, and the number of these fixes the player
 * count.
 */
using System.Collections.Generic;

namespace Offworld.GameCore
{
	public class GameSettings
	{
		public class PlayerSettings
		{
			public bool mbHuman;
			public PersonalityType mePersonality;
			public CharacterType meCharacter;
			public HandicapType meHandicap;
			/// <summary>
			/// Players sharing a team value make a team game.
			/// </summary>
			public int miTeam;
		}

		public int miWidth = 20;
		public int miHeight = 20;
		public int miSeed;
		public List<PlayerSettings> maPlayers = new List<PlayerSettings>();
		public LocationType meLocation;
		public RulesSetType meRulesSet;
		public SevenSolsType meSevenSols = SevenSolsType.NONE;
		public bool mbCampaign;
		public List<GameOptionType> maeGameOptions = new List<GameOptionType>();
		public int miTurnsPerDay = 100;
		// 0: no last day
		public int miLastDay;
	}
}
