using System;

namespace Offworld.GameCore
{
	// The owner is the tile's, so a takeover hands the building over with the tile.
	public class BuildingServer
	{
		protected GameServer mGame;
		protected int miID;
		protected int miTileID;
		protected BuildingType meType;
		protected bool mbOff;

		public BuildingServer(GameServer pGame, int iID, TileServer pTile, BuildingType eType)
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

		public virtual BuildingClassType getClass()
		{
			return Globals.Infos.building(meType).meClass;
		}

		public virtual TileServer tileServer()
		{
			return mGame.tileServer(miTileID);
		}

		public virtual PlayerType getOwner()
		{
			return tileServer().getOwner();
		}

		public virtual int getX()
		{
			return tileServer().getX();
		}

		public virtual int getY()
		{
			return tileServer().getY();
		}

		public virtual bool isOff()
		{
			return mbOff;
		}

		public virtual void toggleOff()
		{
			mbOff = !mbOff;
		}

		public virtual int getConnections()
		{
			return tileServer().countConnections(meType, getOwner(), false);
		}

		public virtual bool isFrozen()
		{
			return tileServer().getFrozenTime() > 0;
		}

		public virtual bool isHalf()
		{
			return tileServer().getHalfTime() > 0;
		}

		public virtual bool isOverload()
		{
			return tileServer().getOverloadTime() > 0;
		}

		public virtual bool isWorked()
		{
			return !mbOff && !isFrozen();
		}

		// Closed to a team: switched off, or the team's own building.
		public virtual bool isClosed(int iTeam)
		{
			return mbOff || tileServer().getTeam() == iTeam;
		}

		// How many of the next iTurns the building stands open to iTeam, out of its sabotage timers.
		public virtual int calculateOpenCount(int iTurns, int iTeam)
		{
			TileServer pTile = tileServer();
			return isClosed(iTeam) ? 0 : Math.Max(0, iTurns - Math.Max(Math.Max(pTile.getFrozenTime(), pTile.getHalfTime()), Math.Max(pTile.getOverloadTime(), pTile.getVirusTime())));
		}

		// A taken-over building stays its real owner's to scrap.
		public virtual bool canScrap()
		{
			return tileServer().isOwnerReal();
		}

		// A worked building makes for its owner what GameClient.calculateRevenue prices for it: outputs and mining in
		// thousandths, entertainment in money, both scaled alike; its inputs are spent, what the stockpile lacks bought.
		public virtual void doUpdate()
		{
			if (!isWorked())
			{
				return;
			}
			TileServer pTile = tileServer();
			PlayerServer pOwner = mGame.playerServer(getOwner());
			int iConnections = getConnections();
			if (Globals.Infos.building(meType).miEntertainment > 0)
			{
				pOwner.changeMoney(mGame.scaleOutput(mGame.entertainmentProfit(meType, pTile, getOwner(), false, false), pTile, iConnections, false));
			}
			for (ResourceType eResource = 0; eResource < Globals.Infos.resourcesNum(); eResource++)
			{
				pOwner.changeResourceStockpile(eResource, mGame.scaleOutput(mGame.getBuildingResourceMade(meType, eResource, pTile) * 1000, pTile, iConnections, false));
				pOwner.spend(eResource, mGame.getBuildingResourceUsed(meType, eResource, pTile));
			}
		}

		public virtual void scrap()
		{
			mGame.getBuildingDictionary().Remove(miID);
			tileServer().setBuildingID(-1);
		}
	}
}
