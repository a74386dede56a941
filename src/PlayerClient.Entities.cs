using System;
using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	public partial class PlayerClient
	{
		protected HQType meHQ = HQType.NONE;
		protected HQLevelType meHQLevel = HQLevelType.NONE;
		protected HQLevelType meHQClaimBonus = HQLevelType.NONE;
		protected int miClaims;
		protected List<OrderInfo> maOrders = new List<OrderInfo>();

		public virtual HQType getHQ()
		{
			return meHQ;
		}

		public virtual HQLevelType getHQLevel()
		{
			return meHQLevel;
		}

		public virtual int getHQLevelInt()
		{
			return (int)meHQLevel + 1;
		}

		// The level whose upgrade gives one claim more, set by the founding order.
		public virtual HQLevelType getHQClaimBonus()
		{
			return meHQClaimBonus;
		}

		public virtual int getClaims()
		{
			return miClaims;
		}

		public virtual int getLevelClaims(HQLevelType eLevel)
		{
			InfoHQ pInfo = infos().HQ(getHQ());
			return ((eLevel == 0) ? pInfo.miClaims : pInfo.miClaimsPerUpgrade) + ((eLevel == getHQClaimBonus()) ? 1 : 0);
		}

		public virtual int getUpgradeResourceCost(ResourceType eResource, HQLevelType eLevel)
		{
			return infos().HQ(getHQ()).maiUpgradeResource[(int)eResource] * ((int)eLevel + 1);
		}

		// bCost: the stockpile plus money buys the level's resources.
		public virtual bool canUpgrade(bool bCost)
		{
			return getHQLevel() != HQLevelType.NONE && getHQLevel() < infos().HQLevelsNum() - 1 && (!bCost || getMoney(false) >= getNeededMoney(e => getUpgradeResourceCost(e, getHQLevel())));
		}

		// Money to buy what the stockpile lacks of a cost per resource.
		private int getNeededMoney(Func<ResourceType, int> getCost)
		{
			return infos().resources().Sum(p => getNeededResourceCost(p.meType, getCost(p.meType)));
		}

		// Still founding: the last allowed HQ does not stand yet.
		public virtual bool canFound(bool bTestSubsidiary)
		{
			return getHQLevel() == HQLevelType.NONE && !(bTestSubsidiary && isSubsidiary());
		}

		// Extra HQs are of the first one's type; NONE: any type that may still be founded.
		public virtual bool canFound(HQType eHQ)
		{
			return canFound(true) && (eHQ == HQType.NONE || getHQ() == HQType.NONE || getHQ() == eHQ);
		}

		// bFootprint: every tile of the HQ's footprint must be free, not only pTile.
		public virtual bool canFound(TileClient pTile, HQType eHQ, bool bFootprint = true)
		{
			if (!canFound(eHQ))
			{
				return false;
			}
			IEnumerable<TileClient> aTiles = (bFootprint && eHQ != HQType.NONE) ? HQClient.getHQFootprint(pTile, gameClient(), infos().HQ(eHQ)) : new[] { pTile };
			return aTiles.All(p => p.usable() && !p.isClaimed() && !p.isClaimBlock(getPlayer()));
		}

		private List<int> getOwnedIDs<T>(Dictionary<int, T> dEntities, Func<T, PlayerType> getOwner)
		{
			return dEntities.Where(p => getOwner(p.Value) == getPlayer()).Select(p => p.Key).ToList();
		}

		public virtual List<int> getHQList()
		{
			return getOwnedIDs(gameClient().getHQDictionary(), p => p.getOwner());
		}

		public virtual int getNumHQs()
		{
			return getHQList().Count;
		}

		public virtual List<int> getTileList()
		{
			return gameClient().tileClientAll().Where(p => p.getOwner() == getPlayer()).Select(p => p.getID()).ToList();
		}

		public virtual List<int> getBuildingList()
		{
			return getOwnedIDs(gameClient().getBuildingDictionary(), p => p.getOwner());
		}

		public virtual int getNumBuildings()
		{
			return getBuildingList().Count;
		}

		// Real: on tiles the player really owns (not taken over).
		public virtual int getRealBuildingCount(BuildingType eBuilding)
		{
			return getBuildingList().Count(i => isRealType(gameClient().buildingServer(i).tileServer(), eBuilding));
		}

		private bool isRealType(TileClient pTile, BuildingType eBuilding)
		{
			return pTile.isOwnerReal() && (eBuilding == BuildingType.NONE || pTile.getConstructionOrBuildingType() == eBuilding);
		}

		public virtual int getRealOrderBuildingCount()
		{
			return getBuildingList().Select(i => gameClient().buildingServer(i)).Count(p => p.tileServer().isOwnerReal() && infos().buildingClass(p.getClass()).meOrderType != OrderType.NONE);
		}

		public virtual List<int> getConstructionList()
		{
			return getOwnedIDs(gameClient().getConstructionDictionary(), p => p.getOwner());
		}

		public virtual int getNumConstructions()
		{
			return getConstructionList().Count;
		}

		public virtual int getRealConstructionCount(BuildingType eBuilding)
		{
			return getConstructionList().Count(i => isRealType(gameClient().constructionServer(i).tileServer(), eBuilding));
		}

		public virtual bool isRealConstructionAny()
		{
			return getRealConstructionCount(BuildingType.NONE) > 0;
		}

		public virtual List<int> getUnitList()
		{
			return getOwnedIDs(gameClient().getUnitDictionary(), p => p.getOwner());
		}

		public virtual int getNumUnits()
		{
			return getUnitList().Count;
		}

		public virtual bool canClaimTile(TileClient pTile)
		{
			return getClaims() > 0 && pTile.usable() && !pTile.isClaimed() && !pTile.isClaimBlock(getPlayer());
		}

		public virtual bool canReturnClaim(TileClient pTile, bool bSabotage, object pReason = null)
		{
			return pTile.getOwner() == getPlayer() && pTile.isOwnerReal() && pTile.isEmpty();
		}

		// A claim unit of the player's is on its way to build there.
		public virtual bool canCancelConstruct(TileClient pTile)
		{
			return getUnitList().Select(i => gameClient().getUnitDictionary()[i].getMissionInfo()).Any(p => p.meMission == MissionType.CONSTRUCT && p.miData == pTile.getID());
		}

		public virtual bool canConstruct(TileClient pTile, BuildingType eBuilding)
		{
			return canConstructPlayer(eBuilding, true) && canConstructTile(pTile, eBuilding, true);
		}

		// bTestClaim: an unclaimed tile needs a claim to spend on it. A mine needs a rate of one of its resources there.
		public virtual bool canConstructTile(TileClient pTile, BuildingType eBuilding, bool bTestClaim)
		{
			if (!pTile.usable() || !pTile.isEmpty() || pTile.getTotalUnitMissionCount(MissionType.CONSTRUCT) > 0 || (pTile.isClaimed() ? pTile.getOwner() != getPlayer() : (bTestClaim && !canClaimTile(pTile))))
			{
				return false;
			}
			int[] aiMining = infos().building(eBuilding).maiResourceMining;
			return !aiMining.Any(i => i > 0) || infos().resources().Any(p => aiMining[(int)p.meType] > 0 && pTile.getPotentialResourceRate(p.meType, 0) > 0);
		}

		// bTestCost: money buys the whole cost, resources the stockpile lacks included.
		public virtual bool canConstructPlayer(BuildingType eBuilding, bool bTestCost, object pReason = null)
		{
			return getHQLevel() != HQLevelType.NONE && canEverConstruct(eBuilding, true, true) && (!bTestCost || getMoney(false) >= getBuildingMoneyCost(eBuilding, false));
		}

		public virtual bool canEverConstruct(BuildingType eBuilding, bool bTestHQ, bool bTestAvailable = false)
		{
			return !(bTestHQ && !Utils.isBuildingValid(eBuilding, getHQ())) && !(bTestAvailable && gameClient().isBuildingUnavailable(eBuilding));
		}

		public virtual bool isAdjacentMining()
		{
			return infos().maPatents.Any(p => p.mbAdjacentMining && isPatentAcquiredLab((PatentType)p.miType));
		}

		public virtual bool isTeleportation()
		{
			return infos().maPatents.Any(p => p.mbTeleportation && isPatentAcquiredLab((PatentType)p.miType));
		}

		// bBase: the base cost alone, without buying what the stockpile lacks.
		public virtual int getBuildingMoneyCost(BuildingType eBuilding, bool bBase)
		{
			return infos().building(eBuilding).miBaseCost + (bBase ? 0 : getNeededMoney(e => getBuildingResourceCost(eBuilding, e)));
		}

		public virtual List<int> getBuildingResourceCost(BuildingType eBuilding)
		{
			return infos().building(eBuilding).maiResourceCost.ToList();
		}

		public virtual int getBuildingResourceCost(BuildingType eBuilding, ResourceType eResource)
		{
			return infos().building(eBuilding).maiResourceCost[(int)eResource];
		}

		public virtual List<OrderInfo> getOrderInfos(OrderType eOrder)
		{
			return maOrders.Where(p => p.meType == eOrder).ToList();
		}

		public virtual int countOrders(OrderType eOrder)
		{
			return getOrderInfos(eOrder).Count;
		}

		public virtual int getOrderCapacity(OrderType eOrder)
		{
			return getBuildingList().Count(i => infos().buildingClass(gameClient().buildingServer(i).getClass()).meOrderType == eOrder);
		}

		// Tenths of a turn worked off an order each update: 10, changed by the HQ's order modifier (percent).
		public virtual int getOrderRate(OrderType eOrder, TileClient pTile = null)
		{
			return Math.Max(1, 10 + ((getHQ() == HQType.NONE) ? 0 : infos().HQ(getHQ()).maiOrderModifier[(int)eOrder] / 10));
		}

		public virtual int getOrderTurns(OrderType eOrder, int iTime, TileClient pTile = null)
		{
			int iRate = getOrderRate(eOrder, pTile);
			return Math.Max(1, (iTime * 10 + iRate - 1) / iRate);
		}
	}
}
