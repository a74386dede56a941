/*
 * Makes tile servers; GameServer installs an instance in Globals.Factory.
 */
namespace Offworld.GameCore
{
	public class GameFactory
	{
		public virtual TileServer createTileServer(GameClient pGame)
		{
			return new TileServer(pGame);
		}
	}
}
