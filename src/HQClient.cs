/*
 * Reads an HQ's owner, type and tile. Its static helpers find the tiles an HQ's footprint covers
 * and the stockpile bonus that a founding tile gives.
 */
using System.Collections.Generic;

namespace Offworld.GameCore
{
	public class HQClient
	{
		protected GameClient mGame;
		protected int miID;
		protected PlayerType meOwner;
		protected int miTileID;
		protected HQType meType;

		public HQClient(GameClient pGame, int iID, PlayerType eOwner, TileClient pTile, HQType eType)
		{
			mGame = pGame;
			miID = iID;
			meOwner = eOwner;
			miTileID = pTile.getID();
			meType = eType;
		}

		public virtual HQType getType()
		{
			return meType;
		}

		public virtual PlayerType getOwner()
		{
			return meOwner;
		}

		public virtual TileClient tileClient()
		{
			// Looks the tile up by id on each call.
			return mGame.mapClient().tileClient(miTileID);
		}

		// The tile and the neighbours the HQ's footprint marks.
		public static IEnumerable<TileClient> getHQFootprint(TileClient pTile, GameClient pGame, InfoHQ pInfo)
		{
			// Runs lazily: the centre tile comes first, then the marked neighbours in direction
			// order, skipping neighbours that fall off the map.
			yield return pTile;
			for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++)
			{
				TileClient pAdjacent = pGame.mapClient().tileClientAdjacent(pTile, eDirection);
				if (pInfo.mabFootprint[(int)eDirection] && pAdjacent != null)
				{
					yield return pAdjacent;
				}
			}
		}

		// Stockpile an HQ founded over the tile gets: the rate of the tile's level of the HQ's base resource.
		public static int resourceBonus(ResourceType eResource, TileClient pTile, PlayerType ePlayer, HQType eHQ, GameClient pGame, Infos pInfos)
		{
			ResourceLevelType eLevel = pTile.getResourceLevel(eResource, false);
			// Only the HQ's base resource counts, and a tile with no level of it gives 0.
			return (eResource == pInfos.HQ(eHQ).meBaseResource && eLevel != ResourceLevelType.NONE) ? pInfos.resourceLevel(eLevel).miRate : 0;
		}
	}
}
