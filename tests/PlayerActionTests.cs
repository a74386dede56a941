/*
 * Runs each of the human player's actions on its own fresh test game and checks the result. Each
 * test founds the human's HQ through TestGame.found when it needs one, then calls the action on
 * the PlayerServer. Afterwards it checks tile ownership, money, claims, units and the game event
 * log. Tests that need time to pass call doUpdate until a construction, building or patent
 * appears, at most a hundred times, so an action that never completes fails on the next assertion
 * instead of looping. Helpers choose tiles with canClaimTile or canConstruct rather than fixed
 * IDs, so the tests follow whatever map and infos the test game loads.
 */
using System.Linq;
using Offworld.GameCore;
using Xunit;

namespace Offworld.GameCore.Tests
{
	// Jobs 1 to 10: the human player's actions, each from its entry point.
	public class PlayerActionTests
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so each test gets its own game; this
		/// initialiser runs before the constructor reads the field.
		/// </summary>
		private readonly GameServer mGame = TestGame.make();
		private readonly PlayerServer mHuman;

		public PlayerActionTests()
		{
			// Player 0 is the player the tests treat as human; the other slots are left to the
			// game.
			mHuman = mGame.playerServer((PlayerType)0);
		}

		private HQServer found()
		{
			return TestGame.found(mGame, mHuman.getPlayer());
		}

		private TileServer freeTileNextTo(TileServer pTile)
		{
			// Among all tiles the human may claim, picks the one fewest steps from pTile; OrderBy
			// is stable, so ties go to the earlier tile in tileServerAll, and First throws when no
			// tile is claimable.
			return mGame.tileServerAll().Where(pLoop => mHuman.canClaimTile(pLoop)).OrderBy(pLoop => Utils.stepDistanceTile(pLoop, pTile)).First();
		}

		private int countEvents(string zName)
		{
			// The event log keeps growing through the game, so the count includes every event of
			// that name raised since the test began.
			return mGame.gameEventsServer().maEvents.Count(pEvent => pEvent.mzName == zName);
		}

		[Fact]
		public void MapSetUpMakesEveryTileWithTheDefaultTerrain()
		{
			MapServer pMap = mGame.mapServer();

			Assert.Equal(400, pMap.numTiles());
			Assert.Equal(pMap.numTiles(), pMap.maTiles.Count);
			// Each tile's ID must equal its index in the map.
			Assert.All(Enumerable.Range(0, pMap.numTiles()), i => Assert.Equal(i, pMap.tileServer(i).getID()));
			Assert.Equal((int)TestGame.INFOS.terrainsNum(), pMap.maTerrainInfos.Count);
			Assert.All(pMap.maTerrainInfos, pInfo => Assert.Equal(TestGame.INFOS.Globals.DEFAULT_TERRAIN, pInfo.meTerrain));
			// A newly set-up map starts with the dirty flag raised, and clearDirtyTiles lowers it.
			Assert.True(pMap.mbDirtyTiles);
			pMap.clearDirtyTiles();
			Assert.False(pMap.mbDirtyTiles);
		}

		[Fact]
		public void FoundPutsTheHQOnItsTileAndRefusesASecondPlace()
		{
			TileServer pTile = mGame.tileServerAll().First(pLoop => mHuman.canFound(pLoop, (HQType)0));

			HQServer pHQ = mHuman.found(pTile, (HQType)0);

			Assert.Same(pHQ, mGame.hqServer(pTile.getHQID()));
			Assert.Equal(mHuman.getPlayer(), pTile.getOwner());
			Assert.Equal((HQType)0, mHuman.getHQ());
			// Right after founding, the claim bonus sits at level 1 while the HQ itself is still
			// at level 0.
			Assert.Equal((HQLevelType)1, mHuman.getHQClaimBonus());
			Assert.Equal((HQLevelType)0, mHuman.getHQLevel());
			Assert.True(mHuman.getClaims() > 0);
			// Founding reveals every tile on the map to the human.
			Assert.True(mGame.tileServerAll().All(pLoop => pLoop.getVisibility(mHuman.getPlayer()) == VisibilityType.VISIBLE));
			// A second found by the same player returns null, even on a free tile.
			Assert.Null(mHuman.found(mGame.tileServerAll().Last(pLoop => !pLoop.isClaimed()), (HQType)0));
		}

		[Fact]
		public void ClaimOwnsTheTileForOneClaimAndIsRefusedWithoutClaims()
		{
			TileServer pTile = freeTileNextTo(found().tileServer());
			// One update first, so the claim falls on turn 1, which the assertion on
			// getFirstClaimTurn expects.
			mGame.doUpdate();
			int iClaims = mHuman.getClaims();

			mHuman.startClaim(pTile);

			Assert.Equal(mHuman.getPlayer(), pTile.getOwner());
			Assert.Equal(iClaims - 1, mHuman.getClaims());
			Assert.Equal(1, pTile.getFirstClaimTurn());
			Assert.Equal(1, countEvents("ClaimFinish"));

			TileServer pOther = freeTileNextTo(pTile);
			// Subtracting the current count brings claims to zero, so the next startClaim must
			// leave the tile unclaimed.
			mHuman.changeClaims(-mHuman.getClaims());
			mHuman.startClaim(pOther);
			Assert.False(pOther.isClaimed());
		}

		[Fact]
		public void ClaimIsRefusedWhereTheRulesSetForbidsClaiming()
		{
			GameServer pGame = TestGame.make(pSettings => pSettings.meRulesSet = TestGame.type<RulesSetType>("RULES_NO_CLAIMING"));
			PlayerServer pHuman = pGame.playerServer((PlayerType)0);
			TestGame.found(pGame, pHuman.getPlayer());
			TileServer pTile = pGame.tileServerAll().First(pLoop => pHuman.canClaimTile(pLoop));

			pHuman.startClaim(pTile);

			Assert.False(pTile.isClaimed());
		}

		[Fact]
		public void ReturnClaimFreesTheTileAndClearsItsTimers()
		{
			TileServer pTile = freeTileNextTo(found().tileServer());
			mHuman.startClaim(pTile);
			// Both timers are set so that returnClaim has something to clear.
			pTile.setDoubleTime(20);
			pTile.setTakeoverTime(20);
			int iClaims = mHuman.getClaims();

			mHuman.returnClaim(pTile, false);

			Assert.False(pTile.isClaimed());
			Assert.Equal(iClaims + 1, mHuman.getClaims());
			Assert.Equal(0, pTile.getDoubleTime());
			Assert.False(pTile.isTakeover());

			TileServer pHQTile = mHuman.startingHQServer().tileServer();
			// Returning the HQ's own tile is ignored, and the tile keeps its owner.
			mHuman.returnClaim(pHQTile, false);
			Assert.Equal(mHuman.getPlayer(), pHQTile.getOwner());
		}

		private BuildingType anyBuildingFor(TileServer pTile)
		{
			// Takes the lowest-numbered building type the human may construct on the tile; First
			// throws when none is allowed.
			return Enumerable.Range(0, (int)TestGame.INFOS.buildingsNum()).Select(i => (BuildingType)i).First(eBuilding => mHuman.canConstruct(pTile, eBuilding));
		}

		private void updateUntil(System.Func<bool> bDone)
		{
			// Stops after 100 updates even if the condition never holds; the caller's next
			// assertion then reports the failure.
			for (int i = 0; i < 100 && !bDone(); i++)
			{
				mGame.doUpdate();
			}
		}

		[Fact]
		public void ConstructNextToTheHQStartsAPaidConstructionThatBecomesABuilding()
		{
			found();
			TileServer pTile = mGame.tileServerAll().First(pLoop => pLoop.isPotentialHQConnection(mHuman.getPlayer()) && Enumerable.Range(0, (int)TestGame.INFOS.buildingsNum()).Any(i => mHuman.canConstruct(pLoop, (BuildingType)i)));
			BuildingType eBuilding = anyBuildingFor(pTile);
			int iMoney = mHuman.getMoney(false);

			Assert.True(mHuman.construct(pTile, eBuilding));

			Assert.True(pTile.isConstruction());
			// The building's money cost is paid at once, when construct is called.
			Assert.Equal(iMoney - mHuman.getBuildingMoneyCost(eBuilding, false), mHuman.getMoney(false));
			updateUntil(() => pTile.isBuilding());
			Assert.Equal(eBuilding, pTile.buildingServer().getType());
			Assert.Equal(mHuman.getPlayer(), pTile.buildingServer().getOwner());
		}

		[Fact]
		public void ConstructFarAwaySendsTheClaimUnitThatStartsTheConstruction()
		{
			HQServer pHQ = found();
			// A tile more than four steps from the HQ is not built on directly: the tile is
			// claimed at once and a claim unit is sent with a CONSTRUCT mission whose data is the
			// tile ID. The unit is gone once the construction starts.
			TileServer pTile = mGame.tileServerAll().First(pLoop => Utils.stepDistanceTile(pLoop, pHQ.tileServer()) > 4 && Enumerable.Range(0, (int)TestGame.INFOS.buildingsNum()).Any(i => mHuman.canConstruct(pLoop, (BuildingType)i)));
			BuildingType eBuilding = anyBuildingFor(pTile);

			Assert.True(mHuman.construct(pTile, eBuilding));

			Assert.Equal(mHuman.getPlayer(), pTile.getOwner());
			UnitServer pUnit = mGame.unitServer(mHuman.getUnitList().Single());
			Assert.Equal(TestGame.INFOS.Globals.CLAIM_UNIT, pUnit.getType());
			Assert.Equal(MissionType.CONSTRUCT, pUnit.getMissionInfo().meMission);
			Assert.Equal(pTile.getID(), pUnit.getMissionInfo().miData);
			updateUntil(() => pTile.isConstruction());
			Assert.Equal(eBuilding, pTile.getConstructionOrBuildingType());
			Assert.Empty(mHuman.getUnitList());
		}

		[Fact]
		public void ConstructIsRefusedOnATileAnotherPlayerOwns()
		{
			found();
			// Player 1's HQ is founded through TestGame.found with its extra argument, so the
			// rival tile is already owned.
			TileServer pRival = TestGame.found(mGame, (PlayerType)1, 200).tileServer();

			Assert.False(mHuman.construct(pRival, (BuildingType)0));
			Assert.Equal(0, mHuman.getNumConstructions());
		}

		[Fact]
		public void CancelConstructKillsTheClaimUnitHeadingThere()
		{
			HQServer pHQ = found();
			TileServer pTile = mGame.tileServerAll().First(pLoop => Utils.stepDistanceTile(pLoop, pHQ.tileServer()) > 4 && Enumerable.Range(0, (int)TestGame.INFOS.buildingsNum()).Any(i => mHuman.canConstruct(pLoop, (BuildingType)i)));
			mHuman.construct(pTile, anyBuildingFor(pTile));

			// Cancelling on a tile no unit is heading for leaves the claim unit alive.
			mHuman.cancelConstruct(pHQ.tileServer());
			Assert.Single(mHuman.getUnitList());

			mHuman.cancelConstruct(pTile);
			Assert.Empty(mHuman.getUnitList());
		}

		[Fact]
		public void UpgradeSpendsItsCostAndRaisesTheLevel()
		{
			found();
			int iClaims = mHuman.getClaims();
			// Takes the first sabotage that HQ type 0's info gives a positive count on upgrade, so
			// the upgrade must add charges of it.
			SabotageType eSabotage = (SabotageType)System.Array.FindIndex(TestGame.INFOS.HQ((HQType)0).maiUpgradeSabotage, i => i > 0);
			// Read before the upgrade, because the assertion expects the claims to grow by exactly
			// this amount.
			int iLevelClaims = mHuman.getLevelClaims((HQLevelType)1);

			mHuman.upgrade();

			Assert.Equal((HQLevelType)1, mHuman.getHQLevel());
			Assert.Equal(iClaims + iLevelClaims, mHuman.getClaims());
			// Upgrading spends the claim bonus, which drops to NONE.
			Assert.Equal(HQLevelType.NONE, mHuman.getHQClaimBonus());
			Assert.True(mHuman.getSabotageCount(eSabotage) > 0);
			Assert.True(mHuman.getMoney(false) < TestGame.INFOS.Globals.START_MONEY);
			Assert.Equal(1, countEvents("HQUpgrade"));
			Assert.Contains(mGame.statsServer().maEvents, pEvent => pEvent.Item2 == StatEventType.UPGRADE);

			// With the money at zero, a second upgrade is refused and the level stays at 1.
			mHuman.changeMoney(-mHuman.getMoney(false));
			mHuman.upgrade();
			Assert.Equal((HQLevelType)1, mHuman.getHQLevel());
		}

		[Fact]
		public void AnAIFirstToALevelQuips()
		{
			TestGame.found(mGame, (PlayerType)1);

			// Player 1 is the first to reach level 1, so one Quip event is raised.
			mGame.playerServer((PlayerType)1).upgrade();

			Assert.Equal(1, countEvents("Quip"));
		}

		[Fact]
		public void PatentOrderGivesThePatentWhenItFinishes()
		{
			found();
			PatentType ePatent = (PatentType)0;

			mHuman.patent(ePatent);

			// The patent is queued as an order and is only granted when that order finishes.
			Assert.Equal(1, mHuman.countOrders(OrderType.PATENT));
			Assert.False(mHuman.isPatentAcquiredLab(ePatent));
			updateUntil(() => mHuman.isPatentAcquiredLab(ePatent));
			Assert.True(mHuman.isPatentAcquiredLab(ePatent));
			Assert.Equal(0, mHuman.countOrders(OrderType.PATENT));
		}

		[Fact]
		public void SendPatentMovesTheLabToTheOtherPlayer()
		{
			PatentType ePatent = (PatentType)0;
			PlayerServer pOther = mGame.playerServer((PlayerType)1);
			// Sending a patent the human does not hold changes nothing for the receiver.
			mHuman.sendPatent(ePatent, pOther.getPlayer());
			Assert.False(pOther.isPatentAcquiredLab(ePatent));

			// Marks the patent as held directly, so the second send has something to move.
			mHuman.setPatentAcquiredLab(ePatent, true);
			mHuman.sendPatent(ePatent, pOther.getPlayer());

			Assert.False(mHuman.isPatentAcquiredLab(ePatent));
			Assert.True(pOther.isPatentAcquiredLab(ePatent));
			Assert.Equal(1, countEvents("PatentSent"));
		}
	}
}
