using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	// Hex map in "odd-r" offset: tile id = y * width + x, odd rows shifted half a tile right.
	public class MapClient
	{
		// Column and row steps of each DirectionType (NW, NE, E, SE, SW, W) from an even row; odd rows add 1 to x when y changes.
		static readonly int[] aiDirectionX = { -1, 0, 1, 0, -1, -1 };
		static readonly int[] aiDirectionY = { -1, -1, 0, 1, 1, 0 };

		public GameClient mGame;
		public Infos mInfo;
		public GameSettings mSettings;
		public List<TerrainInfo> maTerrainInfos = new List<TerrainInfo>();
		public List<TileClient> maTiles = new List<TileClient>();
		public bool mbDirtyTiles;

		public MapClient(GameClient pGame)
		{
			mGame = pGame;
		}

		public virtual int numTiles()
		{
			return mSettings.miWidth * mSettings.miHeight;
		}

		public virtual int numTerrains()
		{
			return (int)mInfo.terrainsNum();
		}

		public virtual TileClient tileClient(int iIndex)
		{
			return maTiles[iIndex];
		}

		public virtual List<TileClient> tileClientAll()
		{
			return maTiles;
		}

		// null off the map
		public virtual TileClient tileClientXY(int iX, int iY)
		{
			return (iX >= 0 && iY >= 0 && iX < mSettings.miWidth && iY < mSettings.miHeight) ? maTiles[iY * mSettings.miWidth + iX] : null;
		}

		public virtual TileClient tileClientAdjacent(TileClient pTile, DirectionType eDirection)
		{
			int iDY = aiDirectionY[(int)eDirection];
			return tileClientXY(pTile.getX() + aiDirectionX[(int)eDirection] + ((iDY != 0) ? (pTile.getY() & 1) : 0), pTile.getY() + iDY);
		}

		public virtual List<TileClient> tileClientAdjacentAll(TileClient pTile)
		{
			return Enumerable.Range(0, (int)DirectionType.NUM_TYPES).Select(i => tileClientAdjacent(pTile, (DirectionType)i)).Where(p => p != null).ToList();
		}

		// The tile at column/row offset (iDX, iDY) when it is on the map and within iRange steps, else null.
		public virtual TileClient tileClientRange(TileClient pTile, int iDX, int iDY, int iRange)
		{
			TileClient pRangeTile = tileClientXY(pTile.getX() + iDX, pTile.getY() + iDY);
			return (pRangeTile != null && Utils.stepDistanceTile(pTile, pRangeTile) <= iRange) ? pRangeTile : null;
		}

		// A step never moves more than one column or row, so the square of offsets covers every tile in range.
		public virtual List<TileClient> tileClientRangeIterator(TileClient pTile, int iRange)
		{
			List<TileClient> aTiles = new List<TileClient>();
			for (int iDY = -iRange; iDY <= iRange; iDY++)
			{
				for (int iDX = -iRange; iDX <= iRange; iDX++)
				{
					TileClient pRangeTile = tileClientRange(pTile, iDX, iDY, iRange);
					if (pRangeTile != null)
					{
						aTiles.Add(pRangeTile);
					}
				}
			}
			return aTiles;
		}

		public virtual List<int> tileRingIds(int iID, int iRange)
		{
			return tileClientRangeIterator(tileClient(iID), iRange).Where(p => Utils.stepDistanceTile(p, tileClient(iID)) == iRange).Select(p => p.getID()).ToList();
		}
	}
}
