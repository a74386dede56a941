/*
 * Tests each sabotage effect against a building owned by AI player 1. The constructor founds both
 * HQs and has the rival construct building type 1 on a tile connected to its HQ. It then runs up
 * to twenty updates until that building stands. Each test gives the human exactly one charge
 * through charge, fires it with sabotage, and inspects tile timers, ownership, units, resources or
 * the event log. The reversal and refusal tests depend on that count: a missing charge changes
 * nothing, and a defended tile moves the charge to the defender.
 */
using System;
using System.Linq;
using Offworld.GameCore;
using Xunit;

namespace Offworld.GameCore.Tests
{
	// Job 8: each effect a sabotage's info sets, a defended tile turning it back, and the refusal
	// without a charge. The human sabotages a building of AI player 1 next to its HQ.
	public class SabotageTests
	{
		private readonly GameServer mGame = TestGame.make();
		private readonly PlayerServer mHuman;
		private readonly PlayerServer mRival;
		private readonly TileServer mTarget;

		public SabotageTests()
		{
			mHuman = mGame.playerServer((PlayerType)0);
			mRival = mGame.playerServer((PlayerType)1);
			TestGame.found(mGame, mHuman.getPlayer());
			TestGame.found(mGame, mRival.getPlayer(), 200);
			// The target must connect to the rival's HQ and accept building type 1, so the rival's
			// construct call succeeds.
			mTarget = mGame.tileServerAll().First(pTile => pTile.isPotentialHQConnection(mRival.getPlayer()) && mRival.canConstruct(pTile, (BuildingType)1));
			mRival.construct(mTarget, (BuildingType)1);
			// Stops after 20 updates; every test assumes the target has become a building by then.
			for (int i = 0; i < 20 && !mTarget.isBuilding(); i++)
			{
				mGame.doUpdate();
			}
		}

		private SabotageType charge(string zSabotage)
		{
			SabotageType eSabotage = TestGame.type<SabotageType>(zSabotage);
			// Adds exactly one charge, so each sabotage call spends the only charge the human
			// holds.
			mHuman.changeSabotageCount(eSabotage, 1);
			return eSabotage;
		}

		private void sabotage(string zSabotage, TileServer pTile = null)
		{
			// With no tile given, the sabotage hits the rival's building.
			mHuman.sabotage(pTile ?? mTarget, charge(zSabotage));
		}

		[Theory]
		[InlineData("SABOTAGE_BOOST")]
		[InlineData("SABOTAGE_STRIKE")]
		[InlineData("SABOTAGE_OVERLOAD")]
		[InlineData("SABOTAGE_NETWORK_VIRUS")]
		[InlineData("SABOTAGE_EMP")]
		public void AreaEffectSetsItsTimerOnTheClaimedTilesInRange(string zSabotage)
		{
			InfoSabotage pInfo = TestGame.INFOS.sabotage(TestGame.type<SabotageType>(zSabotage));
			// Reads the timer that matches the info's flags, checked in this order: double, half,
			// overload, virus, and frozen when no flag is set. For example, an info with only
			// mbOverloadBuilding set is read through getOverloadTime.
			Func<TileServer, int> getTime = pTile => pInfo.mbDoubleBuilding ? pTile.getDoubleTime() : pInfo.mbHalfBuilding ? pTile.getHalfTime() : pInfo.mbOverloadBuilding ? pTile.getOverloadTime() : pInfo.mbVirusBuilding ? pTile.getVirusTime() : pTile.getFrozenTime();

			sabotage(zSabotage);

			Assert.True(getTime(mTarget) > 0);
			// Another claimed tile within the effect range must also get the timer, while an
			// unclaimed tile keeps zero.
			TileServer pNear = mGame.tileServerRangeIterator(mTarget, pInfo.miEffectRange).First(pTile => pTile != mTarget && pTile.isClaimed());
			Assert.True(getTime(pNear) > 0);
			Assert.True(getTime(mGame.tileServerAll().First(pTile => !pTile.isClaimed())) == 0);
			Assert.Equal(1, mTarget.getSabotagedCount(TestGame.type<SabotageType>(zSabotage)));
			Assert.Contains(mGame.gameEventsServer().maEvents, pEvent => pEvent.mzName == "Sabotage");
		}

		[Fact]
		public void ChainEffectWalksFromTheTargetToItsNeighbours()
		{
			sabotage("SABOTAGE_SURGE");

			Assert.True(mTarget.getOverloadTime() > 0);
			// The chain must reach at least one tile adjacent to the target.
			Assert.True(mGame.tileServerAdjacentAll(mTarget).Count(pTile => pTile.getOverloadTime() > 0) >= 1);
		}

		[Fact]
		public void DestroyUnitsKillsTheUnitsInRange()
		{
			mRival.createUnit(TestGame.INFOS.Globals.CLAIM_UNIT, BuildingType.NONE, mTarget);
			// The raider is expected to survive the storm, while the claim unit on the same tile
			// is killed.
			UnitServer pImmune = mRival.createUnit(TestGame.type<UnitType>("UNIT_RAIDER"), BuildingType.NONE, mTarget);

			sabotage("SABOTAGE_UNIT_STORM");

			Assert.Equal(new[] { pImmune.getID() }, mRival.getUnitList());
		}

		[Fact]
		public void ResourceBombLowersEachBombableLevel()
		{
			ResourceType eResource = (ResourceType)0;
			// Raises the level by three first, so there is a level for the bomb to lower by one
			// step.
			mTarget.changeResourceLevel(eResource, 3);
			ResourceLevelType eLevel = mTarget.getResourceLevel(eResource, false);

			sabotage("SABOTAGE_NUKE");

			Assert.Equal(eLevel - 1, mTarget.getResourceLevel(eResource, false));
		}

		[Fact]
		public void TakeoverGivesTheTileToTheAttackerForAWhile()
		{
			sabotage("SABOTAGE_MUTINY");

			Assert.Equal(mHuman.getPlayer(), mTarget.getOwner());
			// The human holds the tile for now, while getRealOwner still reports the rival.
			Assert.Equal(mRival.getPlayer(), mTarget.getRealOwner());
			Assert.True(mTarget.isTakeover());
		}

		[Fact]
		public void UnitSabotagesSendAHarvesterOrAPlunderer()
		{
			sabotage("SABOTAGE_HARVESTERS");
			sabotage("SABOTAGE_RAIDERS");

			// Units are read in unit-list order: the harvester first, mining the target, then the
			// raider, standing on it.
			UnitServer[] aUnits = mHuman.getUnitList().Select(i => mGame.unitServer(i)).ToArray();
			Assert.Equal(2, aUnits.Length);
			Assert.Equal(MissionType.MINE, aUnits[0].getMissionInfo().meMission);
			Assert.Equal(mTarget.getID(), aUnits[0].getMissionInfo().miData);
			Assert.Equal(mTarget, aUnits[1].tileServer());
		}

		[Fact]
		public void DamageTurnsTheBuildingBackIntoADamagedConstruction()
		{
			BuildingType eBuilding = mTarget.getBuildingType();

			sabotage("SABOTAGE_DYNAMITE");

			Assert.False(mTarget.isBuilding());
			// The tile drops back to a construction of the same building type.
			Assert.Equal(eBuilding, mTarget.getConstructionOrBuildingType());
		}

		[Fact]
		public void ClaimReturnAuctionAndNewResourceWorkOnTheirTiles()
		{
			// A tile the human claims itself, for claim return to hand back with one claim
			// refunded.
			TileServer pOwn = mGame.tileServerAll().First(pTile => mHuman.canClaimTile(pTile));
			mHuman.startClaim(pOwn);
			int iClaims = mHuman.getClaims();
			int iResources = mTarget.getResourceCount();

			sabotage("SABOTAGE_CLAIM_RETURN", pOwn);
			sabotage("SABOTAGE_AUCTION");
			sabotage("SABOTAGE_NEW_RESOURCE");

			Assert.False(pOwn.isClaimed());
			Assert.Equal(iClaims + 1, mHuman.getClaims());
			Assert.Equal(AuctionType.TILE, mGame.getAuction());
			Assert.Equal(mTarget.getID(), mGame.getAuctionData1());
			Assert.Equal(iResources + 1, mTarget.getResourceCount());
			// After the three sabotages, the target also blocks claims by the rival.
			Assert.True(mTarget.isClaimBlock(mRival.getPlayer()));
		}

		[Fact]
		public void HologramHidesTheBuildingUntilARevealShowsIt()
		{
			sabotage("SABOTAGE_HOLOGRAM");
			Assert.True(mTarget.isHologram());
			// Player 2's team is not shown the true building, but after the reveal the human's
			// team is.
			Assert.False(mTarget.showCorrectBuilding(mGame.playerServer((PlayerType)2).getTeam(), false));

			sabotage("SABOTAGE_REVEAL");
			Assert.True(mTarget.showCorrectBuilding(mHuman.getTeam(), false));
		}

		[Fact]
		public void ADefendedTileTurnsTheSabotageBackOnTheAttacker()
		{
			SabotageType eDefend = TestGame.type<SabotageType>("SABOTAGE_GUARDS");
			mRival.changeSabotageCount(eDefend, 1);
			// The rival spends its own guards charge on its own tile to defend it.
			mRival.sabotage(mTarget, eDefend);
			Assert.Equal(eDefend, mTarget.getDefendSabotage());

			sabotage("SABOTAGE_DYNAMITE");

			Assert.True(mTarget.isBuilding());
			Assert.Equal(SabotageType.NONE, mTarget.getDefendSabotage());
			// The reversed dynamite charge ends up with the rival, and the human's charge is used
			// up.
			Assert.Equal(1, mRival.getSabotageCount(TestGame.type<SabotageType>("SABOTAGE_DYNAMITE")));
			Assert.Equal(0, mHuman.getSabotageCount(TestGame.type<SabotageType>("SABOTAGE_DYNAMITE")));
			Assert.Contains(mGame.gameEventsServer().maEvents, pEvent => pEvent.mzName == "SabotageReversal");
		}

		[Fact]
		public void SabotageIsRefusedWithoutACharge()
		{
			// No charge was added, so the call is refused and the building stands.
			mHuman.sabotage(mTarget, TestGame.type<SabotageType>("SABOTAGE_DYNAMITE"));

			Assert.True(mTarget.isBuilding());
		}
	}
}
