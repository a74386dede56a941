using System;

namespace Offworld.GameCore
{
	public static class Utils
	{
		public static int clamp(int iValue, int iMin, int iMax)
		{
			return Math.Min(Math.Max(iValue, iMin), iMax);
		}

		// Hex steps through cube coordinates; odd-r offset gives q = x - y / 2, r = y.
		public static int stepDistanceTile(TileClient pTileA, TileClient pTileB)
		{
			int iDQ = pTileB.getX() - pTileB.getY() / 2 - pTileA.getX() + pTileA.getY() / 2;
			int iDR = pTileB.getY() - pTileA.getY();
			return Math.Max(Math.Abs(iDQ + iDR), Math.Max(Math.Abs(iDQ), Math.Abs(iDR)));
		}

		public static bool adjacentTiles(TileClient pTileA, TileClient pTileB)
		{
			return stepDistanceTile(pTileA, pTileB) == 1;
		}

		// The distance grows with both coordinate gaps, so the farthest pair is one of the two diagonals of corners.
		public static int maxStepDistance(GameServer pGame)
		{
			MapClient pMap = pGame.mapClient();
			int iLast = pMap.numTiles() - 1;
			int iWidth = pGame.gameSettings().miWidth;
			return Math.Max(stepDistanceTile(pMap.tileClient(0), pMap.tileClient(iLast)), stepDistanceTile(pMap.tileClient(iWidth - 1), pMap.tileClient(iLast + 1 - iWidth)));
		}

		public static bool isBuildingValid(BuildingType eBuilding, HQType eHQ)
		{
			HQType eBuildingHQ = Globals.Infos.building(eBuilding).meHQ;
			return eBuildingHQ == HQType.NONE || eBuildingHQ == eHQ;
		}

		public static bool isBuildingYield(BuildingType eBuilding, ResourceType eResource, GameServer pGame)
		{
			InfoBuilding pInfo = pGame.infos().building(eBuilding);
			return pInfo.maiResourceMining[(int)eResource] > 0 || pInfo.maiResourceOutput[(int)eResource] > 0;
		}
	}
}
