using System;
using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	public class PlayerClient
	{
		protected GameClient mGame;
		protected PlayerType mePlayer;
		protected GameSettings.PlayerSettings mSettings;
		protected int miMoney;
		// zero or negative
		protected int miDebt;
		// bond rating steps bought on the black market
		protected int miBondRatingChange;
		protected int miSabotagedCount;
		protected int miColonyShares;
		protected bool mbSubsidiary;
		// thousandths of a unit
		protected int[] maiResourceStockpile;
		// shares of each player's company this player holds
		protected int[] maiSharesOwned;
		protected int[] maiSabotageCount;
		protected int[] maiPerkCount;
		protected HashSet<PatentType> maePatentAcquiredLab = new HashSet<PatentType>();

		protected HQType meHQ = HQType.NONE;
		protected HQLevelType meHQLevel = HQLevelType.NONE;
		protected HQLevelType meHQClaimBonus = HQLevelType.NONE;
		protected int miClaims;
		protected List<OrderInfo> maOrders = new List<OrderInfo>();

		public PlayerClient(GameClient pGame, PlayerType ePlayer)
		{
			mGame = pGame;
			mePlayer = ePlayer;
			mSettings = pGame.gameSettings().maPlayers[(int)ePlayer];
			miMoney = infos().Globals.START_MONEY;
			maiResourceStockpile = new int[(int)infos().resourcesNum()];
			maiSharesOwned = new int[(int)pGame.getNumPlayers()];
			maiSabotageCount = new int[(int)infos().sabotagesNum()];
			maiPerkCount = new int[(int)infos().perksNum()];
		}

		public virtual GameClient gameClient()
		{
			return mGame;
		}

		public virtual Infos infos()
		{
			return Globals.Infos;
		}

		public virtual PlayerType getPlayer()
		{
			return mePlayer;
		}

		public virtual int getTeam()
		{
			return mSettings.miTeam;
		}

		public virtual bool isHuman()
		{
			return mSettings.mbHuman;
		}

		// Nothing in the core hands a human's company to the AI.
		public virtual bool wasEverHuman()
		{
			return isHuman();
		}

		public virtual bool isHumanTeam()
		{
			return mGame.gameSettings().maPlayers.Any(p => p.mbHuman && p.miTeam == getTeam());
		}

		public virtual PersonalityType getPersonality()
		{
			return mSettings.mePersonality;
		}

		public virtual CharacterType getCharacter()
		{
			return mSettings.meCharacter;
		}

		public virtual HandicapType getHandicap()
		{
			return mSettings.meHandicap;
		}

		public virtual string getRealName()
		{
			return "Player " + ((int)mePlayer + 1);
		}

		// bNet: less the debt
		public virtual int getMoney(bool bNet)
		{
			return miMoney + (bNet ? miDebt : 0);
		}

		public virtual int getDebt()
		{
			return miDebt;
		}

		public virtual bool canPayDebt()
		{
			return miDebt < 0 && miMoney >= Math.Min(infos().Globals.DEBT_PAYMENT, -miDebt);
		}

		// Bonds are listed best first: the rating is the first whose ceiling covers the debt (iDebt and iExtra are
		// negative), moved by the black market's changes when bBlackMarket. It reads the debt alone, so iMultiplier
		// and iMedianRevenue are left as given.
		public virtual BondType calculateBondRating(int iDebt, int iExtra, ref int iInterestRate, ref int iMultiplier, ref int iMedianRevenue, bool bBlackMarket)
		{
			int iLast = (int)infos().bondsNum() - 1;
			int iBond = 0;
			while (iBond < iLast && infos().bond((BondType)iBond).miMaxDebt < -(iDebt + iExtra))
			{
				iBond++;
			}
			BondType eBond = (BondType)(bBlackMarket ? Utils.clamp(iBond + miBondRatingChange, 0, iLast) : iBond);
			iInterestRate = infos().bond(eBond).miInterestRate;
			return eBond;
		}

		public virtual BondType getBondRating()
		{
			int i = 0;
			return calculateBondRating(miDebt, 0, ref i, ref i, ref i, true);
		}

		// The rating once negative found money has become debt.
		public virtual BondType calculateBondRatingFound()
		{
			int i = 0;
			return calculateBondRating(miDebt, Math.Min(0, mGame.getFoundMoney()), ref i, ref i, ref i, true);
		}

		public virtual int getInterestRate(BondType eBond = BondType.NONE)
		{
			return infos().bond((eBond == BondType.NONE) ? getBondRating() : eBond).miInterestRate;
		}

		// bNegative: a stockpile drawn below zero reads as it is, else as zero
		public virtual int getResourceStockpile(ResourceType eResource, bool bNegative)
		{
			return bNegative ? maiResourceStockpile[(int)eResource] : Math.Max(0, maiResourceStockpile[(int)eResource]);
		}

		public virtual int getWholeResourceStockpile(ResourceType eResource, bool bNegative)
		{
			return getResourceStockpile(eResource, bNegative) / 1000;
		}

		public virtual int getNeededResourceCost(ResourceType eResource, int iQuantity)
		{
			return mGame.marketServer().calculateBuyCost(eResource, Math.Max(0, iQuantity - getWholeResourceStockpile(eResource, false)));
		}

		// The resource the player's HQ type uses in eResource's place.
		private ResourceType resourceReplaced(ResourceType eResource)
		{
			ResourceType eReplace = (getHQ() == HQType.NONE) ? ResourceType.NONE : infos().HQ(getHQ()).maeResourceReplace[(int)eResource];
			return (eReplace == ResourceType.NONE) ? eResource : eReplace;
		}

		public virtual ResourceType getEnergyResource()
		{
			return resourceReplaced(infos().Globals.ENERGY_RESOURCE);
		}

		public virtual ResourceType getGasResource()
		{
			return resourceReplaced(infos().Globals.GAS_RESOURCE);
		}

		// market value of each tradable stockpile
		private IEnumerable<int> stockpileValues()
		{
			return infos().resources().Where(p => p.mbTrade).Select(p => getWholeResourceStockpile(p.meType, false) * mGame.marketServer().getWholePrice(p.meType));
		}

		public virtual int calculateCashResourceValue()
		{
			return getMoney(true) + stockpileValues().Sum();
		}

		// A launch sends one stockpile away at its market value.
		public virtual int getBestLaunchProfit()
		{
			return stockpileValues().DefaultIfEmpty().Max();
		}

		private IEnumerable<InfoBuilding> buildingInfos()
		{
			return getBuildingList().Select(i => infos().building(mGame.buildingServer(i).getType()));
		}

		public virtual int getEntertainment()
		{
			return buildingInfos().Sum(p => p.miEntertainment);
		}

		// The company's worth: cash, stockpiles at market value and buildings at base cost.
		public virtual int calculateTotalStockValue(int iExtraMoney)
		{
			return calculateCashResourceValue() + iExtraMoney + buildingInfos().Sum(p => p.miBaseCost);
		}

		public virtual int getSharesOwned(PlayerType ePlayer)
		{
			return maiSharesOwned[(int)ePlayer];
		}

		public virtual int countOwnSharesOwned()
		{
			return getSharesOwned(mePlayer);
		}

		public virtual int countTotalSharesOwned()
		{
			return maiSharesOwned.Sum();
		}

		// shares of this company held by the players other than eSkip
		private int countSharesHeld(PlayerType eSkip)
		{
			int iCount = 0;
			for (PlayerType ePlayer = 0; ePlayer < mGame.getNumPlayers(); ePlayer++)
			{
				if (ePlayer != eSkip)
				{
					iCount += mGame.playerClient(ePlayer).getSharesOwned(mePlayer);
				}
			}
			return iCount;
		}

		public virtual int getSharesAvailable()
		{
			return mGame.getInitialShares() - countSharesHeld(PlayerType.NONE);
		}

		public virtual int getSharesBoughtRivals()
		{
			return countSharesHeld(mePlayer);
		}

		public virtual int getSharePrice()
		{
			return Math.Max(1, calculateTotalStockValue(0) / mGame.getInitialShares());
		}

		public virtual int getBuySharePrice(PlayerType ePlayer)
		{
			return mGame.playerClient(ePlayer).getSharePrice();
		}

		public virtual int getSellSharePrice(PlayerType ePlayer)
		{
			return getBuySharePrice(ePlayer);
		}

		public virtual bool canBuyShares(PlayerType ePlayer, bool bMoney)
		{
			return !mbSubsidiary && mGame.playerClient(ePlayer).getSharesAvailable() > 0 && (!bMoney || miMoney >= getBuySharePrice(ePlayer));
		}

		public virtual bool canSellShares(PlayerType ePlayer)
		{
			return getSharesOwned(ePlayer) > 0;
		}

		public virtual int getBuyoutPercent(PlayerType ePlayer)
		{
			return getSharesOwned(ePlayer) * 100 / mGame.getInitialShares();
		}

		public virtual int getTotalBuyoutPrice(PlayerType ePlayer)
		{
			return (mGame.getInitialShares() - getSharesOwned(ePlayer)) * getBuySharePrice(ePlayer);
		}

		// No share is left to buy: only a buyout gains more.
		public virtual bool canOnlyBuyout(PlayerType ePlayer)
		{
			return mGame.playerClient(ePlayer).getSharesAvailable() == 0;
		}

		// A holder of the majority of another live company's shares may buy it out.
		public virtual bool canBuyout(PlayerType ePlayer, bool bMoney)
		{
			return ePlayer != mePlayer && !mbSubsidiary && !mGame.playerClient(ePlayer).isSubsidiary() && getSharesOwned(ePlayer) >= mGame.getMajorityShares() && (!bMoney || miMoney >= getTotalBuyoutPrice(ePlayer));
		}

		// iMoney's part for one share
		public virtual int getDividend(int iMoney)
		{
			return iMoney / mGame.getInitialShares();
		}

		public virtual bool isSubsidiary()
		{
			return mbSubsidiary;
		}

		public virtual bool isWinEligible()
		{
			return !mbSubsidiary;
		}

		public virtual int getColonySharesOwned()
		{
			return miColonyShares;
		}

		public virtual bool canBuyColonyModule(ModuleType eModule)
		{
			return !mbSubsidiary && mGame.getSevenSols() == (SevenSolsType)0;
		}

		public virtual int getModuleMoneyCost(ModuleType eModule)
		{
			return infos().module(eModule).miCost;
		}

		public virtual bool canBuyColonyShares(bool bMoney)
		{
			return !mbSubsidiary && mGame.isSevenSols() && (!bMoney || miMoney >= mGame.getSharePrice());
		}

		public virtual bool canSupplyWholesale(int iSlot)
		{
			return !mbSubsidiary && mGame.getSevenSols() == SevenSolsType.WHOLESALE && iSlot >= 0 && iSlot < infos().Globals.NUM_WHOLESALE_SLOTS;
		}

		// A supplied slot gives a colony share: its goods count toward the share price at market value, money pays the rest.
		public virtual int getWholesaleMoneyCost(int iSlot)
		{
			List<int> aiCost = mGame.buildWholesaleSlotResourceCost(iSlot);
			int iValue = 0;
			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
			{
				iValue += aiCost[(int)eResource] * mGame.marketServer().getWholePrice(eResource);
			}
			return Math.Max(0, mGame.getSharePrice() - iValue);
		}

		// An offer with a sabotage is closed to a bond rating barred from them.
		public virtual bool canBlackMarket(BlackMarketType eBlackMarket = BlackMarketType.NONE)
		{
			return !mbSubsidiary && (eBlackMarket == BlackMarketType.NONE || infos().blackMarket(eBlackMarket).meSabotage == SabotageType.NONE || !infos().bond(getBondRating()).mbNoBlackMarketSabotage);
		}

		public virtual int getBlackMarketCost(BlackMarketType eBlackMarket)
		{
			return infos().blackMarket(eBlackMarket).miCost;
		}

		public virtual int getSabotageCount(SabotageType eSabotage)
		{
			return maiSabotageCount[(int)eSabotage];
		}

		public virtual int getSabotagedCount()
		{
			return miSabotagedCount;
		}

		public virtual int getAdjacentHQSabotageModifier()
		{
			return infos().HQ(getHQ()).miAdjacentSabotageModifier;
		}

		public virtual bool canSabotage(TileClient pTile, SabotageType eSabotage, object pReason)
		{
			return getSabotageCount(eSabotage) > 0 && canSabotageTile(pTile, eSabotage, pReason);
		}

		// A hostile sabotage needs a tile someone else owns, a defense a tile of this team; the others go anywhere.
		public virtual bool canSabotageTile(TileClient pTile, SabotageType eSabotage, object pReason = null)
		{
			InfoSabotage pInfo = infos().sabotage(eSabotage);
			return pInfo.mbHostile ? (pTile.isClaimed() && pTile.getOwner() != mePlayer) : (!pInfo.mbDefendSabotage || pTile.getTeam() == getTeam());
		}

		public virtual int getPerkCount(PerkType ePerk)
		{
			return maiPerkCount[(int)ePerk];
		}

		public virtual bool isPatentAcquiredLab(PatentType ePatent)
		{
			return maePatentAcquiredLab.Contains(ePatent);
		}

		public virtual bool canSendPatent(PatentType ePatent, PlayerType ePlayer)
		{
			PlayerClient pPlayer = mGame.playerClient(ePlayer);
			return ePlayer != mePlayer && isPatentAcquiredLab(ePatent) && !pPlayer.isPatentAcquiredLab(ePatent) && !pPlayer.isSubsidiary();
		}

		public virtual int innerScanRange()
		{
			return infos().Globals.SCAN_RANGE;
		}

		// Only before the first HQ; a tile needs itself or a neighbour revealed.
		public virtual bool canScan(TileClient pTile = null)
		{
			return getNumHQs() == 0 && (pTile == null || pTile.getVisibility(mePlayer) == VisibilityType.REVEALED || mGame.mapClient().tileClientAdjacentAll(pTile).Any(p => p.getVisibility(mePlayer) == VisibilityType.REVEALED));
		}

		public virtual int getMapRevealedPercent()
		{
			List<TileClient> aTiles = mGame.tileClientAll();
			return aTiles.Count(p => p.getVisibility(mePlayer) >= VisibilityType.REVEALED) * 100 / aTiles.Count;
		}

		public virtual bool canBid()
		{
			return !mbSubsidiary && mGame.isAuction() && mGame.getAuctionLeader() != mePlayer && miMoney >= mGame.getAuctionBid() + mGame.getNextAuctionBid();
		}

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

		// With bSabotage, a building does not stop it: the AI asks before it scraps the building.
		public virtual bool canReturnClaim(TileClient pTile, bool bSabotage, object pReason = null)
		{
			return pTile.getOwner() == getPlayer() && pTile.isOwnerReal() && (pTile.isEmpty() || (bSabotage && pTile.getHQID() == -1 && !pTile.isConstruction()));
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
