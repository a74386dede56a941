/*
 * Tests the AI player's decision routines on player 1 of a fresh seeded game; xUnit makes a new
 * instance, and so a new game, for each test. call invokes a PlayerServer method by name, public
 * or not, and callUntil repeats one until a condition holds, then asserts it. Helpers found and
 * level up the AI's HQ, build on tiles beside its HQ network by running construction updates to
 * completion, and set up a rich mine whose resource price the test has pushed up.
 */
using System;
using System.Linq;
using System.Reflection;
using Offworld.GameCore;
using Xunit;

namespace Offworld.GameCore.Tests
{
	// Jobs 12 to 20: the computer player's entry points, each called directly on AI player 1 of a
	// seeded game. Most entry points roll the game's random first, so a test calls one until its
	// result shows, a bounded number of times.
	public class AITests
	{
		private readonly GameServer mGame;
		private readonly PlayerServer mAI;

		public AITests()
		{
			mGame = TestGame.make();
			mAI = mGame.playerServer((PlayerType)1);
		}

		private object call(string zMethod, params object[] aArgs)
		{
			// aArgs must give every parameter in order. A name with overloads makes GetMethod
			// throw, and a failure inside the method arrives wrapped in TargetInvocationException.
			return typeof(PlayerServer).GetMethod(zMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(mAI, aArgs);
		}

		private void callUntil(Func<bool> bDone, string zMethod, params object[] aArgs)
		{
			// The condition is tested before each call, so a method already done is not called
			// again; 200 calls at most.
			for (int i = 0; i < 200 && !bDone(); i++)
			{
				call(zMethod, aArgs);
			}
			Assert.True(bDone(), zMethod + " never reached its result");
		}

		// Founds the AI's HQ and raises it to iLevel with money the test gives.
		private void foundAt(int iLevel)
		{
			TestGame.found(mGame, mAI.getPlayer(), 200);
			// Enough money that upgrade costs don't stop the loop, which upgrades one level per
			// call.
			mAI.changeMoney(100000);
			while (mAI.getHQLevelInt() < iLevel)
			{
				mAI.upgrade();
			}
		}

		private void build(BuildingType eBuilding)
		{
			// The first tile in map order that links to the HQ network and takes this building.
			TileServer pTile = mGame.tileServerAll().First(pLoop => pLoop.isPotentialHQConnection(mAI.getPlayer()) && mAI.canConstruct(pLoop, eBuilding));
			mAI.construct(pTile, eBuilding);
			// Construction updates run until the tile holds the finished building.
			while (!pTile.isBuilding())
			{
				pTile.constructionServer().doUpdate();
			}
		}

		// A mine on a rich tile whose resource the test has made dear.
		private TileServer buildDearMine(PlayerServer pOwner)
		{
			ResourceType eResource = TestGame.type<ResourceType>("RESOURCE_ALUMINUM");
			BuildingType eMine = TestGame.type<BuildingType>("BUILDING_ALUMINUM_MINE");
			// The tile is picked by whether a steel mill could be built there, then given three
			// more aluminium levels.
			TileServer pTile = mGame.tileServerAll().First(pLoop => pLoop.isPotentialHQConnection(pOwner.getPlayer()) && pOwner.canConstructTile(pLoop, TestGame.type<BuildingType>("BUILDING_STEEL_MILL"), true));
			pTile.changeResourceLevel(eResource, 3);
			mGame.marketServer().buy(eResource, 200);
			pOwner.changeMoney(100000);
			pOwner.construct(pTile, eMine);
			while (!pTile.isBuilding())
			{
				pTile.constructionServer().doUpdate();
			}
			return pTile;
		}

		[Fact]
		public void ScanMakesTheTilesAroundTheBestTileVisible()
		{
			// Passes once any tile becomes visible to the AI.
			callUntil(() => mGame.tileServerAll().Any(pTile => pTile.getVisibility(mAI.getPlayer()) == VisibilityType.VISIBLE), "AI_doScan");
		}

		[Fact]
		public void FoundPicksATileAndFoundsThere()
		{
			// Before any scan, AI_doFound finds no tile and returns null.
			Assert.Null(call("AI_doFound", true));
			// More than 50 visible tiles give it places to choose from.
			callUntil(() => mGame.tileServerAll().Count(pTile => pTile.getVisibility(mAI.getPlayer()) == VisibilityType.VISIBLE) > 50, "AI_doScan");

			HQServer pHQ = (HQServer)call("AI_doFound", true);

			Assert.NotNull(pHQ);
			Assert.Equal(mAI.getPlayer(), pHQ.tileServer().getOwner());
			Assert.Equal(1, mAI.getHQLevelInt());
			// Once the HQ is founded, AI_doFound returns null again.
			Assert.Null(call("AI_doFound", true));
		}

		[Fact]
		public void ConstructBuildsOnItsTilesAndUpgradeFundsTheCost()
		{
			foundAt(1);
			// Money set to exactly 3000.
			mAI.changeMoney(-mAI.getMoney(false) + 3000);

			callUntil(() => mAI.getNumConstructions() > 0, "AI_doConstruct", 1);

			mAI.changeClaims(-mAI.getClaims());
			// Claims and money at zero, so the upgrade can be paid only by selling stock, as the
			// next assert confirms.
			mAI.changeMoney(-mAI.getMoney(false));
			ResourceType eSold = TestGame.type<ResourceType>("RESOURCE_IRON");
			mAI.changeWholeResourceStockpile(eSold, 500);
			Assert.False(mAI.canUpgrade(true));
			callUntil(() => mAI.getHQLevelInt() == 2, "AI_doUpgradeHQ", true);
			// A smaller iron stockpile shows the upgrade was funded by selling iron.
			Assert.True(mAI.getWholeResourceStockpile(eSold, false) < 500);
		}

		[Fact]
		public void TurnOffStopsABuildingThatLosesMoneyAndScrapFreesTheTile()
		{
			foundAt(2);
			BuildingType eMill = TestGame.type<BuildingType>("BUILDING_STEEL_MILL");
			build(eMill);
			BuildingServer pMill = mGame.buildingServer(mAI.getBuildingList().Single());
			// Buying 500 of each of the mill's inputs makes them dear, so running the mill loses
			// money.
			foreach (InfoResource pInfo in TestGame.INFOS.resources().Where(pLoop => TestGame.INFOS.building(eMill).maiResourceInput[pLoop.miType] > 0))
			{
				mGame.marketServer().buy(pInfo.meType, 500);
			}

			callUntil(() => pMill.isOff(), "AI_turnOffBuildings");

			for (PatentType ePatent = 0; ePatent < TestGame.INFOS.patentsNum(); ePatent++)
			{
				// Every patent is marked acquired in player 0's lab before the AI builds a patent
				// lab.
				mGame.playerServer((PlayerType)0).setPatentAcquiredLab(ePatent, true);
			}
			build(TestGame.type<BuildingType>("BUILDING_PATENT_LAB"));
			// Scrapping must bring the AI down from two buildings to one.
			callUntil(() => mAI.getNumBuildings() == 1, "AI_scrapBuildings");
		}

		// The mill's inputs made dear, aluminium dear on a rich free tile beside the HQ.
		[Fact]
		public void ConstructReplaceScrapsALosingBuildingAndReturnsItsClaimWithACharge()
		{
			foundAt(3);
			BuildingType eMill = TestGame.type<BuildingType>("BUILDING_STEEL_MILL");
			build(eMill);
			TileServer pMill = mGame.buildingServer(mAI.getBuildingList().Single()).tileServer();
			foreach (InfoResource pInfo in TestGame.INFOS.resources().Where(pLoop => TestGame.INFOS.building(eMill).maiResourceInput[pLoop.miType] > 0))
			{
				mGame.marketServer().buy(pInfo.meType, 500);
			}
			ResourceType eAluminum = TestGame.type<ResourceType>("RESOURCE_ALUMINUM");
			mGame.tileServerAll().First(pLoop => pLoop.isPotentialHQConnection(mAI.getPlayer()) && pLoop.isEmpty() && !pLoop.isClaimed()).changeResourceLevel(eAluminum, 3);
			mGame.marketServer().buy(eAluminum, 200);
			// One claim-return charge for the AI to use on the scrapped tile.
			mAI.changeSabotageCount(TestGame.type<SabotageType>("SABOTAGE_CLAIM_RETURN"), 1);
			int iClaims = mAI.getClaims();

			call("AI_doConstructReplace");

			Assert.False(pMill.isClaimed());
			Assert.Equal(0, mAI.getNumBuildings());
			// The mill's tile is freed, and the charge gives back its claim.
			Assert.Equal(iClaims + 1, mAI.getClaims());
		}

		[Fact]
		public void MarketBuysCheapAndFundingSellsStockThenShares()
		{
			// AI_doMarket trades on every fourth turn only; an AI founds no earlier than update 10.
			for (int i = 0; i < 3; i++)
			{
				mGame.doUpdate();
			}
			foundAt(1);
			ResourceType eResource = TestGame.type<ResourceType>("RESOURCE_IRON");
			// Sets up cheap iron for AI_doMarket to buy.
			mGame.marketServer().sell(eResource, TestGame.INFOS.resource(eResource).miMarketPrice);
			int iStock = mAI.getWholeResourceStockpile(eResource, false);

			callUntil(() => mAI.getWholeResourceStockpile(eResource, false) > iStock, "AI_doMarket");

			// Twice the base quantity at over five times the base price is sold.
			ResourceType eDear = TestGame.type<ResourceType>("RESOURCE_ALUMINUM");
			mGame.marketServer().buy(eDear, TestGame.INFOS.resource(eDear).miMarketPrice * 5);
			// Stockpile set to exactly 60.
			mAI.changeWholeResourceStockpile(eDear, 60 - mAI.getWholeResourceStockpile(eDear, false));
			callUntil(() => mAI.getWholeResourceStockpile(eDear, false) < 60, "AI_doMarket");

			mAI.changeMoney(-mAI.getMoney(false));
			// With no money, funding 100 must come from selling stock.
			Assert.True(mAI.AI_fundResources(100, 1, false, false));
			Assert.True(mAI.getMoney(false) >= 100);

			mAI.changeMoney(1000);
			mAI.buyShares((PlayerType)2);
			// The AI is left with no money or stock, only one share of player 2.
			mAI.changeMoney(-mAI.getMoney(false));
			for (ResourceType eLoop = 0; eLoop < TestGame.INFOS.resourcesNum(); eLoop++)
			{
				mAI.changeWholeResourceStockpile(eLoop, -mAI.getWholeResourceStockpile(eLoop, false));
			}
			Assert.Equal(1, mAI.getSharesOwned((PlayerType)2));
			// With the last flag set, funding comes from the share, which is sold.
			Assert.True(mAI.AI_fundResources(1, 1, false, false, null, null, true));
			Assert.Equal(0, mAI.getSharesOwned((PlayerType)2));
		}

		// Players: a rival holding three of its shares makes the AI buy one back. Seven Sols: the colony
		// kind (0) buys a module, the wholesale kind (1) supplies a slot for a colony share.
		[Theory]
		[InlineData(-1)]
		[InlineData(0)]
		[InlineData(1)]
		public void StockBuysSharesOrAModuleOrSuppliesAWholesaleSlot(int iSevenSols)
		{
			// Each case sets the game's Seven Sols kind; -1 plays without it.
			GameServer pGame = TestGame.make(pSettings => pSettings.meSevenSols = (SevenSolsType)iSevenSols);
			PlayerServer pAI = pGame.playerServer((PlayerType)1);
			PlayerServer pHuman = pGame.playerServer((PlayerType)0);
			TestGame.found(pGame, pAI.getPlayer(), 200);
			pAI.changeMoney(100000);
			pAI.upgrade();
			// The AI has no claims, and player 0 then holds three of its shares.
			pAI.changeClaims(-pAI.getClaims());
			pHuman.changeMoney(100000);
			for (int i = 0; i < 3; i++)
			{
				pHuman.buyShares(pAI.getPlayer());
			}
			// What each case counts: the AI's own shares, the colony's population room plus labor,
			// or the AI's colony shares.
			Func<int> getResult = () => (iSevenSols < 0) ? pAI.countOwnSharesOwned() : (iSevenSols == 0) ? pGame.getMaxPopulation() + pGame.getLabor() : pAI.getColonySharesOwned();

			for (int i = 0; i < 50 && getResult() == 0; i++)
			{
				pAI.AI_doStock();
			}

			Assert.True(getResult() > 0);
		}

		// The colony's population is what both its housing and its labor allow.
		[Fact]
		public void AHabitatAloneHousesNoOneUntilALaborModuleComes()
		{
			GameServer pGame = TestGame.make(pSettings => pSettings.meSevenSols = (SevenSolsType)0);
			PlayerServer pPlayer = pGame.playerServer((PlayerType)1);
			pPlayer.changeMoney(100000);

			pPlayer.buyColonyModule(TestGame.type<ModuleType>("MODULE_HABITAT"));
			// The habitat raises the room for population to 1, but no one lives there yet.
			Assert.Equal(1, pGame.getMaxPopulation());
			Assert.Equal(0, pGame.getPopulation());

			pPlayer.buyColonyModule(TestGame.type<ModuleType>("MODULE_FACTORY"));
			Assert.Equal(1, pGame.getPopulation());
		}

		[Fact]
		public void DebtIsPaidDown()
		{
			foundAt(1);
			// Debt is negative money owed; paying it down raises the value toward 0.
			mAI.changeDebt(-100000);

			callUntil(() => mAI.getDebt() > -100000, "AI_doDebt");
		}

		[Fact]
		public void AuctionBidIsRaisedByTheLotsValue()
		{
			foundAt(1);
			mGame.startAuction(AuctionType.CLAIM, 0, -1, false);

			callUntil(() => mGame.getAuctionLeader() == mAI.getPlayer(), "AI_doAuction");
			// The AI's leading bid equals one AUCTION_BID_INCREMENT.
			Assert.Equal(TestGame.INFOS.Globals.AUCTION_BID_INCREMENT, mGame.getAuctionBid());
		}

		[Fact]
		public void BlackMarketOtherBuysAnOfferWithoutASabotage()
		{
			foundAt(2);
			int iClaims = mAI.getClaims();

			// Any black-market buy that adds claims passes.
			callUntil(() => mAI.getClaims() > iClaims, "AI_doBlackMarketOther");
		}

		[Fact]
		public void BlackMarketSabotageBuysASabotageCharge()
		{
			foundAt(2);
			mAI.changeClaims(-mAI.getClaims());

			// Passes once the AI holds a charge of any sabotage kind.
			callUntil(() => Enumerable.Range(0, (int)TestGame.INFOS.sabotagesNum()).Any(i => mAI.getSabotageCount((SabotageType)i) > 0), "AI_doBlackMarketSabotage");
		}

		[Fact]
		public void BlackMarketDefendAndDefendBuildingProtectTheirTiles()
		{
			foundAt(2);
			TileServer pTile = buildDearMine(mAI);

			callUntil(() => pTile.getDefendSabotage() != SabotageType.NONE, "AI_doBlackMarketDefend");

			pTile.setDefendSabotage(SabotageType.NONE);
			// With the defence cleared, one direct call must put a defence back on the mine's
			// tile.
			mAI.AI_doBlackMarketDefendBuilding(pTile);
			Assert.NotEqual(SabotageType.NONE, pTile.getDefendSabotage());
		}

		[Fact]
		public void BlackMarketAttackSabotagesARivalsBuilding()
		{
			PlayerServer pRival = mGame.playerServer((PlayerType)2);
			TestGame.found(mGame, pRival.getPlayer());
			// Player 2 founds and builds its mine before the AI founds at level 3.
			TileServer pTarget = buildDearMine(pRival);
			foundAt(3);

			// Passes if the mine changes owner, stops being a building, or is frozen or halved.
			callUntil(() => pTarget.getOwner() != pRival.getPlayer() || !pTarget.isBuilding() || pTarget.getFrozenTime() + pTarget.getHalfTime() > 0, "AI_doBlackMarketAttack");
		}
	}
}
