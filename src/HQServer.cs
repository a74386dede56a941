/*
 * Server-side HQ that returns its tile as the TileServer held by the server map.
 */
namespace Offworld.GameCore
{
	public class HQServer : HQClient
	{
		public HQServer(GameServer pGame, int iID, PlayerType eOwner, TileServer pTile, HQType eType) : base(pGame, iID, eOwner, pTile, eType)
		{
		}

		public virtual TileServer tileServer()
		{
			return (TileServer)tileClient();
		}
	}
}
