using System.Linq;
using Offworld.GameCore;
using Xunit;

namespace Offworld.GameCore.Tests
{
	// Jobs 1 to 10: the human player's actions, each from its entry point.
	public class PlayerActionTests
	{
		[Fact]
		public void FoundPutsTheHQOnItsTileAndRefusesASecondPlace()
		{
			GameServer pGame = TestGame.make();
			PlayerServer pHuman = pGame.playerServer((PlayerType)0);
			TileServer pTile = pGame.tileServerAll().First(pLoop => pHuman.canFound(pLoop, (HQType)0));

			HQServer pHQ = pHuman.found(pTile, (HQType)0);

			Assert.NotNull(pHQ);
			Assert.Same(pHQ, pGame.hqServer(pTile.getHQID()));
			Assert.Equal(pHuman.getPlayer(), pTile.getOwner());
			Assert.Equal((HQType)0, pHuman.getHQ());
			Assert.Equal((HQLevelType)0, pHuman.getHQLevel());
			Assert.True(pGame.tileServerAll().All(pLoop => pLoop.getVisibility(pHuman.getPlayer()) == VisibilityType.VISIBLE));
			Assert.Null(pHuman.found(pGame.tileServerAll().Last(pLoop => !pLoop.isClaimed()), (HQType)0));
		}
	}
}
