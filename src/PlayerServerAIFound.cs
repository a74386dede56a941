/*
 * Runs the server-side AI for one player. It scans for unexplored tiles, chooses where to found a
 * headquarters and of which type, scraps buildings, and turns unprofitable buildings off or back
 * on. AI_doScan fills the shared maCanScanTilesCache array, samples some of the scannable tiles at
 * random, scores the area around each one and scans the best. AI_doFound first applies timing
 * gates and collects candidate tiles. It then makes up to two passes over HQ types, filtering them
 * with the three AI_checkFound* helpers and pricing them with AI_HQFoundBaseValue, and founds only
 * if the best tile reaches a scaled threshold. Most routines are throttled by random draws, so a
 * single call often does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Assertions;
using Offworld.SystemCore;
using Offworld.SystemCore.Text;
using System.Linq;
using Offworld.GameCore.Text;

namespace Offworld.GameCore
{
	public partial class PlayerServer : PlayerClient
	{
		/// <summary>
		/// Read-only switch that gates every UnityEngine.Debug.Log call below; while false, none of
		/// the logging string building runs.
		/// </summary>
		public static readonly bool AI_LOGGING = false;
		/// <summary>
		/// When set, AI_doScan asserts that its scan cache matches canScan(tile) for every tile,
		/// which costs a full per-tile check on each scan.
		/// </summary>
		public static readonly bool VALIDATE_OPTIMIZATIONS = false;

		/// <summary>
		/// Scratch array indexed by tile ID and reused across calls to avoid allocation. AI_doScan
		/// resizes and clears it each time, so no value carries over between calls.
		/// </summary>
		private bool[] maCanScanTilesCache;

		private const int MIN_PRICE_MULTIPLIER_PATENT = 40;
		private const int MIN_PRICE_MULTIPLIER_RESEARCH = 30;

		/// <summary>
		/// Picks at most one tile to scan per call. Candidates are tiles the player has revealed or
		/// that touch a revealed tile. Each candidate is scored by the unclaimed, not fully visible
		/// tiles within innerScanRange, and the highest score gets passed to scan.
		/// </summary>
		public virtual void AI_doScan()
		{
			using (new UnityProfileScope ("Player::AI_doScan")) {
				if (!canScan ()) {
					return;
				}
				GameServer game = gameServer ();
				// Random throttle: Next(n) returns 0..n-1, so with a scan delay of 10 this is
				// Next(6), and the call continues about once in six.
				if (game.random ().Next (game.getScanDelay () / 2 + 1) != 0) {
					return;
				}
				TileServer bestScanTile = null;
				int bestScanValue = 0;
				int scanRange = innerScanRange ();
				int scanOdds = 0;

				MapClient map = gameServer ().mapClient ();
				PlayerType player = getPlayer ();

				using (new UnityProfileScope ("Player::canScanTilesCache")) {

					// Resizing to numTiles and then filling with false is needed because the array
					// may hold marks from an earlier call or an older map size.
					ArrayUtilities.SetSize (ref maCanScanTilesCache, map.numTiles ());
					ArrayUtilities.Fill (maCanScanTilesCache, false);
					for (int i = 0; i < maCanScanTilesCache.Length; i++) {
						TileClient tile = map.tileClient (i);
						// A revealed tile marks both itself and every existing neighbour. The
						// cache therefore covers the revealed region plus a one-tile border.
						if (tile.getVisibility (player) == VisibilityType.REVEALED) {
							maCanScanTilesCache [i] = true;
							for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++) {
								TileClient tileAdjacent = map.tileClientAdjacent (tile, eDirection);
								if (tileAdjacent != null) {
									maCanScanTilesCache [tileAdjacent.getID ()] = true;
								}
							}
						}
					}

					if (VALIDATE_OPTIMIZATIONS) {
						Assert.IsTrue (maCanScanTilesCache.SequenceEqual (map.tileClientAll ().Select (x => canScan (x))));
					}

				}

				using (new UnityProfileScope ("Player::numScannableTiles")) {
					int numScannableTiles = 0;
					for (int i = 0; i < maCanScanTilesCache.Length; i++) {
						if (maCanScanTilesCache [i]) {
							numScannableTiles++;
						}
					}

					// We don't want to enumerate all scannable tiles, since that would become slow for larger maps.

					scanOdds = numScannableTiles / 100;
				}

				using (new UnityProfileScope ("Player::scannableTileLoop")) {
					for (int i = 0; i < maCanScanTilesCache.Length; i++) {
						if (!maCanScanTilesCache [i] || game.random().Next(scanOdds + 1) != 0) {
							continue;
						}

						int value = 0;

						TileClient scanTile = map.tileClient (i);
						// Walks a square of offsets around the candidate. Offsets for which
						// tileClientRange returns null are skipped, as are claimed tiles.
						for (int deltaX = -scanRange; deltaX <= scanRange; deltaX++) {
							for (int deltaY = -scanRange; deltaY <= scanRange; deltaY++) {
								TileClient scannedTile = game.tileClientRange (scanTile, deltaX, deltaY, scanRange);
								if (scannedTile == null) {
									continue;
								}
								if (scannedTile.isClaimed ()) {
									continue;
								}
								// Tiles that are already visible add nothing. A revealed tile adds
								// 500 per resource (2 resources add 1000). Any other tile adds 100
								// if usable and 50 if not.
								VisibilityType eVisibility = scannedTile.getVisibility (getPlayer ());
								if (eVisibility != VisibilityType.VISIBLE) {
									if (eVisibility == VisibilityType.REVEALED) {
										value += scannedTile.getResourceCount () * 500;
									} else {
										value += (scannedTile.usable ()) ? 100 : 50;
									}
								}
							}
						}
						// The random bonus of 0..1998 is added only to candidates that already
						// score above zero. Because bestScanValue starts at 0, a candidate with
						// nothing left to learn can never be chosen.
						if (value > 0) {
							value += game.random().Next(1000) + game.random().Next(1000);
							if (value > bestScanValue) {
								bestScanTile = (TileServer)scanTile;
								bestScanValue = value;
							}
						}
						
					}
				}

				if (bestScanTile != null) {
					scan (bestScanTile);
				}
			}
		}




		/// <summary>
		/// Heuristic worth of an HQ type before any tile is considered. It adds weighted HQ traits,
		/// stockpile value, buildings, replacement resources and tech-level claims, then scales for
		/// personality and for HQs of the same type already in play. The result is never below 1.
		/// </summary>
		protected virtual int AI_HQFoundBaseValue (InfoHQ HQInfo)
		{
			int iValue = 0;

			using (new UnityProfileScope ("Player::AI_HQFoundBaseValue")) {
				
				iValue += HQInfo.miExtraHQs * 120;
				iValue += HQInfo.miBuildingHQLevel * -20;
				iValue += HQInfo.miClaims * 60;
				iValue += HQInfo.miClaimsPerUpgrade * 120;
				iValue += HQInfo.miShares * 40;
				iValue += HQInfo.miMovementModifier / 2;
				iValue += HQInfo.miBlackMarketHostileTimeModifier * -4;
				iValue += HQInfo.miFrozenEffectModifier * -2;
				if (HQInfo.mbAdjacentInputBonus) {
					iValue += 100;
				}
				if (HQInfo.mbEarlyEventAnnounce) {
					iValue += 80;
				}
				if (HQInfo.mbDoubleHack) {
					iValue += 20;
				}
				if (HQInfo.mbLicensePatents) {
					iValue += 40;
				}

				// The base resource price is scaled by the HQ's percent modifier and then
				// inverted, so a cheaper base resource raises the value. For example, price 50
				// with modifier -20 gives 50*80/100 = 40, and 5000/40 adds 125.
				int iBaseResourceValue = infos ().resource (HQInfo.meBaseResource).miMarketPrice;
				iBaseResourceValue *= Math.Max (0, HQInfo.miBaseResourceModifier + 100);
				iBaseResourceValue /= 100;
				iValue += 5000 / iBaseResourceValue;

				for (ResourceType eLoop = 0; eLoop < infos ().resourcesNum (); eLoop++) {
					int iStockpile = HQInfo.maiInitialStockpile [(int)eLoop];
					if (iStockpile > 0) {
						// The initial stockpile is valued at the current whole market price,
						// divided by 100.
						iValue += (iStockpile * gameServer ().marketServer ().getWholePrice (eLoop)) / 100;
					}
				}


				for (SabotageType eLoop = 0; eLoop < infos().sabotagesNum(); eLoop++) {
					iValue += HQInfo.maiUpgradeSabotage[(int)eLoop] * 40;
				}

				// Sums the order modifiers from PATENT through the last order type.
				for (OrderType eLoop = OrderType.PATENT; eLoop < OrderType.NUM_TYPES; eLoop++) {
					iValue += HQInfo.maiOrderModifier [(int)eLoop] / 2;
				}

				for (TechnologyLevelType eLoop = 0; eLoop < infos ().technologyLevelsNum(); eLoop++) {
					iValue += infos ().technologyLevel (eLoop).maiHQClaims [HQInfo.miType] * 40;
				}

				// Counts only buildings that are still available in this game and valid for this
				// HQ type.
				for (BuildingType eLoop = 0; eLoop < infos().buildingsNum(); eLoop++) {
					if (!gameServer ().isBuildingUnavailable (eLoop) && Utils.isBuildingValid(eLoop, HQInfo.meType)) {
						iValue += infos().building(eLoop).miEntertainment * 20;
						iValue += infos().building(eLoop).miEntertainmentModifier / 2;
						if (infos().building(eLoop).mbSelfInput) {
							iValue += 50;
						}
					}
				}

				for (ResourceType eLoop = 0; eLoop < infos().resourcesNum(); eLoop++) {
					ResourceType eReplaceResource = HQInfo.maeResourceReplace[(int)eLoop];
					if (eReplaceResource != ResourceType.NONE) {
						// A replaced resource is worth its price advantage over the replacement,
						// floored at zero, plus a flat 40.
						iValue += Math.Max(0, infos().resource(eLoop).miMarketPrice - infos().resource(eReplaceResource).miMarketPrice) + 40;
					}
				}

				if (getPersonality () != PersonalityType.NONE) {
					// Applies the personality's percent modifier. A modifier of +25 multiplies by
					// 125/100; a modifier of -100 or lower zeroes the value before the final
					// floor.
					iValue *= Math.Max (0, infos ().personality (getPersonality ()).maiHQModifier [HQInfo.miType] + 100);
					iValue /= 100;
				}

				// Each HQ of this type already in the game scales the value by 2/3 using integer
				// math. With two such HQs, 900 becomes 600 and then 400.
				foreach (KeyValuePair<int, HQClient> pair in gameServer().getHQDictionary()) {
					if (pair.Value.getType() == HQInfo.meType) {
						iValue *= 2;
						iValue /= 3;
					}
				}

				// The floor of 1 keeps the value positive, so the iFoundBaseValue > 0 check in
				// AI_doFound always passes.
				return Math.Max(1, iValue);
			}

		}


		/// <summary>
		/// Returns the new HQ, or null when nothing is founded. bForce skips only the timing and
		/// pacing gates; the canFound(true) check still applies.
		/// </summary>
		public virtual HQServer AI_doFound (bool bForce)
		{
			using (new UnityProfileScope ("PlayerServer.AI_doFound")) {

				if (!canFound (true)) {
					return null;
				}
				if (!bForce) {
					using (new UnityProfileScope ("PlayerServer.skipFound")) {
						// No founding during the first 10 game updates.
						if (gameServer ().getGameUpdateCount () < 10) {
							return null;
						}
						// On revealed maps, founding waits while the bond rating at founding would
						// grant protection from black-market sabotage.
						if (gameServer ().isGameOption (GameOptionType.REVEAL_MAP) && infos ().bond (calculateBondRatingFound ()).mbNoBlackMarketSabotage) {
							return null;
						}

						// Pacing applies while fewer than all-but-one players have started and
						// this player has no HQ yet. On revealed maps founding goes ahead 1 time
						// in 10. After turn 0 it happens on the player's turn slot. Before that it
						// happens 1 time in 8.
						if (gameServer ().countPlayersStarted () < (int)gameServer ().getNumPlayers () - 1 && getNumHQs () == 0) {
							if (gameServer ().isGameOption (GameOptionType.REVEAL_MAP)) {
								if (gameServer ().random ().Next (10) != 0) {
									return null;
								}
							} else if (gameServer ().getTurnCount () > 0) {
								// Turn slot: the turn count modulo 8 must equal the player index
								// times 2 in games of up to 4 players, and times 1 otherwise. In a
								// 4-player game, player 2 can found only when turn % 8 == 4.
								if (gameServer ().getTurnCount () % 8 != (int)getPlayer () * ((int)gameServer ().getNumPlayers () > 4 ? 1 : 2)) {
									return null;
								}
							} else {
								if (gameServer ().random ().Next (8) != 0) {
									return null;
								}
							}
						} else {
							// Once the pacing condition no longer holds, 1 call in 5 is still
							// skipped at random.
							if (gameServer ().random ().Next (5) == 0) {
								return null;
							}
						}

						// The rules set can require a minimum total HQ level before the AI founds.
						if (gameServer ().getHQLevels () < infos ().rulesSet (gameServer ().getRulesSet ()).miAIFoundMinLevel) {
							return null;
						}
					}
				}

				MapClient map = gameClient ().mapClient ();
				List<TileClient> tiles = map.tileClientAll ();
				TileServer bestTile = null;
				HQType eBestHQ = HQType.NONE;
				int iBestValue = 0;
				int iBestResourceBonus = 0;
				int iMaxValue = 0;

				{
					// Tiles that pass canFound for any HQ type (HQType.NONE, non-final check).
					// Each HQ type later re-checks these against its own rules.
					List<TileServer> validFoundTiles = new List<TileServer> ();
					using (new UnityProfileScope ("PlayerServer.validFoundTiles")) {
						foreach (TileServer tile in map.tileClientAll()) {
							if (canFound (tile, HQType.NONE, false)) {
								validFoundTiles.Add (tile);
							}
						}
					}
					using (new UnityProfileScope ("PlayerServer.findBestFoundHQ")) {
						int iMaxStepDistance = Utils.maxStepDistance (gameServer ());
						// hqTiles holds every HQ in the game and is used for crowding penalties.
						// cityTiles holds this player's own HQs and is used for the spread factor.
						List<TileServer> hqTiles = new List<TileServer> ();
						foreach (HQClient hq in gameServer().getHQDictionary().Values) {
							hqTiles.Add (hq.tileClient() as TileServer);
						}
						List<TileServer> cityTiles = new List<TileServer> ();
						foreach (int iCityID in getHQList()) {
							cityTiles.Add (gameServer ().hqServer(iCityID).tileServer ());
						}

						// Pass 0 is strict: it applies the building, resource and rules checks,
						// requires the minimum-tile tests, and rejects tiles near claim blocks.
						// Pass 1 drops all of these. A player with HQs starts at pass 1, which
						// runs only when at least 75% of the map is revealed; otherwise no pass
						// runs and nothing is founded.
						int iPass = (getNumHQs () > 0) ? 1 : 0;
						while (iPass < (getMapRevealedPercent () >= 75 ? 2 : 1)) {
							using (new UnityProfileScope ("Player::foundPass" + iPass)) {
								foreach (InfoHQ loopHQInfo in infos().HQs())
								{
									HQType eLoopHQ = loopHQInfo.meType;
									if (!canFound (eLoopHQ)) {
										continue;
									}

									// In pass 1 the HQ type is accepted without the validity
									// helpers. In pass 0 the building check starts from false and
									// its result feeds the resource check.
									bool bValid = (iPass != 0);
									if (!bValid) {
										bValid = AI_checkFoundBuildingValid (bValid, loopHQInfo);
										if (iPass == 0) {
											bValid = AI_checkFoundResourceValid (bValid, loopHQInfo);
										}
									}
									if (iPass == 0) {
										bValid = AI_checkFoundRulesValid (bValid, loopHQInfo);
									}
									if (bValid) {
										int iFoundBaseValue = AI_HQFoundBaseValue (loopHQInfo);
										if (iFoundBaseValue > 0) {
											using (new UnityProfileScope ("PlayerServer.findBestHQFoundTile")) {
												foreach (TileServer tile in validFoundTiles) {
													// Pass 0 also requires the tile to satisfy the HQ
													// type's minimum requirements, as tested by
													// isHQMinimum.
													if (iPass == 0 && !tile.isHQMinimum (eLoopHQ)) {
														continue;
													}
													if (!canFound (tile, eLoopHQ, false)) {
														continue;
													}
													int iValue = iFoundBaseValue;
													bool bResourceFound = false;
													bool bClaimBlockFound = false;
													using (new UnityProfileScope ("PlayerServer.adjacentFoundValues")) {
														// Footprint directions look one step further out for
														// resources, geothermal or terrain-rate tiles. Other
														// unclaimed, usable neighbours add their HQ value
														// plus 6 and flag a nearby claim block. Once the
														// player owns HQs, that HQ value is averaged with
														// the tile's overall average.
														for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++) {
															TileServer pAdjacentTile = (TileServer)map.tileClientAdjacent (tile, eDirection);
															if (pAdjacentTile != null) {
																if (loopHQInfo.mabFootprint [(int)eDirection]) {
																	for (DirectionType eSecondDirection = 0; eSecondDirection < DirectionType.NUM_TYPES; eSecondDirection++) {
																		TileClient pSecondTile = map.tileClientAdjacent (pAdjacentTile, eSecondDirection);
																		if (pSecondTile != null && (pSecondTile.getResourceCount () > 0 || pSecondTile.isGeothermal () || pSecondTile.isTerrainRate ())) {
																			bResourceFound = true;
																		}
																	}
																} else {
																	if (!pAdjacentTile.isClaimed () && pAdjacentTile.usable ()) {
																		if (pAdjacentTile.isClaimBlock (PlayerType.NONE)) {
																			bClaimBlockFound = true;
																		}
																		if (getNumHQs () > 0) {
																			iValue += (pAdjacentTile.getHQValueAverage () + pAdjacentTile.getHQValue (eLoopHQ)) / 2;
																		} else {
																			iValue += pAdjacentTile.getHQValue (eLoopHQ);
																		}
																		iValue += 6;
																	}
																}
															}
														}
													}
													using (new UnityProfileScope ("PlayerServer.rangeFoundValues")) {
														// Rings 2 and 3 add tile values weighted by
														// 3/(3+range): 3/5 for ring 2 and 1/2 for ring 3.
														// For example, a ring-2 tile worth 40 in the same
														// area gives (40+6)*3/5 = 27.
														for (int iRange = 2; iRange <= 3; iRange++) {
															foreach (int tileId in map.tileRingIds(tile.getID(), iRange)) {
																TileServer pRangeTile = (TileServer)tiles [tileId];
																if (!pRangeTile.isClaimed () && pRangeTile.usable ()) {
																	if (pRangeTile.isClaimBlock (PlayerType.NONE)) {
																		bClaimBlockFound = true;
																	}
																	int iTempValue = 0;
																	if (getNumHQs () > 0) {
																		iTempValue += (pRangeTile.getHQValueAverage () + pRangeTile.getHQValue (eLoopHQ)) / 2;
																	} else {
																		iTempValue += pRangeTile.getHQValue (eLoopHQ);
																	}
																	if (pRangeTile.getArea () == tile.getArea ())
																	{
																		iTempValue += 6;
																	}
																	iTempValue *= 3;
																	iTempValue /= 3 + iRange;
																	iValue += iTempValue;
																}
															}
														}
													}
													// In pass 0, any claim block within range
													// disqualifies the tile entirely.
													if (iPass != 0 || !bClaimBlockFound) {
														// A footprint with no resource, geothermal or
														// terrain-rate tile next to it halves the value.
														if (!bResourceFound) {
															iValue /= 2;
														}
														// The penalty is applied once for every HQ in the
														// game, so penalties compound: within 4 steps the
														// value is divided by 4, within 6 it is halved, and
														// within 8 it is cut to 3/4.
														for (int iLoop = 0; iLoop < hqTiles.Count; iLoop++) {
															int iStepDistance = Utils.stepDistanceTile (hqTiles [iLoop], tile);
															if (iStepDistance <= 4) {
																iValue /= 4;
															} else if (iStepDistance <= 6) {
																iValue *= 2;
																iValue /= 4;
															} else if (iStepDistance <= 8) {
																iValue *= 3;
																iValue /= 4;
															}
														}
														// Small connected areas are penalised, more heavily
														// before the first HQ. An area ID of -1 skips this
														// step.
														if (tile.getArea () != -1) {
															int iAreaTiles = gameServer ().getAreaTiles (tile.getArea ());
															if (getNumHQs () > 0) {
																if (iAreaTiles < 5) {
																	iValue /= 4;
																} else if (iAreaTiles < 10) {
																	iValue /= 2;
																}
															} else if (iAreaTiles < 10) {
																iValue /= 8;
															} else if (iAreaTiles < 15) {
																iValue /= 4;
															} else if (iAreaTiles < 20) {
																iValue /= 2;
															}
														}
														if (getNumHQs () > 0) {
															// A tile under 20 steps from this player's closest
															// HQ is scaled by (10+d)/30. At d = 5 that is 15/30,
															// which halves the value.
															int iClosestHqDistance = Utils.stepDistanceTile (tile, findClosestHQServer (tile).tileServer ());
															if (iClosestHqDistance < 20) {
																iValue *= 10 + iClosestHqDistance;
																iValue /= 30;
															}
														}
														// For each of this player's HQs the value is
														// multiplied by (d+max)/(2*max). A tile next to an
														// HQ is roughly halved, while a tile at the maximum
														// step distance keeps its value.
														for (int iLoop = 0; iLoop < cityTiles.Count; iLoop++) {
															iValue *= (Utils.stepDistanceTile (cityTiles [iLoop], tile) + iMaxStepDistance) / 2;
															iValue /= iMaxStepDistance;
														}
														// Pass 0 also requires the game's AI minimum-found
														// test for this tile.
														if (iPass != 0 || gameServer ().AI_isTileFoundMinimum (tile, eLoopHQ, getPlayer ())) {
															// Only currently visible tiles that pass the full
															// canFound(true) check can become the best
															// candidate. The resource bonus summed over the
															// footprint serves as a tie-breaker.
															if (iValue >= iBestValue && tile.getVisibility (getPlayer ()) == VisibilityType.VISIBLE && canFound (tile, eLoopHQ, true)) {
																int iResourceBonus = 0;
																for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++) {
																	if (loopHQInfo.mabFootprint [(int)eDirection]) {
																		TileServer pAdjacentTile = gameServer ().tileServerAdjacent (tile, eDirection);
																		if (pAdjacentTile != null) {
																			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++) {
																				iResourceBonus += HQClient.resourceBonus (eResource, pAdjacentTile, getPlayer (), eLoopHQ, gameServer (), infos ());
																			}
																		}
																	}
																}
																// Because iValue >= iBestValue is already required,
																// a higher value always wins, and an equal value
																// wins only with a larger resource bonus.
																if (iValue > iBestValue || iResourceBonus > iBestResourceBonus) {
																	bestTile = tile;
																	eBestHQ = eLoopHQ;
																	iBestValue = iValue;
																	iBestResourceBonus = iResourceBonus;
																}
															}
															// iMaxValue records the highest value that passed
															// the minimum test, whether or not the tile was
															// visible. It feeds the threshold below.
															if (iValue > iMaxValue) {
																iMaxValue = iValue;
															}
														}
													}
												}
											}
										}
									}
								}
							}
							// Stops after the first pass that produces a candidate, so pass 1 runs
							// only when pass 0 finds nothing.
							if (bestTile != null && eBestHQ != HQType.NONE) {
								break;
							}
							iPass++;
						}
					}
				}
				using (new UnityProfileScope ("Player::tryFound")) {

					if (bestTile != null && eBestHQ != HQType.NONE) {
						bool bDoFound = false;
						if (gameServer ().isGameOption (GameOptionType.REVEAL_MAP)) {
						// When the map is revealed, founding happens only if the player's share of
						// the found money is more than minus the best tile's resource bonus.
						if (gameServer ().getFoundMoney () / infos().personality(getPersonality()).miFoundMoneyDivisor > -iBestResourceBonus)
						{
							if (AI_LOGGING)
							{
								UnityEngine.Debug.Log("Found " + iBestResourceBonus + " vs $" + gameServer().getFoundMoney());
							}
							bDoFound = true;
						}
					} else {
						// Scales the best value seen by players*8/(players*8 + HQ levels). With 4
						// players and 8 HQ levels this is 32/40, or 80%. Once HQ levels reach
						// players-1 it is scaled again by 19/20, and then by the personality's
						// percent modifier.
						int iRawMaxValue = iMaxValue;
						iMaxValue *= (int)gameServer ().getNumPlayers ();
						iMaxValue *= 8;
						iMaxValue /= ((int)gameServer ().getNumPlayers () * 8 + gameServer ().getHQLevels ());
						if (gameServer ().getHQLevels () >= (int)gameServer ().getNumPlayers () - 1) {
							iMaxValue *= 19;
							iMaxValue /= 20;
						}
						if (getPersonality () != PersonalityType.NONE) {
							iMaxValue *= infos ().personality (getPersonality ()).miFoundValueModifier;
							iMaxValue /= 100;
						}

						// Founds only when the chosen tile reaches the scaled threshold.
						if (iBestValue >= iMaxValue) {
							if (AI_LOGGING) {
								UnityEngine.Debug.Log("Found " + iBestValue + " vs " + iMaxValue + " (" + iRawMaxValue + ")" + (!bestTile.isHQMinimum(eBestHQ) ? " (NOT MINIMUM)" : string.Empty));
							}
							bDoFound = true;
						}
					}

						if (bDoFound) {
							return found (bestTile, eBestHQ);
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Reports whether some building the player could ever construct yields this HQ's base
		/// resource. Qualifying buildings either mine it, produce it without inputs, self-input
		/// from a resource present in the world, or take inputs that some constructable building
		/// yields. If no building decides the matter, the incoming bValid is returned unchanged.
		/// </summary>
		protected virtual bool AI_checkFoundBuildingValid(bool bValid, InfoHQ loopHQInfo)
		{
			using (new UnityProfileScope ("PlayerServer.AI_checkFoundBuildingValid")) {
				for (BuildingType eLoopBuilding = 0; eLoopBuilding < infos().buildingsNum(); eLoopBuilding++)
				{
					if (canEverConstruct(eLoopBuilding, true, true))
					{
						if (infos().building(eLoopBuilding).maiResourceMining[(int)loopHQInfo.meBaseResource] > 0)
						{
							bValid = true;
							break;
						}
						else if (gameServer().getBuildingResourceOutput(eLoopBuilding, loopHQInfo.meBaseResource) > 0)
						{
							if (!gameServer().isBuildingHasInput(eLoopBuilding))
							{
								bValid = true;
								break;
							}
							else if (infos().building(eLoopBuilding).mbSelfInput)
							{
								// A self-input building qualifies when an input resource already
								// has rate on the map, when a terrain on the map yields it and can
								// host the building, or when an ice type on the map yields it.
								for (ResourceType eInputResource = 0; eInputResource < infos().resourcesNum(); eInputResource++)
								{
									if (infos().building(eLoopBuilding).maiResourceInput[(int)eInputResource] > 0)
									{
										if (gameServer().getResourceRateCount(eInputResource) > 0)
										{
											bValid = true;
											break;
										}
										else
										{
											for (TerrainType eLoopTerrain = 0; eLoopTerrain < infos().terrainsNum(); eLoopTerrain++)
											{
												if (infos().terrain(eLoopTerrain).maiResourceRate[(int)eInputResource] > 0 && gameServer().getTerrainCount(eLoopTerrain) > 0 && gameServer().canTerrainHaveBuilding(eLoopTerrain, eLoopBuilding))
												{
													bValid = true;
													break;
												}
											}
											if (bValid) break;
											for (IceType eLoopIce = IceType.WATER; eLoopIce < infos().icesNum(); eLoopIce++)
											{
												if (infos().ice(eLoopIce).maiAverageResourceRate[(int)eInputResource] > 0 && gameServer().getIceCount(eLoopIce) > 0)
												{
													bValid = true;
													break;
												}
											}
											if (bValid) break;
										}
									}
								}
							}
							else
							{
								// Each positive input resets bValid to false, so the outcome is
								// set by the last input that has a positive amount.
								for (ResourceType eInputResource = 0; eInputResource < infos().resourcesNum(); eInputResource++)
								{
									if (infos().building(eLoopBuilding).maiResourceInput[(int)eInputResource] > 0)
									{
										bValid = false;
										for (BuildingType eYieldBuilding = 0; eYieldBuilding < infos().buildingsNum(); eYieldBuilding++)
										{
											if (Utils.isBuildingYield(eYieldBuilding, eInputResource, gameServer()) && canEverConstruct(eYieldBuilding, true, true))
											{
												bValid = true;
												break;
											}
										}
									}
								}
							}
						}
						if (bValid) break;
					}
				}
				return bValid;
			}
		}

		/// <summary>
		/// Shared static scratch list for AI_checkFoundResourceValid. It is cleared at the start of
		/// each use, so its contents never outlive one call.
		/// </summary>
		static List<TileClient> tempCheckFoundResourceTiles = new List<TileClient>();
		/// <summary>
		/// Runs only when bValid is already true. It sums potential resource rates over visible,
		/// unclaimed tiles that are not claim blocks, and fails when any resource valid for this
		/// location falls short of the HQ's AI minimum total rate or minimum tile count.
		/// </summary>
		protected virtual bool AI_checkFoundResourceValid(bool bValid, InfoHQ loopHQInfo)
		{
			using (new UnityProfileScope ("PlayerServer.AI_checkFoundResourceValid")) {
				PlayerType ePlayer = getPlayer ();
				if (bValid) {
					tempCheckFoundResourceTiles.Clear();
					foreach (TileClient tile in gameServer().tileClientAll()) {
						if (tile.getVisibility(ePlayer) == VisibilityType.VISIBLE && !tile.isClaimed() && !tile.isClaimBlock(PlayerType.NONE)) {
							tempCheckFoundResourceTiles.Add(tile);
						}
					}

					for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++) {
						if (gameServer().isResourceValid(eResource) && infos().resource(eResource).maiLocationAppearanceProb[(int)gameServer().getLocation()] > 0) {
							int iMinRate = loopHQInfo.maiAIResourceMinRate[(int)eResource];
							int iMinCount = loopHQInfo.maiAIResourceMinCount[(int)eResource];
							if (iMinRate > 0 || iMinCount > 0) {
								int iTotalRate = 0;
								int iTotalCount = 0;
								foreach (TileClient tile in tempCheckFoundResourceTiles) {
									// The total rate uses the -80 variant of
									// getPotentialResourceRate, while the count includes every
									// tile whose 0-variant rate is positive.
									iTotalRate += tile.getPotentialResourceRate(eResource, -80);
									if (tile.getPotentialResourceRate(eResource, 0) > 0) {
										iTotalCount++;
									}
								}
								if (iTotalRate < iMinRate || iTotalCount < iMinCount) {
									bValid = false;
									break;
								}
							}
						}
					}
				}
				return bValid;
			}
		}

		/// <summary>
		/// When the rules set enables favourites and the player has a personality, this overrides
		/// bValid: it is true only if the personality's modifier for the HQ type is positive.
		/// Otherwise the input passes through unchanged.
		/// </summary>
		protected virtual bool AI_checkFoundRulesValid(bool bValid, InfoHQ loopHQInfo)
		{
			using (new UnityProfileScope ("PlayerServer.AI_checkFoundRulesValid")) {
				if (infos().rulesSet(gameServer().getRulesSet()).mbAIFoundFavorite && getPersonality() != PersonalityType.NONE)
				{
					if (infos().personality(getPersonality()).maiHQModifier[loopHQInfo.miType] > 0)
					{
						bValid = true;
					}
					else bValid = false;
				}
				return bValid;
			}
		}

		/// <summary>
		/// Uses the first return-claim sabotage type the player holds to return the tile's claim,
		/// if allowed. At most one claim is returned, and the method reports whether that happened.
		/// </summary>
		protected virtual bool AI_returnClaimSabotage(TileServer pTile)
		{
			for (SabotageType eLoop = 0; eLoop < infos().sabotagesNum(); eLoop++)
			{
				if (infos().sabotage(eLoop).mbReturnClaim && getSabotageCount(eLoop) > 0 && canReturnClaim(pTile, true))
				{
					returnClaim(pTile, true);
					return true;
				}
			}
			return false;
		}

		protected virtual void AI_doScrap(BuildingServer pBuilding)
		{
			// The tile is taken before scrapping so that the claim return can still target it
			// afterwards.
			TileServer pTile = pBuilding.tileServer();
			pBuilding.scrap();
			AI_changeForceConstruct(1);
			AI_returnClaimSabotage(pTile);
			if (AI_LOGGING)
			{
				UnityEngine.Debug.Log("**Scrapped " + TextHelpers.TEXT(infos().building(pBuilding.getType()).meName) + " at " + pBuilding.getX() + ", " + pBuilding.getY() + " (No Patents Left)");
			}
		}

		/// <summary>
		/// Runs 1 time in 10 and scraps at most one building per call. An order building other than
		/// LAUNCH is scrapped when the player is not win-eligible. A non-order building is scrapped
		/// when patent capacity is unfilled and either too few patents remain or none are wanted.
		/// </summary>
		protected virtual bool AI_scrapBuildings()
		{
			using (new UnityProfileScope ("Player::AI_scrapBuildings")) {

				if (gameServer ().random ().Next (10) != 0) {
					return false;
				}

				foreach (int iLoop in getBuildingList()) {
					BuildingServer building = gameServer().buildingServer(iLoop);
					if (building.canScrap()) {
						if (!isWinEligible() && infos().buildingClass(building.getClass()).meOrderType != OrderType.NONE && infos().buildingClass(building.getClass()).meOrderType != OrderType.LAUNCH) {
							AI_doScrap(building);
							return true;
						} else if (infos().buildingClass(building.getClass()).meOrderType == OrderType.NONE && countOrders(OrderType.PATENT) < getOrderCapacity(OrderType.PATENT)) {
							if (gameServer().countPatentsAvailable() < getOrderCapacity(OrderType.PATENT) || !AI_wantsAnyPatent()) {
								AI_doScrap(building);
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true when the building's estimated revenue falls below iNetThreshold. Order-type
		/// buildings are never turned off. For a new building, one extra connection is assumed if
		/// the player has more than one claim or already owns or is building that type.
		/// </summary>
		public virtual bool AI_turnOffBuilding(BuildingType eBuilding, TileServer pTile, int iNetThreshold, int iDebtMultiplier, bool bNew)
		{
			if (infos().buildingClass(infos().building(eBuilding).meClass).meOrderType != OrderType.NONE) {
				return false;
			}
			using (new UnityProfileScope ("Player::AI_turnOffBuilding")) {
				int iNumConnections = (pTile == null) ? 0 : pTile.countConnections(eBuilding, getPlayer(), bNew, false);
				if (bNew) {
					if (getClaims() > 1 || getRealConstructionCount(eBuilding) + getRealBuildingCount(eBuilding) > 0) {
						++iNumConnections;
					}
				}
				return (gameServer().calculateRevenue(eBuilding, pTile, getPlayer(), iNumConnections, false, bNew, iDebtMultiplier, iDebtMultiplier, 100, false) < iNetThreshold);
			}
		}

		protected virtual void AI_turnOffBuildings()
		{
			using (new UnityProfileScope ("Player::AI_turnOffBuildings")) {

				// Runs 1 time in 5.
				if (gameServer ().random ().Next (5) != 0) {
					return;
				}

				// A debt multiplier of 50 applies unless the HQ level is 1, in which case it is 0.
				int iDebtMultiplier = (getHQLevelInt() != 1) ? 50 : 0;

				foreach (int iLoop in getBuildingList())
				{
					BuildingServer building = gameServer().buildingServer(iLoop);
					TileServer pTile = building.tileServer();
					{
						// Buildings that yield only energy use a revenue threshold of 0 and a debt
						// multiplier of 100. All others use -5 and the level-based multiplier.
						bool bEnergyOnly = Utils.isBuildingYield(building.getType(), infos().Globals.ENERGY_RESOURCE, gameServer());
						if (bEnergyOnly)
						{
							for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
							{
								if (eResource != infos().Globals.ENERGY_RESOURCE && Utils.isBuildingYield(building.getType(), eResource, gameServer()))
								{
									bEnergyOnly = false;
									break;
								}
							}
						}
						// Toggles only when the current on/off state differs from the desired one,
						// so profitable buildings that were switched off are turned back on.
						if (building.isOff() != AI_turnOffBuilding(building.getType(), pTile, bEnergyOnly ? 0 : -5, bEnergyOnly ? 100 : iDebtMultiplier, false))
						{
							building.toggleOff();
							if (AI_LOGGING && building.isOff())
							{
								UnityEngine.Debug.Log("Turn Off " + TextHelpers.TEXT(infos().building(building.getType()).meName) + " at " + pTile.getX() + ", " + pTile.getY() + " [" + getRealName() + "]");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// True while unused claims remain or an owned real tile is empty with no pending construct
		/// mission.
		/// </summary>
		protected virtual bool AI_tilesAvailable()
		{
			if (getClaims() > 0) {
				return true;
			}
			foreach (int iLoop in getTileList()) {
				TileServer tile = gameServer().tileServer(iLoop);
				if (tile.isOwnerReal() && tile.isEmpty() && tile.getTotalUnitMissionCount(MissionType.CONSTRUCT) == 0) {
					return true;
				}
			}
			return false; 
		}

		/// <summary>
		/// Scores a tile by how its open same-height neighbours are arranged. Fewer trailing open
		/// directions and a shorter longest open run both raise the value: each run shorter than 3
		/// adds 50 per missing step.
		/// </summary>
		public virtual int AI_connectionTileValue(TileServer pTile, BuildingType eBuilding)
		{
			using (new UnityProfileScope ("Player::AI_connectionTileValue")) {
				int iEmptyDirectionsMax = 0;
				int iLeadingEmptyDirections = 0;
				int iEmptyDirections = 0;
				for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection) {
					TileServer pAdjacentTile = gameServer().tileServerAdjacent(pTile, eDirection);
					bool bEmptyDirection = false;
					if (pAdjacentTile != null && pAdjacentTile.getHeight() == pTile.getHeight() && gameServer().playerServer(getPlayer()).canConstructTile(pAdjacentTile, eBuilding, false)) {
						bEmptyDirection = true;
					}
					if (bEmptyDirection) {
						// The count equals the direction index only while no gap has occurred, so
						// this counts the open run that starts at the first direction.
						if (iEmptyDirections == (int)eDirection) {
							++iLeadingEmptyDirections;
						}
						++iEmptyDirections;
					} else {
						iEmptyDirections = 0;
					}
					iEmptyDirectionsMax = Math.Max(iEmptyDirectionsMax, iEmptyDirections);
				}
				// Joins the trailing run to the leading run, since the directions wrap around.
				// This is skipped when every direction is open.
				if (iEmptyDirections > 0 && iEmptyDirections < (int)DirectionType.NUM_TYPES) {
					iEmptyDirectionsMax = Math.Max(iEmptyDirectionsMax, iEmptyDirections + iLeadingEmptyDirections);
				}
				// iEmptyDirections here is the length of the final run, not the total count of
				// open directions. If only the first direction is open, the final run is 0 and the
				// longest run is 1, giving NUM_TYPES*10 + 100.
				int iValue = (((int)DirectionType.NUM_TYPES - iEmptyDirections) * 10) + (3 - Math.Min(3, iEmptyDirectionsMax)) * 50;
				return iValue;
			}
		}

	}
}
