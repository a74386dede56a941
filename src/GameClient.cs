/*
 * Holds the game state that queries read: settings, data, the map, the market, the players, and
 * dictionaries of units, HQs, buildings and constructions keyed by id, plus the clock, auction,
 * wholesale and colony counters. Its methods read this state and derive values such as the
 * calendar, counts over tiles and players, and a building's value per update. That value chains
 * getBuildingResourceMade and getBuildingResourceUsed at market prices, then passes through
 * scaleOutput and the interest adjustment. It never changes the state itself; GameServer fills the
 * map and players and advances the counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Offworld.GameCore
{
	public class GameClient
	{
		protected GameSettings mSettings;
		protected Infos mInfos;
		/// <summary>
		/// This constructor leaves it unset. GameServer assigns a MapServer, which mapServer and
		/// the tileServer helpers cast to.
		/// </summary>
		protected MapClient mMap;
		protected MarketServer mMarket;
		protected List<PlayerServer> maPlayers = new List<PlayerServer>();
		protected Dictionary<int, UnitClient> mdUnits = new Dictionary<int, UnitClient>();
		protected Dictionary<int, HQClient> mdHQs = new Dictionary<int, HQClient>();
		protected Dictionary<int, BuildingServer> mdBuildings = new Dictionary<int, BuildingServer>();
		protected Dictionary<int, ConstructionServer> mdConstructions = new Dictionary<int, ConstructionServer>();
		protected List<EventGameTime> maEventGameTimes = new List<EventGameTime>();
		protected int miTurnCount;
		protected int miGameUpdateCount;
		/// <summary>
		/// NONE means no auction is running, which is what isAuction tests.
		/// </summary>
		protected AuctionType meAuction = AuctionType.NONE;
		/// <summary>
		/// Stays NONE until someone bids, and an auction that ends with no leader gives nothing.
		/// </summary>
		protected PlayerType meAuctionLeader = PlayerType.NONE;
		/// <summary>
		/// Its meaning depends on the auction type: doAuctionEnd reads it as a tile id, a patent, a
		/// black market offer or a perk.
		/// </summary>
		protected int miAuctionData1;
		protected int miAuctionData2;
		protected int miAuctionBid;
		protected int miAuctionTime;
		// the turn each wholesale slot's delay ends
		protected int[] maiWholesaleSlotEnd;
		protected int miPopulation;
		protected int miLabor;
		protected int miMaxPopulation;

		public GameClient(GameSettings pSettings, Infos pInfos)
		{
			mSettings = pSettings;
			mInfos = pInfos;
			mMarket = new MarketServer(pInfos);
			// Sized by NUM_WHOLESALE_SLOTS and starting at zero, so every slot begins with no
			// delay.
			maiWholesaleSlotEnd = new int[pInfos.Globals.NUM_WHOLESALE_SLOTS];
		}

		public virtual GameSettings gameSettings()
		{
			return mSettings;
		}

		public virtual Infos infos()
		{
			return mInfos;
		}

		public virtual MarketServer marketServer()
		{
			return mMarket;
		}

		public virtual MapClient mapClient()
		{
			return mMap;
		}

		public virtual MapServer mapServer()
		{
			return (MapServer)mMap;
		}

		public virtual TileServer tileServer(int iID)
		{
			return mapServer().tileServer(iID);
		}

		public virtual List<TileClient> tileClientAll()
		{
			return mMap.tileClientAll();
		}

		public virtual List<TileServer> tileServerAll()
		{
			// Builds a new list on every call, so callers can change it without touching the map.
			return tileClientAll().Cast<TileServer>().ToList();
		}

		public virtual TileServer tileServerAdjacent(TileClient pTile, DirectionType eDirection)
		{
			return (TileServer)mMap.tileClientAdjacent(pTile, eDirection);
		}

		public virtual IEnumerable<TileServer> tileServerAdjacentAll(TileClient pTile)
		{
			return mMap.tileClientAdjacentAll(pTile).Cast<TileServer>();
		}

		public virtual TileClient tileClientRange(TileClient pTile, int iDX, int iDY, int iRange)
		{
			return mMap.tileClientRange(pTile, iDX, iDY, iRange);
		}

		public virtual TileServer tileServerRange(TileClient pTile, int iDX, int iDY, int iRange)
		{
			return (TileServer)tileClientRange(pTile, iDX, iDY, iRange);
		}

		public virtual IEnumerable<TileServer> tileServerRangeIterator(TileClient pTile, int iRange)
		{
			return mMap.tileClientRangeIterator(pTile, iRange).Cast<TileServer>();
		}

		public virtual PlayerType getNumPlayers()
		{
			return (PlayerType)mSettings.maPlayers.Count;
		}

		public virtual PlayerServer playerServer(PlayerType ePlayer)
		{
			// Indexes by player number. GameServer fills the list in player order, so player n
			// sits at n.
			return maPlayers[(int)ePlayer];
		}

		public virtual PlayerClient playerClient(PlayerType ePlayer)
		{
			return maPlayers[(int)ePlayer];
		}

		public virtual List<PlayerServer> getPlayerServerAll()
		{
			return maPlayers;
		}

		public virtual List<PlayerServer> getPlayerServerAliveAll()
		{
			// Subsidiary players are left out.
			return maPlayers.FindAll(p => !p.isSubsidiary());
		}

		public virtual Dictionary<int, UnitClient> getUnitDictionary()
		{
			return mdUnits;
		}

		public virtual Dictionary<int, HQClient> getHQDictionary()
		{
			return mdHQs;
		}

		public virtual Dictionary<int, BuildingServer> getBuildingDictionary()
		{
			return mdBuildings;
		}

		public virtual Dictionary<int, ConstructionServer> getConstructionDictionary()
		{
			return mdConstructions;
		}

		public virtual UnitServer unitServer(int iID)
		{
			// Null when no unit has the id or when the stored one is not a UnitServer.
			return mdUnits.GetValueOrDefault(iID) as UnitServer;
		}

		public virtual HQServer hqServer(int iID)
		{
			return mdHQs.GetValueOrDefault(iID) as HQServer;
		}

		public virtual BuildingServer buildingServer(int iID)
		{
			return mdBuildings.GetValueOrDefault(iID);
		}

		public virtual ConstructionServer constructionServer(int iID)
		{
			return mdConstructions.GetValueOrDefault(iID);
		}

		public virtual int getTurnCount()
		{
			return miTurnCount;
		}

		public virtual int getGameUpdateCount()
		{
			return miGameUpdateCount;
		}

		public virtual int getDays()
		{
			// Days count from 1: with 100 turns a day, turn 0 is day 1 and turn 250 is day 3.
			return miTurnCount / mSettings.miTurnsPerDay + 1;
		}

		public virtual int getHours()
		{
			// Scales the turn within the day to the location's hours: turn 250, 100 turns a day
			// and 24 hours a day give 50 * 24 / 100 = 12.
			return miTurnCount % mSettings.miTurnsPerDay * infos().location(getLocation()).miHoursPerDay / mSettings.miTurnsPerDay;
		}

		public virtual int getLastDay()
		{
			return mSettings.miLastDay;
		}

		public virtual bool isLastDay()
		{
			// True from the last day onward, not only on it.
			return getLastDay() > 0 && getDays() >= getLastDay();
		}

		public virtual bool isLastHalfDay()
		{
			// True once the hour reaches half the location's day, for example hour 12 of 24.
			return isLastDay() && getHours() * 2 >= infos().location(getLocation()).miHoursPerDay;
		}

		public virtual LocationType getLocation()
		{
			return mSettings.meLocation;
		}

		public virtual RulesSetType getRulesSet()
		{
			return mSettings.meRulesSet;
		}

		public virtual SevenSolsType getSevenSols()
		{
			return mSettings.meSevenSols;
		}

		public virtual bool isSevenSols()
		{
			return getSevenSols() != SevenSolsType.NONE;
		}

		public virtual bool isCampaign()
		{
			return mSettings.mbCampaign;
		}

		public virtual bool isCampaignSevenSols()
		{
			return isCampaign() && isSevenSols();
		}

		public virtual bool isGameOption(GameOptionType eOption)
		{
			return mSettings.maeGameOptions.Contains(eOption);
		}

		public virtual bool isTeamGame()
		{
			// Two players sharing a team leave fewer distinct teams than there are players.
			return mSettings.maPlayers.Select(p => p.miTeam).Distinct().Count() < mSettings.maPlayers.Count;
		}

		public virtual HandicapType getHumanHandicap()
		{
			// Uses the first player's handicap when no player is human.
			return (mSettings.maPlayers.Find(p => p.mbHuman) ?? mSettings.maPlayers[0]).meHandicap;
		}

		public virtual List<EventGameTime> getEventGameTimes()
		{
			return maEventGameTimes;
		}

		public virtual int getScanDelay()
		{
			return infos().Globals.SCAN_DELAY;
		}

		public virtual bool isAuction()
		{
			return meAuction != AuctionType.NONE;
		}

		public virtual AuctionType getAuction()
		{
			return meAuction;
		}

		public virtual int getAuctionData1()
		{
			return miAuctionData1;
		}

		public virtual int getAuctionData2()
		{
			return miAuctionData2;
		}

		public virtual int getAuctionBid()
		{
			return miAuctionBid;
		}

		public virtual int getAuctionTime()
		{
			return miAuctionTime;
		}

		public virtual PlayerType getAuctionLeader()
		{
			return meAuctionLeader;
		}

		public virtual int getNextAuctionBid()
		{
			// Each bid adds this fixed increment, whatever the current bid is.
			return infos().Globals.AUCTION_BID_INCREMENT;
		}

		public virtual int getWholesaleSlotDelay(int iSlot)
		{
			// A slot ending at turn 150 has a delay of 30 at turn 120, and past its end the delay
			// stays 0.
			return Math.Max(0, maiWholesaleSlotEnd[iSlot] - miTurnCount);
		}

		// Slot i asks WHOLESALE_QUANTITY of the i-th tradable resource (cycling).
		public virtual List<int> buildWholesaleSlotResourceCost(int iSlot)
		{
			// One entry per resource, all zero except the chosen one: with three tradable
			// resources, slot 4 picks the second one (4 % 3 = 1).
			List<int> aiCost = new int[(int)infos().resourcesNum()].ToList();
			List<InfoResource> aTrade = infos().resources().FindAll(p => p.mbTrade);
			aiCost[aTrade[iSlot % aTrade.Count].miType] = infos().Globals.WHOLESALE_QUANTITY;
			return aiCost;
		}

		public virtual int getPopulation()
		{
			return miPopulation;
		}

		public virtual int getLabor()
		{
			return miLabor;
		}

		public virtual int getMaxPopulation()
		{
			return miMaxPopulation;
		}

		public virtual int getSharePrice()
		{
			return infos().Globals.COLONY_SHARE_PRICE;
		}

		public virtual int getInitialShares()
		{
			return infos().Globals.INITIAL_SHARES;
		}

		public virtual int getMajorityShares()
		{
			return infos().Globals.MAJORITY_SHARES;
		}

		public virtual int getFoundMoney()
		{
			return infos().Globals.FOUND_MONEY;
		}

		// The first half of the founders get bonus claims at the first upgrade (level 1); later ones none.
		public virtual HQLevelType getFoundOrderClaimBonus(int iOrder)
		{
			// With 4 players, order 2 passes (2 * 2 = 4 <= 4) and order 3 does not (6 > 4).
			return (iOrder * 2 <= (int)getNumPlayers()) ? (HQLevelType)1 : HQLevelType.NONE;
		}

		public virtual int countPlayersStarted()
		{
			// A player counts as started once it owns any HQ.
			return maPlayers.Count(p => p.getNumHQs() > 0);
		}

		public virtual int countTeamsWinEligible()
		{
			// Several eligible players on one team count once.
			return maPlayers.Where(p => p.isWinEligible()).Select(p => p.getTeam()).Distinct().Count();
		}

		public virtual int countPatentsAvailable()
		{
			// A patent counts as long as no player has acquired it.
			return Enumerable.Range(0, (int)infos().patentsNum()).Count(i => !maPlayers.Any(p => p.isPatentAcquiredLab((PatentType)i)));
		}

		public virtual int countRealBuildingOrderCount(OrderType eOrder)
		{
			// Only finished buildings count, since constructions are kept in another dictionary.
			return mdBuildings.Values.Count(p => infos().buildingClass(infos().building(p.getType()).meClass).meOrderType == eOrder);
		}

		public virtual int getHQLevels()
		{
			return maPlayers.Sum(p => p.getHQLevelInt());
		}

		public virtual int getAreaTiles(int iArea)
		{
			return tileClientAll().Count(p => p.getArea() == iArea);
		}

		public virtual int getResourceRateCount(ResourceType eResource)
		{
			// A tile counts if it could yield the resource at a positive rate.
			return tileClientAll().Count(p => p.getPotentialResourceRate(eResource, 0) > 0);
		}

		public virtual int getTerrainCount(TerrainType eTerrain)
		{
			return tileClientAll().Count(p => p.getTerrain() == eTerrain);
		}

		public virtual int getIceCount(IceType eIce)
		{
			// Looks up each tile's terrain in the map's terrain table to read its ice.
			return tileClientAll().Count(p => mMap.maTerrainInfos[(int)p.getTerrain()].meIce == eIce);
		}

		// A building stands on land only.
		public virtual bool canTerrainHaveBuilding(TerrainType eTerrain, BuildingType eBuilding)
		{
			return mMap.maTerrainInfos[(int)eTerrain].meIce == IceType.NONE;
		}

		public virtual int getBuildingResourceOutput(BuildingType eBuilding, ResourceType eResource)
		{
			return infos().building(eBuilding).maiResourceOutput[(int)eResource];
		}

		public virtual bool isBuildingHasInput(BuildingType eBuilding)
		{
			return infos().building(eBuilding).maiResourceInput.Any(i => i > 0);
		}

		// Valid: on this map or made by some building.
		public virtual bool isResourceValid(ResourceType eResource)
		{
			// The map check counts tiles with a positive rate, and the building check scans every
			// building's fixed output.
			return getResourceRateCount(eResource) > 0 || Enumerable.Range(0, (int)infos().buildingsNum()).Any(i => getBuildingResourceOutput((BuildingType)i, eResource) > 0);
		}

		// Unavailable: it mines or needs a resource this game lacks.
		public virtual bool isBuildingUnavailable(BuildingType eBuilding)
		{
			InfoBuilding pInfo = infos().building(eBuilding);
			// For example, a building whose input is a resource that is neither on the map nor
			// made by any building is unavailable. Resources the building neither mines nor uses
			// never matter.
			return Enumerable.Range(0, (int)infos().resourcesNum()).Any(i => (pInfo.maiResourceMining[i] > 0 || pInfo.maiResourceInput[i] > 0) && !isResourceValid((ResourceType)i));
		}

		public virtual bool buildingWantsAnyInput(BuildingType eBuilding, TileClient pTile, PlayerClient pPlayer)
		{
			// Goes through getBuildingResourceUsed, so an input that the building's own tile
			// supplies does not count.
			return Enumerable.Range(0, (int)infos().resourcesNum()).Any(i => getBuildingResourceUsed(eBuilding, (ResourceType)i, pTile) > 0);
		}

		// eResource feeds a building the player's HQ may build that makes eBase.
		public virtual bool isResourceInputPlayer(ResourceType eBase, ResourceType eResource, PlayerType ePlayer)
		{
			// Only buildings that Utils.isBuildingValid accepts for the player's HQ are
			// considered.
			return Enumerable.Range(0, (int)infos().buildingsNum()).Any(i => Utils.isBuildingValid((BuildingType)i, playerClient(ePlayer).getHQ()) && getBuildingResourceOutput((BuildingType)i, eBase) > 0 && infos().building((BuildingType)i).maiResourceInput[(int)eResource] > 0);
		}

		public virtual bool AI_isTileFoundMinimum(TileClient pTile, HQType eHQ, PlayerType ePlayer)
		{
			return pTile.isHQMinimum(eHQ);
		}

		// Money per update from entertainment points: each point takes its share of (highest price x players) among all points in play.
		public virtual int entertainmentProfit(BuildingType eBuilding, TileClient pTile, PlayerType ePlayer, bool bIgnoreTemp, bool bNew)
		{
			// NONE counts as a single point.
			int iPoints = (eBuilding == BuildingType.NONE) ? 1 : infos().building(eBuilding).miEntertainment;
			// bNew adds this building's points to the total, valuing it as if it were already
			// built.
			int iTotal = maPlayers.Sum(p => p.getEntertainment()) + (bNew ? iPoints : 0);
			// 2 points, a highest price of 50, 4 players and 10 points in total give 2 * 50 * 4 /
			// 10 = 40. Max(1) keeps an empty total from dividing by zero.
			return iPoints * marketServer().getHighestWholePrice() * (int)getNumPlayers() / Math.Max(1, iTotal);
		}

		// Its outputs and its mining at the tile's rates, per update.
		public virtual int getBuildingResourceMade(BuildingType eBuilding, ResourceType eResource, TileClient pTile)
		{
			// Without a tile only fixed outputs count, because mining needs the tile's rate.
			int iRate = (pTile == null) ? 0 : pTile.getPotentialResourceRate(eResource, 0);
			return getBuildingResourceOutput(eBuilding, eResource) + iRate * infos().building(eBuilding).maiResourceMining[(int)eResource];
		}

		// Its inputs per update, but for an input its own tile gives (mbSelfInput).
		public virtual int getBuildingResourceUsed(BuildingType eBuilding, ResourceType eResource, TileClient pTile)
		{
			InfoBuilding pInfo = infos().building(eBuilding);
			// The self input is waived only if the tile's own rate of that resource is positive.
			return (pInfo.mbSelfInput && pTile != null && pTile.getPotentialResourceRate(eResource, 0) > 0) ? 0 : pInfo.maiResourceInput[(int)eResource];
		}

		// +10% a connection; unless bIgnoreTemp, nothing while frozen or infected, half while halved, double while doubled or overloaded.
		public virtual int scaleOutput(int iOutput, TileClient pTile, int iConnections, bool bIgnoreTemp)
		{
			// Three connections turn 200 into 200 * 130 / 100 = 260.
			iOutput = iOutput * (100 + iConnections * 10) / 100;
			if (!bIgnoreTemp && pTile != null)
			{
				// Frozen or infected is checked first, so it wins over halving or doubling.
				if (pTile.getFrozenTime() > 0 || pTile.getVirusTime() > 0)
				{
					iOutput = 0;
				}
				else if (pTile.getHalfTime() > 0)
				{
					iOutput /= 2;
				}
				else if (pTile.getDoubleTime() > 0 || pTile.getOverloadTime() > 0)
				{
					iOutput *= 2;
				}
			}
			return iOutput;
		}

		// Value per update at market prices: outputs and mining at the tile's rates (+10% a connection) less inputs;
		// in debt, iInputDebt/iOutputDebt percent of the interest rate is added to inputs and taken off outputs.
		public virtual int calculateRevenue(BuildingType eBuilding, TileClient pTile, PlayerType ePlayer, int iConnections, bool bIgnoreTemp, bool bNew, int iInputDebt, int iOutputDebt, int iModifier, bool bNoExpenses = false)
		{
			InfoBuilding pInfo = infos().building(eBuilding);
			PlayerClient pPlayer = playerClient(ePlayer);
			// Entertainment income is added before the resource loop, so it goes through the same
			// connection and temporary scaling below.
			int iOutput = (pInfo.miEntertainment > 0) ? entertainmentProfit(eBuilding, pTile, ePlayer, bIgnoreTemp, bNew) : 0;
			int iInput = 0;
			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
			{
				int iPrice = marketServer().getWholePrice(eResource);
				iOutput += getBuildingResourceMade(eBuilding, eResource, pTile) * iPrice;
				if (!bNoExpenses)
				{
					// bNoExpenses leaves inputs out, so only outputs count.
					iInput += getBuildingResourceUsed(eBuilding, eResource, pTile) * iPrice;
				}
			}
			iOutput = scaleOutput(iOutput, pTile, iConnections, bIgnoreTemp);
			// Interest applies only while getDebt is negative.
			int iInterest = (pPlayer.getDebt() < 0) ? pPlayer.getInterestRate() : 0;
			// Both debt factors are percents applied to a percent rate: interest 10 and iInputDebt
			// 50 add 1000 * 10 * 50 / 10000 = 50 to inputs of 1000.
			iInput += iInput * iInterest * iInputDebt / 10000;
			iOutput -= iOutput * iInterest * iOutputDebt / 10000;
			// iModifier is a percent, so 100 leaves the net value unchanged; integer division
			// truncates.
			return (iOutput - iInput) * iModifier / 100;
		}
	}
}
