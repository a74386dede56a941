using System;
using System.Linq;

namespace Offworld.GameCore
{
	public class UnitServer : UnitClient
	{
		public UnitServer(GameServer pGame, int iID, PlayerType eOwner, TileServer pTile, UnitType eType, BuildingType eConstruction) : base(pGame, iID, eOwner, pTile, eType, eConstruction)
		{
		}

		public virtual GameServer gameServer()
		{
			return (GameServer)mGame;
		}

		public virtual PlayerServer ownerServer()
		{
			return gameServer().playerServer(meOwner);
		}

		public virtual TileServer tileServer()
		{
			return gameServer().tileServer(miTileID);
		}

		public virtual void setMissionInfo(MissionType eMission, int iData, bool bAnnounce)
		{
			mMission.meMission = eMission;
			mMission.miData = iData;
		}

		public virtual void setHarvestQuantity(int iQuantity)
		{
			miHarvestQuantity = iQuantity;
		}

		public virtual void setPlunderQuantity(int iQuantity)
		{
			miPlunderQuantity = iQuantity;
		}

		public virtual void setSabotageType(SabotageType eSabotage)
		{
			meSabotage = eSabotage;
		}

		// A unit on a CONSTRUCT or MINE mission flies one step a turn toward its tile. There a CONSTRUCT unit starts the
		// construction and is gone; a MINE unit adds the tile's rates to its owner's stockpile each turn until its harvest is used up.
		public virtual void doUpdate()
		{
			if (mMission.meMission != MissionType.CONSTRUCT && mMission.meMission != MissionType.MINE)
			{
				return;
			}
			TileServer pTarget = gameServer().tileServer(mMission.miData);
			if (tileServer() != pTarget)
			{
				miTileID = gameServer().tileServerAdjacentAll(tileServer()).OrderBy(p => Utils.stepDistanceTile(p, pTarget)).First().getID();
			}
			if (tileServer() != pTarget)
			{
				return;
			}
			if (mMission.meMission == MissionType.CONSTRUCT)
			{
				ownerServer().finishClaim(pTarget, meConstruction, true);
				ownerServer().killUnit(this, false, false);
				return;
			}
			for (ResourceType eResource = 0; eResource < gameServer().infos().resourcesNum(); eResource++)
			{
				int iHarvest = Math.Min(pTarget.getPotentialResourceRate(eResource, 0), miHarvestQuantity);
				ownerServer().changeWholeResourceStockpile(eResource, iHarvest);
				miHarvestQuantity -= iHarvest;
			}
			if (miHarvestQuantity <= 0)
			{
				ownerServer().killUnit(this, false, false);
			}
		}
	}
}
