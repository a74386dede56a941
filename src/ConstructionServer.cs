/*
 * Tracks a building under construction. Once its updates reach the building's construction time
 * plus damage, it replaces itself with a finished building that has the same id and stands on the
 * same tile.
 */
namespace Offworld.GameCore
{
	public class ConstructionServer
	{
		protected GameServer mGame;
		protected int miID;
		protected int miTileID;
		protected BuildingType meType;
		// Damage adds updates to the building's construction time.
		protected int miDamage;
		protected int miProgress;

		public ConstructionServer(GameServer pGame, int iID, TileServer pTile, BuildingType eType)
		{
			mGame = pGame;
			miID = iID;
			miTileID = pTile.getID();
			meType = eType;
		}

		public virtual BuildingType getType()
		{
			return meType;
		}

		public virtual TileServer tileServer()
		{
			return mGame.tileServer(miTileID);
		}

		public virtual PlayerType getOwner()
		{
			return tileServer().getOwner();
		}

		public virtual void setDamage(int iDamage)
		{
			// Replaces any earlier damage rather than adding to it.
			miDamage = iDamage;
		}

		// Once done, it becomes a building of its type under the same id.
		public virtual void doUpdate()
		{
			// Progress counts updates, so with a construction time of 10 and damage 3 it finishes
			// on the 13th call.
			if (++miProgress < Globals.Infos.building(meType).miConstructionTime + miDamage)
			{
				return;
			}
			mGame.getConstructionDictionary().Remove(miID);
			mGame.getBuildingDictionary().Add(miID, new BuildingServer(mGame, miID, tileServer(), meType));
			tileServer().setConstructionID(-1);
			tileServer().setBuildingID(miID);
		}
	}
}
