using System;
using System.Collections.Generic;

namespace Offworld.GameCore
{
	public partial class PlayerServer : PlayerClient
	{
		public PlayerServer(GameServer pGame, PlayerType ePlayer) : base(pGame, ePlayer)
		{
		}

		public virtual GameServer gameServer() { return (GameServer)mGame; }
		public virtual List<PlayerServer> getAliveTeammatesAll() { return gameServer().getPlayerServerAliveAll().FindAll(p => p.getTeam() == getTeam()); }

		// Money never goes below zero: what it lacks is borrowed as debt.
		public virtual void changeMoney(int iChange)
		{
			miMoney += iChange;
			if (miMoney < 0)
			{
				changeDebt(miMoney);
				miMoney = 0;
			}
		}

		public virtual void changeDebt(int iChange) { miDebt += iChange; }

		public virtual void payDebt()
		{
			if (!canPayDebt())
			{
				return;
			}
			int iPayment = Math.Min(infos().Globals.DEBT_PAYMENT, -getDebt());
			changeMoney(-iPayment);
			changeDebt(iPayment);
		}

		public virtual void changeWholeResourceStockpile(ResourceType eResource, int iChange) { maiResourceStockpile[(int)eResource] += iChange * 1000; }

		// What the stockpile lacks is bought on the market.
		public virtual void spend(ResourceType eResource, int iQuantity)
		{
			int iShort = Math.Max(0, iQuantity - getWholeResourceStockpile(eResource, false));
			if (iShort > 0)
			{
				changeMoney(-gameServer().marketServer().buy(eResource, iShort));
			}
			changeWholeResourceStockpile(eResource, iShort - iQuantity);
		}

		// iQuantity > 0 buys, as much as the money pays for; < 0 sells, as much as the stockpile holds. Returns the
		// quantity traded; without bPartial a trade that cannot go through in full does nothing.
		public virtual int trade(ResourceType eResource, int iQuantity, bool bPartial)
		{
			MarketServer pMarket = gameServer().marketServer();
			int iTrade = Math.Min(0, Math.Max(iQuantity, -getWholeResourceStockpile(eResource, false)));
			while (iTrade >= 0 && iTrade < iQuantity && pMarket.calculateBuyCost(eResource, iTrade + 1) <= getMoney(false))
			{
				iTrade++;
			}
			if (iTrade == 0 || (!bPartial && iTrade != iQuantity))
			{
				return 0;
			}
			changeMoney((iTrade > 0) ? -pMarket.buy(eResource, iTrade) : pMarket.sell(eResource, -iTrade));
			changeWholeResourceStockpile(eResource, iTrade);
			return iTrade;
		}

		private void pay(int iMoney, IList<int> aiResources)
		{
			changeMoney(-iMoney);
			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
			{
				spend(eResource, aiResources[(int)eResource]);
			}
		}

		public virtual void buyShares(PlayerType ePlayer)
		{
			if (!canBuyShares(ePlayer, true))
			{
				return;
			}
			changeMoney(-getBuySharePrice(ePlayer));
			maiSharesOwned[(int)ePlayer]++;
		}

		public virtual void sellShares(PlayerType ePlayer)
		{
			if (!canSellShares(ePlayer))
			{
				return;
			}
			changeMoney(getSellSharePrice(ePlayer));
			maiSharesOwned[(int)ePlayer]--;
		}

		// The buyer pays every other holder for its shares and takes them all; the bought company becomes a subsidiary.
		public virtual void buyout(PlayerType ePlayer)
		{
			if (!canBuyout(ePlayer, true))
			{
				return;
			}
			int iPrice = getBuySharePrice(ePlayer);
			changeMoney(-getTotalBuyoutPrice(ePlayer));
			maiSharesOwned[(int)ePlayer] = 0;
			foreach (PlayerServer pPlayer in gameServer().getPlayerServerAll())
			{
				pPlayer.changeMoney(pPlayer.getSharesOwned(ePlayer) * iPrice);
				pPlayer.maiSharesOwned[(int)ePlayer] = 0;
			}
			maiSharesOwned[(int)ePlayer] = gameServer().getInitialShares();
			gameServer().playerServer(ePlayer).mbSubsidiary = true;
		}

		public virtual void buyColonyModule(ModuleType eModule)
		{
			if (!canBuyColonyModule(eModule))
			{
				return;
			}
			pay(getModuleMoneyCost(eModule), infos().module(eModule).maiResourceCost);
			gameServer().addColonyModule(eModule);
		}

		public virtual void buyColonyShares()
		{
			if (!canBuyColonyShares(true))
			{
				return;
			}
			changeMoney(-gameServer().getSharePrice());
			miColonyShares++;
		}

		public virtual void supplyWholesale(int iSlot)
		{
			if (!canSupplyWholesale(iSlot))
			{
				return;
			}
			pay(getWholesaleMoneyCost(iSlot), gameServer().buildWholesaleSlotResourceCost(iSlot));
			miColonyShares++;
			gameServer().supplyWholesaleSlot(iSlot);
		}

		public virtual void blackMarket(BlackMarketType eBlackMarket)
		{
			if (!canBlackMarket(eBlackMarket))
			{
				return;
			}
			InfoBlackMarket pInfo = infos().blackMarket(eBlackMarket);
			changeMoney(-getBlackMarketCost(eBlackMarket));
			if (pInfo.meSabotage != SabotageType.NONE)
			{
				changeSabotageCount(pInfo.meSabotage, pInfo.miSabotageCount);
			}
			changeClaims(pInfo.miNewClaims);
			miBondRatingChange += pInfo.miBondRatingChange;
		}

		public virtual void changeSabotageCount(SabotageType eSabotage, int iChange) { maiSabotageCount[(int)eSabotage] += iChange; }
		public virtual void incrementSabotagedCount() { miSabotagedCount++; }
		public virtual void changePerkCount(PerkType ePerk, int iChange) { maiPerkCount[(int)ePerk] += iChange; }
		// Money is all a perk gives here; pTile and siTiles say where it is applied.
		public virtual void doPerk(PerkType ePerk, TileServer pTile, HashSet<int> siTiles) { changeMoney(infos().perk(ePerk).miMoney); }

		public virtual void setPatentAcquiredLab(PatentType ePatent, bool bAcquired)
		{
			if (bAcquired)
			{
				maePatentAcquiredLab.Add(ePatent);
			}
			else
			{
				maePatentAcquiredLab.Remove(ePatent);
			}
		}

		public virtual void scan(TileServer pTile)
		{
			if (!canScan(pTile))
			{
				return;
			}
			foreach (TileServer pLoopTile in gameServer().tileServerRangeIterator(pTile, innerScanRange()))
			{
				pLoopTile.increaseVisibility(getPlayer(), VisibilityType.VISIBLE);
			}
		}

		public virtual void increaseBid()
		{
			if (canBid())
			{
				gameServer().increaseAuctionBid(getPlayer());
			}
		}
	}
}
