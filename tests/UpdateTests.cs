/*
 * Drives GameServer.doUpdate on fresh games and checks what one or more updates change: the clock,
 * the AI players, a running auction, the tile timers, building output and a harvester's flight.
 * Tests that must not be disturbed by AI players use humansOnly. The build helper then founds
 * player 0's HQ and runs updates until the requested building stands. Expected values are taken
 * before the update from the game's own infos and markets, so each assertion traces a single
 * update's effect.
 */
using System.Linq;
using Offworld.GameCore;
using Xunit;

namespace Offworld.GameCore.Tests
{
	// The game's update step: the clock, the AI players' turns, the auction, the tiles' timers, the
	// buildings' production and the harvester. A claim unit arriving, a construction finishing and a
	// patent order finishing are in PlayerActionTests.
	public class UpdateTests
	{
		[Fact]
		public void AIPlayersFoundAndActOverTheUpdates()
		{
			GameServer pGame = TestGame.make();

			for (int i = 0; i < 100; i++)
			{
				// A hundred updates give every AI player time to found an HQ and start building.
				pGame.doUpdate();
			}

			PlayerServer[] aAIs = pGame.getPlayerServerAll().Where(pPlayer => !pPlayer.isHuman()).ToArray();
			Assert.All(aAIs, pPlayer => Assert.Equal(1, pPlayer.getNumHQs()));
			Assert.All(aAIs, pPlayer => Assert.True(pPlayer.getNumBuildings() + pPlayer.getNumConstructions() > 0));
			// Player 0 never founds on its own during updates.
			Assert.Equal(0, pGame.playerServer((PlayerType)0).getNumHQs());
		}

		[Fact]
		public void TheClockRunsThroughHoursAndDaysToTheLastDay()
		{
			GameServer pGame = TestGame.make(pSettings =>
			{
				// With four turns a day and the last day set to 2, one update reaches turn 1 at
				// hour 6 on day 1. Six updates reach day 2, which is both the last day and its
				// last half.
				pSettings.miTurnsPerDay = 4;
				pSettings.miLastDay = 2;
			});

			pGame.doUpdate();
			Assert.Equal(1, pGame.getTurnCount());
			Assert.Equal(6, pGame.getHours());
			Assert.Equal(1, pGame.getDays());
			Assert.False(pGame.isLastDay());

			for (int i = 0; i < 5; i++)
			{
				pGame.doUpdate();
			}
			Assert.Equal(2, pGame.getDays());
			Assert.True(pGame.isLastDay());
			Assert.True(pGame.isLastHalfDay());
		}

		[Fact]
		public void AnAuctionThatRunsOutGoesToItsLeaderForTheBid()
		{
			GameServer pGame = TestGame.make();
			PlayerServer pHuman = pGame.playerServer((PlayerType)0);
			pGame.startAuction(AuctionType.CLAIM, 0, -1, false);
			// Raising the bid makes the human the auction's leader; the money is read afterward,
			// because the bid is only charged when the auction closes.
			pHuman.increaseBid();
			int iMoney = pHuman.getMoney(false);

			// The auction stays open for each of AUCTION_TIME_BID updates and closes after the
			// last one. The leader then gets one claim and pays one bid increment.
			for (int i = 0; i < TestGame.INFOS.Globals.AUCTION_TIME_BID; i++)
			{
				Assert.True(pGame.isAuction());
				pGame.doUpdate();
			}

			Assert.False(pGame.isAuction());
			Assert.Equal(1, pHuman.getClaims());
			Assert.Equal(iMoney - TestGame.INFOS.Globals.AUCTION_BID_INCREMENT, pHuman.getMoney(false));
		}

		// Human players only, so that no AI acts between the updates.
		private static GameServer humansOnly()
		{
			// Every player in the settings is marked human, so no AI acts during the updates.
			return TestGame.make(pSettings => pSettings.maPlayers.ForEach(pPlayer => pPlayer.mbHuman = true));
		}

		// Player 0 founds and builds zBuilding next to its HQ through the updates.
		private static BuildingServer build(GameServer pGame, string zBuilding)
		{
			PlayerServer pHuman = pGame.playerServer((PlayerType)0);
			TestGame.found(pGame, pHuman.getPlayer());
			BuildingType eBuilding = TestGame.type<BuildingType>(zBuilding);
			TileServer pTile = pGame.tileServerAll().First(pLoop => pLoop.isPotentialHQConnection(pHuman.getPlayer()) && pHuman.canConstruct(pLoop, eBuilding));
			pHuman.construct(pTile, eBuilding);
			// Stops after 20 updates; the caller uses the returned building as if it stands.
			for (int i = 0; i < 20 && !pTile.isBuilding(); i++)
			{
				pGame.doUpdate();
			}
			return pTile.buildingServer();
		}

		[Fact]
		public void AFrozenTileThawsAndATakenOverTileReturnsWhenTheirTimesRunOut()
		{
			GameServer pGame = humansOnly();
			PlayerType eRival = (PlayerType)1;
			TileServer pTile = TestGame.found(pGame, eRival).tileServer();
			pTile.setFrozenTime(2);
			// The human takes the tile for two updates while it is frozen for two. Each update
			// lowers both timers by one, and at zero the tile thaws and goes back to the rival.
			pTile.setOwner((PlayerType)0, false);
			pTile.setTakeoverTime(2);

			pGame.doUpdate();
			Assert.Equal(1, pTile.getFrozenTime());
			Assert.Equal((PlayerType)0, pTile.getOwner());

			pGame.doUpdate();
			Assert.Equal(0, pTile.getFrozenTime());
			Assert.False(pTile.isTakeover());
			Assert.Equal(eRival, pTile.getOwner());
		}

		[Fact]
		public void AWorkedMineAddsToItsOwnersStockpileAndASwitchedOffOneDoesNot()
		{
			GameServer pGame = humansOnly();
			BuildingServer pMine = build(pGame, "BUILDING_SOLAR_PANEL");
			PlayerServer pOwner = pGame.playerServer(pMine.getOwner());
			ResourceType ePower = TestGame.type<ResourceType>("RESOURCE_POWER");
			int iStockpile = pOwner.getResourceStockpile(ePower, true);

			pGame.doUpdate();
			// Stockpiles are counted in thousandths, so one update adds the tile's power rate
			// times 1000; a rate of 2 would add 2000.
			iStockpile += pMine.tileServer().getPotentialResourceRate(ePower, 0) * 1000;
			Assert.Equal(iStockpile, pOwner.getResourceStockpile(ePower, true));

			// A switched-off mine produces nothing, so the stockpile must stay where it was.
			pMine.toggleOff();
			pGame.doUpdate();
			Assert.Equal(iStockpile, pOwner.getResourceStockpile(ePower, true));
		}

		[Fact]
		public void AFactoryBuysTheInputItsOwnerLacks()
		{
			GameServer pGame = humansOnly();
			BuildingServer pFarm = build(pGame, "BUILDING_FARM");
			PlayerServer pOwner = pGame.playerServer(pFarm.getOwner());
			ResourceType eWater = TestGame.type<ResourceType>("RESOURCE_WATER");
			ResourceType eFood = TestGame.type<ResourceType>("RESOURCE_FOOD");
			// With no water in stock, the farm buys one unit at the market's price and uses it at
			// once. Water stays at zero, money falls by calculateBuyCost for one unit, and food
			// rises by 1000.
			pOwner.changeResourceStockpile(eWater, -pOwner.getResourceStockpile(eWater, true));
			int iMoney = pOwner.getMoney(false) - pGame.marketServer().calculateBuyCost(eWater, 1);
			int iFood = pOwner.getResourceStockpile(eFood, true) + 1000;

			pGame.doUpdate();

			Assert.Equal(0, pOwner.getResourceStockpile(eWater, true));
			Assert.Equal(iMoney, pOwner.getMoney(false));
			Assert.Equal(iFood, pOwner.getResourceStockpile(eFood, true));
		}

		[Fact]
		public void AHarvesterFliesToItsTileHarvestsItsQuantityAndIsGone()
		{
			GameServer pGame = humansOnly();
			PlayerServer pHuman = pGame.playerServer((PlayerType)0);
			TileServer pHQ = TestGame.found(pGame, pHuman.getPlayer()).tileServer();
			// The target is three steps from the HQ and has some resource, so the harvester has a
			// distance to fly and something to collect.
			TileServer pTarget = pGame.tileServerAll().First(pTile => Utils.stepDistanceTile(pTile, pHQ) == 3 && TestGame.INFOS.resources().Any(pInfo => pTile.getPotentialResourceRate(pInfo.meType, 0) > 0));
			SabotageType eHarvesters = TestGame.type<SabotageType>("SABOTAGE_HARVESTERS");
			pHuman.changeSabotageCount(eHarvesters, 1);
			// Sums the whole stockpiles over every resource, since the harvested resource is not
			// fixed.
			System.Func<int> stockpile = () => TestGame.INFOS.resources().Sum(pInfo => pHuman.getWholeResourceStockpile(pInfo.meType, false));
			int iStockpile = stockpile();
			pHuman.sabotage(pTarget, eHarvesters);

			pGame.doUpdate();
			// Nothing is harvested on the first update, because the harvester is still on its way.
			Assert.Equal(iStockpile, stockpile());
			for (int i = 0; i < 100 && pHuman.getUnitList().Count > 0; i++)
			{
				pGame.doUpdate();
			}

			Assert.Empty(pHuman.getUnitList());
			// Once the harvester is gone, the total has grown by exactly the sabotage info's
			// harvest quantity.
			Assert.Equal(iStockpile + TestGame.INFOS.sabotage(eHarvesters).miHarvestQuantity, stockpile());
		}
	}
}
