/*
 * Holds one unit's state: owner, tile id, type, planned construction, mission, quantities,
 * sabotage and cargo, all set at creation or by subclasses. Team and whole cargo are derived when
 * asked. The tile is kept only as its id, read from pTile when the unit is built.
 */
namespace Offworld.GameCore
{
	public class UnitClient
	{
		protected GameClient mGame;
		protected int miID;
		protected PlayerType meOwner;
		protected int miTileID;
		protected UnitType meType;
		protected BuildingType meConstruction;
		/// <summary>
		/// Starts with NONE and -1. getMissionInfo hands out this same object, so callers change
		/// the mission in place.
		/// </summary>
		protected MissionInfo mMission = new MissionInfo();
		protected int miHarvestQuantity;
		protected int miPlunderQuantity;
		protected SabotageType meSabotage = SabotageType.NONE;
		protected ResourceType meCargoResource = ResourceType.NONE;
		protected int miCargoQuantity;

		public UnitClient(GameClient pGame, int iID, PlayerType eOwner, TileClient pTile, UnitType eType, BuildingType eConstruction)
		{
			mGame = pGame;
			miID = iID;
			meOwner = eOwner;
			miTileID = pTile.getID();
			meType = eType;
			meConstruction = eConstruction;
		}

		public virtual int getID()
		{
			return miID;
		}

		public virtual UnitType getType()
		{
			return meType;
		}

		public virtual PlayerType getOwner()
		{
			return meOwner;
		}

		public virtual int getTeam()
		{
			// The owner's player is looked up on every call.
			return mGame.playerClient(meOwner).getTeam();
		}

		public virtual MissionInfo getMissionInfo()
		{
			return mMission;
		}

		public virtual BuildingType getConstructionType()
		{
			return meConstruction;
		}

		public virtual int getHarvestQuantity()
		{
			return miHarvestQuantity;
		}

		public virtual ResourceType getCargoResource()
		{
			return meCargoResource;
		}

		// Cargo is kept in thousandths, as stockpiles are.
		public virtual int getWholeCargoQuantity()
		{
			// Integer division drops the fraction: 2500 thousandths give 2.
			return miCargoQuantity / 1000;
		}
	}
}
