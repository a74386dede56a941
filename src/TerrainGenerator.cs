using System;
using System.Linq;

namespace Offworld.GameCore
{
	public static class TerrainGenerator
	{
		// Gives about one usable tile in three a resource.
		public static void placeResources(GameServer pGame)
		{
			foreach (TileServer pTile in pGame.tileServerAll())
			{
				if (pTile.usable() && pGame.random().Next(3) == 0)
				{
					addResource(pGame, pTile, false);
				}
			}
		}

		// A resource picked by its appearance odds at the game's location, at a random level; bNew picks only among resources the tile lacks.
		public static void addResource(GameServer pGame, TileServer pTile, bool bNew)
		{
			Infos pInfos = pGame.infos();
			Func<InfoResource, int> getProb = pInfo => (bNew && pTile.getResourceLevel(pInfo.meType, false) != ResourceLevelType.NONE) ? 0 : pInfo.maiLocationAppearanceProb[(int)pGame.getLocation()];
			int iRoll = pGame.random().Next(Math.Max(1, pInfos.resources().Sum(getProb)));
			foreach (InfoResource pInfo in pInfos.resources())
			{
				if (iRoll < getProb(pInfo))
				{
					int iLevel = pGame.random().Next((int)pInfos.resourceLevelsNum());
					pTile.changeResourceLevel(pInfo.meType, iLevel - (int)pTile.getResourceLevel(pInfo.meType, false));
					return;
				}
				iRoll -= getProb(pInfo);
			}
		}
	}
}
