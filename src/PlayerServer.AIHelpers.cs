using System;
using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	public partial class PlayerServer : PlayerClient
	{
		protected int miForceConstruct;
		// Net resource made per update (thousandths, as stockpiles) by its buildings and constructions.
		protected int[] maiResourceRate;

		// The update step calls this for every computer player.
		public virtual void AI_doTurn()
		{
			AI_doScan();
			AI_doFound(false);
			if (getNumHQs() == 0)
			{
				return;
			}
			AI_updateRates();
			AI_doUpgradeHQ(false);
			if (miForceConstruct > 0)
			{
				miForceConstruct--;
				AI_doConstruct(1);
			}
			AI_doConstruct(4);
			AI_doMarket();
			AI_doStock();
			AI_doDebt();
			AI_doAuction();
			AI_doBlackMarketOther();
			AI_doBlackMarketSabotage();
			AI_doBlackMarketDefend();
			AI_doBlackMarketAttack();
			AI_turnOffBuildings();
			AI_scrapBuildings();
		}

		public virtual void AI_changeForceConstruct(int iChange)
		{
			miForceConstruct += iChange;
		}

		public virtual void AI_quip(PlayerType eTo, TextType eText)
		{
			gameServer().gameEventsServer().AddQuip(getPlayer(), eTo, eText);
		}

		protected virtual IEnumerable<TileServer> AI_builtTiles()
		{
			return getBuildingList().Select(i => gameServer().buildingServer(i).tileServer()).Concat(getConstructionList().Select(i => gameServer().constructionServer(i).tileServer()));
		}

		public virtual void AI_updateRates()
		{
			maiResourceRate = new int[(int)infos().resourcesNum()];
			foreach (TileServer pTile in AI_builtTiles())
			{
				BuildingType eBuilding = pTile.getConstructionOrBuildingType();
				InfoBuilding pInfo = infos().building(eBuilding);
				for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
				{
					maiResourceRate[(int)eResource] += (gameServer().getBuildingResourceOutput(eBuilding, eResource) + pTile.getPotentialResourceRate(eResource, 0) * pInfo.maiResourceMining[(int)eResource] - pInfo.maiResourceInput[(int)eResource]) * 1000;
				}
			}
		}

		public virtual int AI_getResourceRateAverage(ResourceType eResource)
		{
			if (maiResourceRate == null)
			{
				AI_updateRates();
			}
			return maiResourceRate[(int)eResource];
		}

		// What its buildings use of the resource beyond what they make (negative), else 0.
		protected virtual int AI_getResourceLifeSupport(ResourceType eResource)
		{
			return Math.Min(0, AI_getResourceRateAverage(eResource));
		}

		protected virtual OrderType AI_buildingOrder(BuildingType eBuilding)
		{
			return infos().buildingClass(infos().building(eBuilding).meClass).meOrderType;
		}

		protected virtual int AI_constructValue(BuildingType eBuilding, TileServer pTile, int iPercent)
		{
			return gameServer().calculateRevenue(eBuilding, pTile, getPlayer(), pTile.countConnections(eBuilding, getPlayer(), true), true, true, 100, 100, iPercent);
		}

		// Its tiles and the tiles next to them.
		protected virtual HashSet<TileServer> AI_constructTiles()
		{
			HashSet<TileServer> aTiles = new HashSet<TileServer>();
			foreach (int iTile in getTileList())
			{
				aTiles.Add(gameServer().tileServer(iTile));
				aTiles.UnionWith(gameServer().tileServerAdjacentAll(gameServer().tileServer(iTile)));
			}
			return aTiles;
		}

		// The (tile, building) worth most per update, scaled by iPercent, less what stands on the tile now; kept only above iBest.
		protected virtual void AI_bestConstruct(IEnumerable<TileServer> aTiles, Func<TileServer, BuildingType, bool> bValid, int iPercent, ref TileServer pBest, ref BuildingType eBest, ref int iBest)
		{
			List<BuildingType> aeBuildings = Enumerable.Range(0, (int)infos().buildingsNum()).Select(i => (BuildingType)i).Where(e => canConstructPlayer(e, false, null)).ToList();
			foreach (TileServer pTile in aTiles)
			{
				foreach (BuildingType eBuilding in aeBuildings)
				{
					if (bValid(pTile, eBuilding))
					{
						int iValue = AI_constructValue(eBuilding, pTile, iPercent) - (pTile.isBuilding() ? AI_constructValue(pTile.getBuildingType(), pTile, 100) : 0);
						if (iValue > iBest)
						{
							pBest = pTile;
							eBest = eBuilding;
							iBest = iValue;
						}
					}
				}
			}
		}

		protected virtual bool AI_doConstructOn(IEnumerable<TileServer> aTiles, int iMinPriceMultiplier, int iValuePercent, Func<BuildingType, bool> bWant)
		{
			TileServer pTile = null;
			BuildingType eBuilding = BuildingType.NONE;
			int iValue = 0;
			AI_bestConstruct(aTiles, (p, e) => bWant(e) && canConstructTile(p, e, true), iValuePercent, ref pTile, ref eBuilding, ref iValue);
			return pTile != null && AI_constructFund(pTile, eBuilding, iMinPriceMultiplier, false, null);
		}

		// The best building that yields a resource bWant picks.
		protected virtual bool AI_doConstructYield(int iMinPriceMultiplier, Func<ResourceType, bool> bWant)
		{
			return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => infos().resources().Any(p => bWant(p.meType) && Utils.isBuildingYield(e, p.meType, gameServer())));
		}

		protected virtual bool AI_doConstructBestBuilding(int iMinPriceMultiplier, int iValuePercent)
		{
			return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, iValuePercent, e => true);
		}

		// Fills its own empty tiles.
		protected virtual bool AI_doConstructEmpty()
		{
			return AI_doConstructOn(getTileList().Select(i => gameServer().tileServer(i)), 100, 100, e => true);
		}

		protected virtual bool AI_doConstructEntertainment(int iMinPriceMultiplier)
		{
			return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => infos().building(e).miEntertainment > 0);
		}

		// bMine: only buildings that mine the HQ's base resource, not those making it from inputs.
		protected virtual bool AI_doConstructBaseResource(int iMinPriceMultiplier, bool bMine)
		{
			ResourceType eBase = infos().HQ(getHQ()).meBaseResource;
			return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => bMine ? infos().building(e).maiResourceMining[(int)eBase] > 0 : Utils.isBuildingYield(e, eBase, gameServer()));
		}

		protected virtual bool AI_doConstructPowerResource(int iMinPriceMultiplier)
		{
			return AI_doConstructYield(iMinPriceMultiplier, e => e == infos().Globals.ENERGY_RESOURCE);
		}

		// What the next upgrade needs beyond the stockpile.
		protected virtual bool AI_doConstructUpgradeResource(int iMinPriceMultiplier)
		{
			return canUpgrade(false) && AI_doConstructYield(iMinPriceMultiplier, e => getUpgradeResourceCost(e, getHQLevel()) > getWholeResourceStockpile(e, false));
		}

		// An input its buildings use more of than they make.
		protected virtual bool AI_doConstructRequired(int iMinPriceMultiplier)
		{
			return AI_doConstructYield(iMinPriceMultiplier, e => AI_getResourceRateAverage(e) < 0);
		}

		// An input its buildings use and none of them makes.
		protected virtual bool AI_doConstructMissing()
		{
			return AI_doConstructYield(100, e => AI_getResourceRateAverage(e) < 0 && !AI_builtTiles().Any(p => Utils.isBuildingYield(p.getConstructionOrBuildingType(), e, gameServer())));
		}

		// An input its order buildings use.
		protected virtual bool AI_doConstructOrderResource(int iMinPriceMultiplier)
		{
			List<BuildingType> aeOrder = AI_builtTiles().Select(p => p.getConstructionOrBuildingType()).Where(e => AI_buildingOrder(e) != OrderType.NONE).ToList();
			return AI_doConstructYield(iMinPriceMultiplier, e => aeOrder.Any(p => infos().building(p).maiResourceInput[(int)e] > 0));
		}

		// Builds one for eOrder while it has fewer than iMaxCount of them.
		protected virtual bool AI_doConstructOrder(OrderType eOrder, int iMaxCount, int iMinPriceMultiplier)
		{
			return AI_builtTiles().Count(p => AI_buildingOrder(p.getConstructionOrBuildingType()) == eOrder) < iMaxCount && AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => AI_buildingOrder(e) == eOrder);
		}

		// The best building for pTile (eConstruct only, unless NONE), built unless bTest; NONE when none beats what stands there or it cannot be funded.
		protected virtual BuildingType AI_doConstructBestBuildingTile(int iMinPriceMultiplier, int iValuePercent, TileServer pTile, BuildingType eConstruct, bool bTest)
		{
			TileServer pBest = null;
			BuildingType eBest = BuildingType.NONE;
			int iValue = 0;
			AI_bestConstruct(new[] { pTile }, (p, e) => (eConstruct == BuildingType.NONE || e == eConstruct) && (p.isBuilding() || canConstructTile(p, e, false)), iValuePercent, ref pBest, ref eBest, ref iValue);
			return (eBest != BuildingType.NONE && AI_constructFund(pTile, eBest, iMinPriceMultiplier, bTest, null)) ? eBest : BuildingType.NONE;
		}

		// Near its tiles, not counting claims: a claim returned pays for it.
		protected virtual void AI_bestResourceConstruct(ResourceType eResource, int iPercent, ref TileServer pTile, ref BuildingType eBuilding, ref int iValue)
		{
			AI_bestConstruct(AI_constructTiles(), (p, e) => Utils.isBuildingYield(e, eResource, gameServer()) && canConstructTile(p, e, false), iPercent, ref pTile, ref eBuilding, ref iValue);
		}

		// Money: the best building's gain on the best of aTiles over 20 updates, the weight AI_doAuction gives a building.
		protected virtual int AI_tilesValue(IEnumerable<TileServer> aTiles)
		{
			TileServer pBest = null;
			BuildingType eBest = BuildingType.NONE;
			int iValue = 0;
			AI_bestConstruct(aTiles, (p, e) => true, 100, ref pBest, ref eBest, ref iValue);
			return iValue * 20;
		}

		protected virtual int AI_tileValue(TileServer pTile)
		{
			return AI_tilesValue(new[] { pTile });
		}

		// A claim takes a free tile next to its own.
		protected virtual int AI_claimValue()
		{
			return AI_tilesValue(AI_constructTiles().Where(p => p.usable() && !p.isClaimed()));
		}

		// Applied at each upgrade left, or once when founding.
		protected virtual int AI_perkValue(PerkType ePerk)
		{
			InfoPerk pInfo = infos().perk(ePerk);
			return pInfo.miMoney * (pInfo.mbOnUpgrade ? (int)infos().HQLevelsNum() - 1 - (int)getHQLevel() : (pInfo.mbOnFound && getNumHQs() > 0) ? 0 : 1);
		}

		// bNow: held at once (an auction), else after its research, worth less the longer that takes.
		protected virtual int AI_patentValue(PatentType ePatent, bool bNow)
		{
			if (isPatentAcquiredLab(ePatent))
			{
				return 0;
			}
			int iValue = infos().patent(ePatent).miValue;
			return bNow ? iValue : iValue * 10 / (10 + getOrderTurns(OrderType.PATENT, infos().patent(ePatent).miTime));
		}

		// bNew: for a new patent lab, so a free lab is not needed. Researching costs nothing here, so no price floor applies.
		protected virtual void AI_bestPatent(int iMinPriceMultiplier, ref PatentType ePatent, ref int iValue, int iPercent, bool bNow, bool bNew)
		{
			if (!bNew && countOrders(OrderType.PATENT) >= getOrderCapacity(OrderType.PATENT))
			{
				return;
			}
			for (PatentType eLoop = 0; eLoop < infos().patentsNum(); eLoop++)
			{
				// A patent is held by one player only; skip those taken or already in research.
				if (gameServer().getPlayerServerAll().Any(p => p.isPatentAcquiredLab(eLoop)) || getOrderInfos(OrderType.PATENT).Any(p => p.miData1 == (int)eLoop))
				{
					continue;
				}
				int iLoopValue = AI_patentValue(eLoop, bNow) * iPercent / 100;
				if (iLoopValue > iValue)
				{
					ePatent = eLoop;
					iValue = iLoopValue;
				}
			}
		}

		protected virtual bool AI_wantsAnyPatent()
		{
			PatentType ePatent = PatentType.NONE;
			int iValue = 0;
			AI_bestPatent(0, ref ePatent, ref iValue, 100, false, true);
			return ePatent != PatentType.NONE;
		}

		// No technologies exist in this game and a finished RESEARCH order changes nothing, so no research has a value.
		protected virtual void AI_bestResearch(int iMinPriceMultiplier, ref TechnologyType eTechnology, ref TechnologyLevelType eLevel, ref int iValue, bool bNow, bool bNew)
		{
		}

		// The price moves against a supply change, one per unit as AI_doMarket trades it: stock above the upgrade's need gains from a
		// shortage, a need beyond the stock from a surplus. bNew: for a new hack building, so a free one is not needed.
		protected virtual void AI_bestEspionage(int iPercent, ref EspionageType eEspionage, ref int iValue, bool bNow, bool bNew, bool bShortageOnly, bool bSurplusOnly)
		{
			if (!bNew && countOrders(OrderType.HACK) >= getOrderCapacity(OrderType.HACK))
			{
				return;
			}
			for (EspionageType eLoop = 0; eLoop < infos().espionagesNum(); eLoop++)
			{
				InfoEventGame pEvent = infos().eventGame(infos().espionage(eLoop).meEventGame);
				int iLoopValue = 0;
				for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
				{
					int iChange = pEvent.maiResourceChange[(int)eResource];
					if (!(bShortageOnly && iChange > 0 || bSurplusOnly && iChange < 0))
					{
						iLoopValue -= iChange * pEvent.miTime / 1000 * (getWholeResourceStockpile(eResource, false) - getUpgradeResourceCost(eResource, getHQLevel()));
					}
				}
				iLoopValue = iLoopValue * iPercent / 100;
				if (iLoopValue > iValue)
				{
					eEspionage = eLoop;
					iValue = iLoopValue;
				}
			}
		}

		// Every patent lab, the iNew new ones too, needs a patent left; a launch building needs a profitable launch.
		protected virtual bool AI_constructOrderValid(OrderType eOrder, int iNew)
		{
			return (eOrder != OrderType.PATENT || gameServer().countPatentsAvailable() >= getOrderCapacity(eOrder) + iNew) && (eOrder != OrderType.LAUNCH || getBestLaunchProfit() > 0);
		}

		protected virtual bool AI_wantLaunchBuilding(BuildingType eBuilding)
		{
			return getBestLaunchProfit() > 0 && getRealBuildingCount(eBuilding) + getRealConstructionCount(eBuilding) == 0;
		}
	}
}
