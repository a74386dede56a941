/*
 * Sets up the server-side map: init stores the game, its infos and settings and adds one
 * default-terrain TerrainInfo per terrain slot, then initTiles builds one TileServer per tile
 * index. init must run before initTiles.
 */
using Offworld.SystemCore;

namespace Offworld.GameCore
{
	public class MapServer : MapClient
	{
		public MapServer(GameClient pGame)
		 : base(pGame)
		{
		}

		public virtual void makeDirtyTiles()
		{
			mbDirtyTiles = true;
		}

		public virtual void clearDirtyTiles()
		{
			mbDirtyTiles = false;
		}

		public virtual void init(GameServer pGame)
		{
			using (new UnityProfileScope("MapServer.init"))
			{
				mGame = pGame;
				mInfo = pGame.infos();
				TerrainType eDefaultTerrain;
				if (mGame != null)
				{
					eDefaultTerrain = mGame.infos().Globals.DEFAULT_TERRAIN;
					mSettings = mGame.gameSettings();
				}
				else
				{
					eDefaultTerrain = mInfo.Globals.DEFAULT_TERRAIN;
				}
				for (int iLoopTerrain = 0; iLoopTerrain < numTerrains(); iLoopTerrain++)
				{
					maTerrainInfos.Add(new TerrainInfo(eDefaultTerrain, HeightType.NONE, WindType.NONE, IceType.NONE));
				}
			}
		}

		public virtual void initTiles()
		{
			using (new UnityProfileScope("MapServer.initTiles"))
			{
				for (int iLoopTile = 0; iLoopTile < numTiles(); iLoopTile++)
				{
					TileServer pTile = Globals.Factory.createTileServer(mGame);
					// The cast relies on mGame having been set to a GameServer by init.
					pTile.init((GameServer)mGame, iLoopTile);
					maTiles.Add(pTile);
				}
				// Marks the freshly built tile set as changed.
				makeDirtyTiles();
			}
		}

		public virtual TileServer tileServer(int iIndex)
		{
			// The cast holds for tiles created by initTiles.
			return (TileServer)tileClient(iIndex);
		}
	}

}
