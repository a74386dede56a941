/*
 * Holds one map tile's state: owner and real owner, resource level per kind, visibility per
 * player, occupant ids, sabotage timers and a claim block. Its queries combine this state with
 * game data from infos() and with neighbours from mapClient(), so the map must exist before they
 * run. Occupants are kept as ids, -1 for none, and looked up through the game when asked. getArea
 * floods and caches area ids across tiles. The arrays stay null until TileServer.init sizes them,
 * and TileServer holds every setter and the per-update countdown.
 */
using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	public class TileClient
	{
		protected GameClient mGame;
		protected int miID;
		protected int miX;
		protected int miY;
		/// <summary>
		/// -2 means not yet worked out, -1 means off land, and any other value is the id of the
		/// area's first tile asked.
		/// </summary>
		protected int miArea = -2;
		protected TerrainType meTerrain = TerrainType.NONE;
		protected PlayerType meOwner = PlayerType.NONE;
		/// <summary>
		/// Differs from meOwner only while a takeover holds the tile.
		/// </summary>
		protected PlayerType meRealOwner = PlayerType.NONE;
		/// <summary>
		/// Indexed by ResourceType and sized in TileServer.init, like the two arrays below.
		/// </summary>
		protected ResourceLevelType[] maeResourceLevel;
		protected VisibilityType[] maeVisibility;
		protected int[] maiSabotagedCount;
		protected int miHQID = -1;
		protected int miBuildingID = -1;
		protected int miConstructionID = -1;
		/// <summary>
		/// Timers count down by one in each TileServer.doUpdate and stop at 0.
		/// </summary>
		protected int miDoubleTime;
		protected int miHalfTime;
		protected int miOverloadTime;
		protected int miVirusTime;
		protected int miFrozenTime;
		protected SabotageType meFrozenSabotage = SabotageType.NONE;
		protected int miTakeoverTime;
		protected int miDefendTime;
		protected SabotageType meDefendSabotage = SabotageType.NONE;
		protected bool mbRevealDefendSabotage;
		protected bool mbHologram;
		/// <summary>
		/// Teams that see the real building through a hologram.
		/// </summary>
		protected HashSet<int> maiRevealBuildingTeams = new HashSet<int>();
		protected PlayerType meClaimBlockPlayer = PlayerType.NONE;
		protected int miClaimBlockTime;
		protected int miFirstClaimTurn;

		public TileClient(GameClient pGame)
		{
			mGame = pGame;
		}

		public virtual int getID()
		{
			return miID;
		}

		public virtual int getX()
		{
			return miX;
		}

		public virtual int getY()
		{
			return miY;
		}

		public virtual PlayerType getOwner()
		{
			return meOwner;
		}

		public virtual PlayerType getRealOwner()
		{
			return meRealOwner;
		}

		/// <summary>
		/// False while a takeover holds the tile.
		/// </summary>
		public virtual bool isOwnerReal()
		{
			return meOwner == meRealOwner;
		}

		public virtual bool isClaimed()
		{
			return meOwner != PlayerType.NONE;
		}

		public virtual PlayerServer ownerServer()
		{
			// Null for an unclaimed tile, so callers check before using it.
			return isClaimed() ? mGame.playerServer(meOwner) : null;
		}

		public virtual int getTeam()
		{
			// -1 for an unclaimed tile.
			return isClaimed() ? ownerServer().getTeam() : -1;
		}

		public virtual VisibilityType getVisibility(PlayerType ePlayer)
		{
			// The player's number indexes the array, so it must be below the player count.
			return maeVisibility[(int)ePlayer];
		}

		public virtual int getHQID()
		{
			return miHQID;
		}

		public virtual bool isBuilding()
		{
			return miBuildingID != -1;
		}

		public virtual bool isConstruction()
		{
			return miConstructionID != -1;
		}

		public virtual bool isEmpty()
		{
			return miHQID == -1 && !isBuilding() && !isConstruction();
		}

		public virtual BuildingServer buildingServer()
		{
			// Looked up by id; getBuildingType checks isBuilding first.
			return mGame.buildingServer(miBuildingID);
		}

		public virtual ConstructionServer constructionServer()
		{
			return mGame.constructionServer(miConstructionID);
		}

		public virtual BuildingType getBuildingType()
		{
			return isBuilding() ? buildingServer().getType() : BuildingType.NONE;
		}

		public virtual BuildingType getConstructionOrBuildingType()
		{
			// A construction's planned type wins over a standing building.
			return isConstruction() ? constructionServer().getType() : getBuildingType();
		}

		public virtual int getDoubleTime()
		{
			return miDoubleTime;
		}

		public virtual int getHalfTime()
		{
			return miHalfTime;
		}

		public virtual int getOverloadTime()
		{
			return miOverloadTime;
		}

		public virtual int getVirusTime()
		{
			return miVirusTime;
		}

		public virtual int getFrozenTime()
		{
			return miFrozenTime;
		}

		public virtual bool isTakeover()
		{
			return miTakeoverTime > 0;
		}

		public virtual SabotageType getDefendSabotage()
		{
			return meDefendSabotage;
		}

		public virtual bool isHologram()
		{
			return mbHologram;
		}

		public virtual bool isShowWrongBuilding()
		{
			// A hologram misleads only when there is a construction or building to misread.
			return mbHologram && getConstructionOrBuildingType() != BuildingType.NONE;
		}

		// bOwnerTeam: the owner's own team sees through its hologram.
		public virtual bool showCorrectBuilding(int iTeam, bool bOwnerTeam)
		{
			return !mbHologram || maiRevealBuildingTeams.Contains(iTeam) || (bOwnerTeam && iTeam == getTeam());
		}

		// PlayerType.NONE asks whether any player's block stands.
		public virtual bool isClaimBlock(PlayerType ePlayer)
		{
			// The player who set the block is never blocked by it, and the block lasts while its
			// time is above 0.
			return miClaimBlockTime > 0 && meClaimBlockPlayer != ePlayer;
		}

		public virtual int getSabotagedCount(SabotageType eSabotage)
		{
			return maiSabotagedCount[(int)eSabotage];
		}

		public virtual int getFirstClaimTurn()
		{
			return miFirstClaimTurn;
		}

		// bAdjacent: the best level among this tile and its neighbours.
		public virtual ResourceLevelType getResourceLevel(ResourceType eResource, bool bAdjacent)
		{
			ResourceLevelType eLevel = maeResourceLevel[(int)eResource];
			// Neighbours are asked with bAdjacent false, so this doesn't recurse. The higher enum
			// value wins: own level 1 and a neighbour at 3 give 3.
			return bAdjacent ? mGame.mapClient().tileClientAdjacentAll(this).Select(p => p.getResourceLevel(eResource, false)).Append(eLevel).Max() : eLevel;
		}

		public virtual int getResourceCount()
		{
			// The number of resources present at any level.
			return maeResourceLevel.Count(e => e != ResourceLevelType.NONE);
		}

		public virtual int getPotentialResourceRate(ResourceType eResource, int iModifier)
		{
			ResourceLevelType eLevel = maeResourceLevel[(int)eResource];
			// The level's rate, 0 when the resource is absent, plus the terrain's own rate for it.
			int iRate = ((eLevel != ResourceLevelType.NONE) ? mGame.infos().resourceLevel(eLevel).miRate : 0) + mGame.infos().terrain(meTerrain).maiResourceRate[(int)eResource];
			// Integer math truncates: base 4 with modifier 50 gives 4*150/100 = 6, and with
			// modifier 25 gives 5.
			return iRate * (100 + iModifier) / 100;
		}

		// The potential rates, the HQ's base resource counting double.
		public virtual int getHQValue(HQType eHQ)
		{
			// With iron at 6 and water at 2, an HQ whose base resource is iron scores 6*2 + 2 =
			// 14.
			return mGame.infos().resources().Sum(p => getPotentialResourceRate(p.meType, 0) * ((p.meType == mGame.infos().HQ(eHQ).meBaseResource) ? 2 : 1));
		}

		public virtual int getHQValueAverage()
		{
			// The mean over every HQ kind, truncated to an int.
			return (int)mGame.infos().HQs().Average(p => getHQValue(p.meType));
		}

		// The HQ's whole footprint lies on usable land.
		public virtual bool isHQMinimum(HQType eHQ)
		{
			// mabFootprint is indexed by direction. A neighbour off the map is null, and
			// null?.usable() == true is false, so such a footprint fails.
			return usable() && Enumerable.Range(0, (int)DirectionType.NUM_TYPES).All(i => !mGame.infos().HQ(eHQ).mabFootprint[i] || mGame.mapClient().tileClientAdjacent(this, (DirectionType)i)?.usable() == true);
		}

		public virtual bool isTerrainRate()
		{
			// True when the terrain alone yields any resource.
			return mGame.infos().terrain(meTerrain).maiResourceRate.Any(i => i > 0);
		}

		public virtual bool isGeothermal()
		{
			// The terrain itself yields the energy resource named in Globals.
			return mGame.infos().terrain(meTerrain).maiResourceRate[(int)mGame.infos().Globals.ENERGY_RESOURCE] > 0;
		}

		public virtual TerrainType getTerrain()
		{
			return meTerrain;
		}

		public virtual HeightType getHeight()
		{
			// Height comes from the map's per-terrain table, not from infos().
			return mGame.mapClient().maTerrainInfos[(int)meTerrain].meHeight;
		}

		// Land: the terrain carries no ice or water.
		public virtual bool usable()
		{
			return mGame.mapClient().maTerrainInfos[(int)meTerrain].meIce == IceType.NONE;
		}

		public virtual bool canMine()
		{
			// Usable land with no HQ, building or construction.
			return usable() && isEmpty();
		}

		// Areas are the groups of usable tiles joined by steps, named by the id of the first tile asked; -1 off land.
		public virtual int getArea()
		{
			if (miArea == -2)
			{
				// On unusable land the flood loop below doesn't start, and the tile stays -1.
				miArea = usable() ? miID : -1;
				List<TileClient> aTiles = new List<TileClient> { this };
				// Breadth-first flood. Each tile reached takes this tile's id and keeps it, so
				// later asks on those tiles return at once.
				for (int i = 0; miArea != -1 && i < aTiles.Count; i++)
				{
					foreach (TileClient pAdjacent in mGame.mapClient().tileClientAdjacentAll(aTiles[i]))
					{
						// Unusable neighbours stay -2 and get -1 when they are asked themselves.
						if (pAdjacent.miArea == -2 && pAdjacent.usable())
						{
							pAdjacent.miArea = miID;
							aTiles.Add(pAdjacent);
						}
					}
				}
			}
			return miArea;
		}

		public virtual bool adjacentToHQ(PlayerType ePlayer)
		{
			// True when ePlayer owns a neighbour that holds an HQ.
			return mGame.mapClient().tileClientAdjacentAll(this).Any(p => p.getHQID() != -1 && p.getOwner() == ePlayer);
		}

		// Modules are not placed on the map in this game core, so no tile is next to one.
		public virtual bool adjacentToModule()
		{
			return false;
		}

		// A chain of the owner's tiles leads from this tile to one holding an HQ.
		public virtual bool isConnectedToHQ()
		{
			List<TileClient> aTiles = new List<TileClient> { this };
			// Breadth-first walk over the current owner's tiles. An unclaimed tile returns false
			// at once, and a tile holding its own HQ returns true.
			for (int i = 0; isClaimed() && i < aTiles.Count; i++)
			{
				if (aTiles[i].getHQID() != -1)
				{
					return true;
				}
				// The current owner counts, so tiles held by a takeover link up for the taker.
				aTiles.AddRange(mGame.mapClient().tileClientAdjacentAll(aTiles[i]).Where(p => p.getOwner() == meOwner && !aTiles.Contains(p)).ToList());
			}
			return false;
		}

		public virtual bool isPotentialHQConnection(PlayerType ePlayer)
		{
			// This tile's own owner is not checked; only ePlayer's linked neighbours count.
			return mGame.mapClient().tileClientAdjacentAll(this).Any(p => p.getOwner() == ePlayer && p.isConnectedToHQ());
		}

		// Neighbours of ePlayer holding eBuilding; bConstruction counts constructions of it too, bReal only tiles ePlayer really owns.
		public virtual int countConnections(BuildingType eBuilding, PlayerType ePlayer, bool bConstruction, bool bReal = false)
		{
			return mGame.mapClient().tileClientAdjacentAll(this).Count(p => p.getOwner() == ePlayer && (!bReal || p.isOwnerReal()) && (bConstruction ? p.getConstructionOrBuildingType() : p.getBuildingType()) == eBuilding);
		}

		public virtual int getTotalUnitMissionCount(MissionType eMission)
		{
			// Counts every unit in the game whose mission is eMission and whose datum is this
			// tile's id.
			return mGame.getUnitDictionary().Values.Count(p => p.getMissionInfo().meMission == eMission && p.getMissionInfo().miData == miID);
		}
	}
}
