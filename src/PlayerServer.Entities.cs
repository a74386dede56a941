using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	public partial class PlayerServer : PlayerClient
	{
		public virtual void setHQ(HQType eHQ)
		{
			meHQ = eHQ;
		}

		public virtual void incrementHQLevel()
		{
			meHQLevel++;
		}

		public virtual void setHQClaimBonus(HQLevelType eLevel)
		{
			meHQClaimBonus = eLevel;
		}

		public virtual void changeClaims(int iChange)
		{
			miClaims += iChange;
		}

		// The HQ's footprint becomes the player's and is marked with the HQ.
		public virtual HQServer createHQ(TileServer pTile)
		{
			int iID = gameServer().nextID();
			HQServer pHQ = new HQServer(gameServer(), iID, getPlayer(), pTile, getHQ());
			gameServer().getHQDictionary().Add(iID, pHQ);
			foreach (TileServer pLoop in HQClient.getHQFootprint(pTile, gameClient(), infos().HQ(getHQ())))
			{
				pLoop.setOwner(getPlayer(), true);
				pLoop.setHQID(iID);
			}
			return pHQ;
		}

		// First level: its claims, and the initial stockpile plus the resource bonus of the footprint.
		public virtual void makeHQFounded(TileServer pTile)
		{
			incrementHQLevel();
			changeClaims(getLevelClaims(getHQLevel()));
			List<TileClient> aTiles = HQClient.getHQFootprint(pTile, gameClient(), infos().HQ(getHQ())).ToList();
			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
			{
				changeWholeResourceStockpile(eResource, infos().HQ(getHQ()).maiInitialStockpile[(int)eResource] + aTiles.Sum(p => HQClient.resourceBonus(eResource, p, getPlayer(), getHQ(), gameServer(), infos())));
			}
		}

		public virtual HQServer startingHQServer()
		{
			return gameServer().hqServer(getHQList().First());
		}

		public virtual HQServer findClosestHQServer(TileClient pTile)
		{
			return getHQList().Select(i => gameServer().hqServer(i)).OrderBy(p => Utils.stepDistanceTile(p.tileServer(), pTile)).FirstOrDefault();
		}

		// bSpend: pays the base cost in money and the resource cost through the stockpile.
		public virtual ConstructionServer createConstruction(BuildingType eBuilding, TileServer pTile, bool bSpend)
		{
			if (bSpend)
			{
				for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
				{
					spend(eResource, getBuildingResourceCost(eBuilding, eResource));
				}
				changeMoney(-getBuildingMoneyCost(eBuilding, true));
			}
			int iID = gameServer().nextID();
			ConstructionServer pConstruction = new ConstructionServer(gameServer(), iID, pTile, eBuilding);
			gameServer().getConstructionDictionary().Add(iID, pConstruction);
			pTile.setConstructionID(iID);
			return pConstruction;
		}

		// The building falls back to an unpaid construction of its type, delayed by the damage.
		public virtual void destroyBuilding(BuildingServer pBuilding, int iDamage, bool bEvent)
		{
			pBuilding.scrap();
			createConstruction(pBuilding.getType(), pBuilding.tileServer(), false).setDamage(iDamage);
		}

		public virtual UnitServer createUnit(UnitType eUnit, BuildingType eBuilding, TileServer pTile)
		{
			UnitServer pUnit = new UnitServer(gameServer(), gameServer().nextID(), getPlayer(), pTile, eUnit, eBuilding);
			gameServer().getUnitDictionary().Add(pUnit.getID(), pUnit);
			return pUnit;
		}

		public virtual void killUnit(UnitServer pUnit, bool bDestroyed, bool bEvent)
		{
			gameServer().getUnitDictionary().Remove(pUnit.getID());
		}

		public virtual void addOrder(OrderType eOrder, int iTime, int iData)
		{
			maOrders.Add(new OrderInfo { meType = eOrder, miData1 = iData, miTime = iTime * 10 });
		}

		// Orders work off their rate; a finished PATENT order gives its patent.
		public virtual void doUpdate()
		{
			foreach (OrderInfo pOrder in maOrders.ToList())
			{
				pOrder.miTime -= getOrderRate(pOrder.meType);
				if (pOrder.miTime <= 0)
				{
					maOrders.Remove(pOrder);
					if (pOrder.meType == OrderType.PATENT)
					{
						setPatentAcquiredLab((PatentType)pOrder.miData1, true);
					}
				}
			}
		}
	}
}
