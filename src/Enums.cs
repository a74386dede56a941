/*
 * Declares the game's enums. Data enums carry only NONE and get their other values by casting
 * indexes into the loaded data, while fixed enums name values that the code itself switches on or
 * sizes arrays by.
 */
namespace Offworld.GameCore
{
	// Data enums: the values index the Infos lists, loaded from Infos.xml.
	public enum ResourceType
	{
		NONE = -1
	}

	public enum BuildingType
	{
		NONE = -1
	}

	public enum BuildingClassType
	{
		NONE = -1
	}

	public enum SabotageType
	{
		NONE = -1
	}

	public enum BlackMarketType
	{
		NONE = -1
	}

	public enum HQType
	{
		NONE = -1
	}

	public enum HQLevelType
	{
		NONE = -1
	}

	public enum PatentType
	{
		NONE = -1
	}

	public enum PerkType
	{
		NONE = -1
	}

	public enum ModuleType
	{
		NONE = -1
	}

	public enum PersonalityType
	{
		NONE = -1
	}

	public enum CharacterType
	{
		NONE = -1
	}

	public enum HandicapType
	{
		NONE = -1
	}

	public enum BondType
	{
		NONE = -1
	}

	public enum RulesSetType
	{
		NONE = -1
	}

	public enum LocationType
	{
		NONE = -1
	}

	public enum TerrainType
	{
		NONE = -1
	}

	public enum IceType
	{
		/// <summary>
		/// WATER is fixed at 0, and NONE marks land, which canTerrainHaveBuilding requires.
		/// </summary>
		NONE = -1, WATER
	}

	public enum TechnologyType
	{
		NONE = -1
	}

	public enum TechnologyLevelType
	{
		NONE = -1
	}

	public enum EspionageType
	{
		NONE = -1
	}

	public enum EventGameType
	{
		NONE = -1
	}

	public enum UnitType
	{
		NONE = -1
	}

	public enum ResourceLevelType
	{
		NONE = -1
	}

	public enum AchievementType
	{
		NONE = -1
	}

	public enum TextType
	{
		NONE = -1
	}

	public enum HeightType
	{
		NONE = -1
	}

	public enum WindType
	{
		NONE = -1
	}

	// Fixed enums.
	public enum DirectionType
	{
		/// <summary>
		/// DIRECTION_NUM has the same value as NUM_TYPES, 6, which is the count of neighbour
		/// directions.
		/// </summary>
		NW, NE, E, SE, SW, W, NUM_TYPES, DIRECTION_NUM = NUM_TYPES
	}

	public enum OrderType
	{
		/// <summary>
		/// NUM_TYPES gives the length of arrays indexed by OrderType.
		/// </summary>
		NONE = -1, PATENT, RESEARCH, HACK, LAUNCH, NUM_TYPES
	}

	public enum MissionType
	{
		NONE = -1, CONSTRUCT, MINE, REPAIR
	}

	public enum VisibilityType
	{
		/// <summary>
		/// Values start at 1, so a default 0 is neither revealed nor visible.
		/// </summary>
		REVEALED = 1, VISIBLE
	}

	public enum AuctionType
	{
		NONE = -1, PATENT, BLACK_MARKET_SABOTAGE, TILE, TILE_BUILDING, CLAIM, PERK
	}

	public enum StatsType
	{
		RESOURCE, SABOTAGED, SABOTAGING, MISCELLANEOUS
	}

	public enum StatEventType
	{
		SABOTAGE, SABOTAGE_CAUGHT, UPGRADE
	}

	public enum GameOptionType
	{
		REVEAL_MAP
	}

	public enum SevenSolsType
	{
		/// <summary>
		/// WHOLESALE is 1, and any value other than NONE makes isSevenSols true.
		/// </summary>
		NONE = -1, WHOLESALE = 1
	}

	public enum PlayerType
	{
		NONE = -1
	}
}
