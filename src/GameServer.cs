/*
 * Runs the game. It builds the map, resources, visibility and players from the settings, then
 * advances everything one update at a time and settles auctions. It owns the random streams, the
 * event log, the stats and the id counter. It also writes the clock, auction, wholesale and colony
 * state that GameClient only reads.
 */
using System;
using System.Linq;

namespace Offworld.GameCore
{
	public class GameServer : GameClient
	{
		protected Random mRandom;
		protected Random mRandomMisc;
		protected StatsServer mStats = new StatsServer();
		protected GameEventsServer mEvents = new GameEventsServer();
		protected int miNextID;

		public GameServer(GameSettings pSettings, Infos pInfos)
		 : base(pSettings, pInfos)
		{
			// Set first, because code such as ConstructionServer reads the data through Globals
			// rather than through the game.
			Globals.Infos = pInfos;
			Globals.Factory = new GameFactory();
			mRandom = new Random(pSettings.miSeed);
			// A second stream seeded with seed + 1 lets miscellaneous draws happen without
			// shifting the main sequence.
			mRandomMisc = new Random(pSettings.miSeed + 1);
			mMap = new MapServer(this);
			// The map exists before init and initTiles run, and resources are placed on the
			// initialised tiles.
			mapServer().init(this);
			mapServer().initTiles();
			TerrainGenerator.placeResources(this);
			VisibilityType eVisibility = isGameOption(GameOptionType.REVEAL_MAP) ? VisibilityType.VISIBLE : VisibilityType.REVEALED;
			foreach (TileServer pTile in tileServerAll())
			{
				// Players are counted from the settings, because the player objects are made only
				// after this loop.
				for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
				{
					pTile.setVisibility(ePlayer, eVisibility);
				}
			}
			for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
			{
				maPlayers.Add(new PlayerServer(this, ePlayer));
			}
		}

		public virtual Random random()
		{
			return mRandom;
		}

		public virtual Random randomMisc()
		{
			return mRandomMisc;
		}

		public virtual StatsServer statsServer()
		{
			return mStats;
		}

		public virtual GameEventsServer gameEventsServer()
		{
			return mEvents;
		}

		public virtual int nextID()
		{
			// Returns the current value and then increments it, so the first id is 0.
			return miNextID++;
		}

		public virtual void supplyWholesaleSlot(int iSlot)
		{
			// getWholesaleSlotDelay counts down to this end turn.
			maiWholesaleSlotEnd[iSlot] = miTurnCount + infos().Globals.WHOLESALE_DELAY;
		}

		// A population module adds one to the housing (max population), a labor module one to labor; the
		// population is what both allow.
		public virtual void addColonyModule(ModuleType eModule)
		{
			miMaxPopulation += infos().module(eModule).mbPopulation ? 1 : 0;
			miLabor += infos().module(eModule).mbLabor ? 1 : 0;
			// With housing 3 and labor 2, the population is 2.
			miPopulation = Math.Min(miMaxPopulation, miLabor);
		}

		// The call form passes a flag that nothing here needs.
		public virtual void startAuction(AuctionType eAuction, int iData1, int iData2, bool bUnused)
		{
			meAuction = eAuction;
			miAuctionData1 = iData1;
			miAuctionData2 = iData2;
			miAuctionBid = 0;
			meAuctionLeader = PlayerType.NONE;
			// Resets the bid and the leader so an earlier auction's values do not carry over.
			miAuctionTime = infos().Globals.AUCTION_TIME;
		}

		public virtual void increaseAuctionBid(PlayerType ePlayer)
		{
			meAuctionLeader = ePlayer;
			miAuctionBid += getNextAuctionBid();
			// A bid resets the clock to the bid time, so each new bid extends the auction.
			miAuctionTime = infos().Globals.AUCTION_TIME_BID;
		}

		// One update: the clock, each player's turn and orders, units, constructions, buildings' production,
		// the tiles' timers, then the auction.
		public virtual void doUpdate()
		{
			miTurnCount++;
			miGameUpdateCount++;
			foreach (PlayerServer pPlayer in maPlayers)
			{
				if (!pPlayer.isHuman())
				{
					// Human players act only through calls made from outside.
					pPlayer.AI_doTurn();
				}
				pPlayer.doUpdate();
			}
			// Ids are copied first, and an entity removed meanwhile is skipped.
			foreach (int iID in mdUnits.Keys.ToList())
			{
				unitServer(iID)?.doUpdate();
			}
			foreach (int iID in mdConstructions.Keys.ToList())
			{
				constructionServer(iID)?.doUpdate();
			}
			// This pass runs after the construction pass, so a building finished in this update
			// also produces in this update.
			foreach (BuildingServer pBuilding in mdBuildings.Values.ToList())
			{
				pBuilding.doUpdate();
			}
			foreach (TileServer pTile in tileServerAll())
			{
				pTile.doUpdate();
			}
			// The timer counts down only while an auction runs, and ending the auction clears it.
			if (isAuction() && --miAuctionTime <= 0)
			{
				doAuctionEnd();
			}
		}

		// The leader pays the bid and gets the lot through the player's own methods.
		protected virtual void doAuctionEnd()
		{
			AuctionType eAuction = meAuction;
			// Cleared before the leader check, so an auction without bids simply ends.
			meAuction = AuctionType.NONE;
			if (meAuctionLeader == PlayerType.NONE)
			{
				return;
			}
			PlayerServer pLeader = playerServer(meAuctionLeader);
			// The bid is charged whatever money the leader has.
			pLeader.changeMoney(-miAuctionBid);
			switch (eAuction)
			{
				case AuctionType.TILE:
				case AuctionType.TILE_BUILDING:
					tileServer(miAuctionData1).setOwner(meAuctionLeader, true);
					break;
				case AuctionType.PATENT:
					pLeader.setPatentAcquiredLab((PatentType)miAuctionData1, true);
					break;
				case AuctionType.CLAIM:
					pLeader.changeClaims(1);
					break;
				case AuctionType.BLACK_MARKET_SABOTAGE:
					InfoBlackMarket pOffer = infos().blackMarket((BlackMarketType)miAuctionData1);
					pLeader.changeSabotageCount(pOffer.meSabotage, pOffer.miSabotageCount);
					break;
				case AuctionType.PERK:
					pLeader.changePerkCount((PerkType)miAuctionData1, 1);
					break;
			}
		}
	}
}
