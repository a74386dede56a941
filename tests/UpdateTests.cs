using System.Linq;
using Offworld.GameCore;
using Xunit;

namespace Offworld.GameCore.Tests
{
	// The game's update step: the clock, the AI players' turns and the auction. A claim unit
	// arriving, a construction finishing and a patent order finishing are in PlayerActionTests.
	public class UpdateTests
	{
		[Fact]
		public void AIPlayersFoundAndActOverTheUpdates()
		{
			GameServer pGame = TestGame.make();

			for (int i = 0; i < 100; i++)
			{
				pGame.doUpdate();
			}

			PlayerServer[] aAIs = pGame.getPlayerServerAll().Where(pPlayer => !pPlayer.isHuman()).ToArray();
			Assert.All(aAIs, pPlayer => Assert.Equal(1, pPlayer.getNumHQs()));
			Assert.All(aAIs, pPlayer => Assert.True(pPlayer.getNumBuildings() + pPlayer.getNumConstructions() > 0));
			Assert.Equal(0, pGame.playerServer((PlayerType)0).getNumHQs());
		}

		[Fact]
		public void TheClockRunsThroughHoursAndDaysToTheLastDay()
		{
			GameServer pGame = TestGame.make(pSettings =>
			{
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
			pHuman.increaseBid();
			int iMoney = pHuman.getMoney(false);

			for (int i = 0; i < TestGame.INFOS.Globals.AUCTION_TIME_BID; i++)
			{
				Assert.True(pGame.isAuction());
				pGame.doUpdate();
			}

			Assert.False(pGame.isAuction());
			Assert.Equal(1, pHuman.getClaims());
			Assert.Equal(iMoney - TestGame.INFOS.Globals.AUCTION_BID_INCREMENT, pHuman.getMoney(false));
		}
	}
}
