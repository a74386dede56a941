/*
 * Declares the records that hold the game data, one class per kind of entry, each inheriting a
 * name and an index from InfoBase. Array fields hold one value per enum entry, and IndexAttribute
 * names which enum, so readers can size and index them. InfoGlobals gathers single game-wide
 * constants such as auction times and wholesale slots.
 */
using System;
using System.Collections.Generic;

namespace Offworld.GameCore
{
	// The enum an array field is indexed by; arrays without it are indexed by ResourceType.
	[AttributeUsage(AttributeTargets.Field)]
	public class IndexAttribute : Attribute
	{
		public Type meType;

		public IndexAttribute(Type eType)
		{
			meType = eType;
		}
	}

	public class InfoBase
	{
		/// <summary>
		/// zType is the entry's name as printed, and miType is its position, the value the matching
		/// enum is cast from.
		/// </summary>
		public string zType;
		public int miType;
	}

	public class InfoAchievement : InfoBase
	{
		public BuildingType meBuilding;
		public SabotageType meSabotage;
		public int miValue;
	}

	public class InfoBlackMarket : InfoBase
	{
		public TextType meName;
		public SabotageType meSabotage;
		/// <summary>
		/// meSabotage and miSabotageCount are what a won black market auction grants.
		/// </summary>
		public int miBondRatingChange, miNewClaims, miSabotageCount, miCost;
	}

	public class InfoBond : InfoBase
	{
		public bool mbNoBlackMarketSabotage;
		public int miInterestRate, miMaxDebt;
	}

	public class InfoBuilding : InfoBase
	{
		public TextType meName;
		public BuildingClassType meClass;
		public HQType meHQ;
		/// <summary>
		/// Indexed by ResourceType: input and output are fixed amounts per update, while mining is
		/// multiplied by the tile's rate.
		/// </summary>
		public int[] maiResourceInput, maiResourceOutput, maiResourceMining, maiResourceCost;
		/// <summary>
		/// Lets a tile with a positive rate of an input supply that input, waiving it.
		/// </summary>
		public bool mbSelfInput;
		/// <summary>
		/// miConstructionTime is the number of updates a construction needs before damage is added.
		/// miEntertainment is the number of points that entertainmentProfit prices.
		/// </summary>
		public int miBaseCost, miEntertainment, miEntertainmentModifier, miConstructionTime;
	}

	public class InfoBuildingClass : InfoBase
	{
		/// <summary>
		/// countRealBuildingOrderCount groups buildings by this value.
		/// </summary>
		public OrderType meOrderType;
	}

	public class InfoCharacter : InfoBase
	{
		/// <summary>
		/// One quip per HQ level.
		/// </summary>
		[Index(typeof(HQLevelType))] public TextType[] maeQuipUpgradeFirst;
		public TextType meQuipCaughtSabotage, meQuipHitSabotage;
	}

	public class InfoEspionage : InfoBase
	{
		public EventGameType meEventGame;
	}

	public class InfoEventGame : InfoBase
	{
		public int[] maiResourceChange;
		public int miTime;
	}

	public class InfoGlobals
	{
		public TerrainType DEFAULT_TERRAIN;
		public UnitType CLAIM_UNIT;
		public ResourceType ENERGY_RESOURCE, GAS_RESOURCE;
		public int START_MONEY, INITIAL_SHARES, MAJORITY_SHARES, DEBT_PAYMENT, AUCTION_TIME, AUCTION_TIME_BID, AUCTION_BID_INCREMENT, SCAN_RANGE, SCAN_DELAY, FOUND_MONEY;
		public int NUM_WHOLESALE_SLOTS, WHOLESALE_QUANTITY, WHOLESALE_DELAY, COLONY_SHARE_PRICE, LAUNCH_TIME, NEW_RESOURCE_CLAIM_BLOCK_TIME, TAKEOVER_DEFEND_TIME;
	}

	public class InfoHQ : InfoBase
	{
		public HQType meType;
		/// <summary>
		/// Only this resource earns the founding stockpile bonus.
		/// </summary>
		public ResourceType meBaseResource;
		/// <summary>
		/// One flag per direction, saying whether the footprint covers that neighbour.
		/// </summary>
		[Index(typeof(DirectionType))] public bool[] mabFootprint;
		public ResourceType[] maeResourceReplace;
		public int[] maiAIResourceMinCount, maiAIResourceMinRate, maiInitialStockpile, maiUpgradeResource;
		[Index(typeof(OrderType))] public int[] maiOrderModifier;
		[Index(typeof(SabotageType))] public int[] maiUpgradeSabotage;
		public bool mbAdjacentInputBonus, mbDoubleHack, mbEarlyEventAnnounce, mbLicensePatents;
		public int miAdjacentSabotageModifier, miBaseResourceModifier, miBlackMarketHostileTimeModifier, miBuildingHQLevel, miClaims, miClaimsPerUpgrade, miExtraHQs, miFrozenEffectModifier, miMovementModifier, miShares;
	}

	public class InfoHQLevel : InfoBase
	{
	}

	public class InfoHandicap : InfoBase
	{
		public int miAISabotageModifier, miAIStockRoll;
	}

	public class InfoIce : InfoBase
	{
		public int[] maiAverageResourceRate;
	}

	public class InfoLocation : InfoBase
	{
		/// <summary>
		/// Hours in one day, which getHours scales turns into.
		/// </summary>
		public int miHoursPerDay;
	}

	public class InfoModule : InfoBase
	{
		public ModuleType meType;
		public List<int> maiResourceCost;
		/// <summary>
		/// addColonyModule raises labor for mbLabor and housing for mbPopulation.
		/// </summary>
		public bool mbLabor, mbPopulation;
		public int miCost;
	}

	public class InfoPatent : InfoBase
	{
		public bool mbAdjacentMining, mbTeleportation;
		public int miTime, miValue;
	}

	public class InfoPerk : InfoBase
	{
		public PerkType meType;
		public bool mbOnFound, mbOnUpgrade;
		public int miMoney;
	}

	public class InfoPersonality : InfoBase
	{
		[Index(typeof(HQType))] public int[] maiHQModifier;
		[Index(typeof(OrderType))] public int[] maiOrderConstructRoll;
		public int miAuctionValueModifier, miBestConstructRoll, miBlackMarketRoll, miFoundMoneyDivisor, miFoundValueModifier, miReplaceNormalValue, miReplaceShippingValue, miSabotageValueModifier, miStockThreshold, miUpgradeRoll;
	}

	public class InfoResource : InfoBase
	{
		public ResourceType meType;
		public TextType meName;
		[Index(typeof(LocationType))] public int[] maiLocationAppearanceProb;
		/// <summary>
		/// Only tradable resources fill wholesale slots.
		/// </summary>
		public bool mbTrade;
		public int miMarketPrice;
	}

	public class InfoResourceLevel : InfoBase
	{
		public bool mbCanBomb;
		/// <summary>
		/// The stockpile bonus that an HQ founded on a tile at this level receives.
		/// </summary>
		public int miRate;
	}

	public class InfoRulesSet : InfoBase
	{
		public bool mbAIFoundFavorite, mbNoClaiming;
		public int miAIFoundMinLevel, miAISabotageModifier;
	}

	public class InfoSabotage : InfoBase
	{
		public UnitType meUnit;
		public bool mbAnnounce, mbAuctionTile, mbDefendSabotage, mbDoubleBuilding, mbFreezeBuilding, mbHalfBuilding, mbHostile, mbNewResource, mbOverloadBuilding, mbReturnClaim, mbRevealBuilding, mbTriggersDefense, mbVirusBuilding, mbWrongBuilding;
		public int miDamageBuilding, miDefendTime, miDestroyUnitRange, miEffectLength, miEffectRange, miEffectTime, miHarvestQuantity, miPlunderQuantity, miResourceLevelChange, miTakeoverTime;
	}

	public class InfoTechnologyLevel : InfoBase
	{
		/// <summary>
		/// Claims per HQ type at this technology level.
		/// </summary>
		[Index(typeof(HQType))] public int[] maiHQClaims;
	}

	public class InfoTerrain : InfoBase
	{
		public int[] maiResourceRate;
	}

	public class InfoUnit : InfoBase
	{
		public bool mbImmuneDestroy;
	}

	public class InfoText : InfoBase
	{
		public string mzText;
	}
}
