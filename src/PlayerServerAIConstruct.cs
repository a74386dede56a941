using System;
using System.Collections.Generic;

using Offworld.SystemCore;
using Offworld.GameCore.Text;

using UnityEngine;

namespace Offworld.GameCore
{
	//
	//  PlayerServer virtual AI functions.
	//

	public partial class PlayerServer : PlayerClient
	{
		//////////////////////////////
		// AI SPECIFIC METHODS
		//////////////////////////////

		protected virtual bool AI_doConstructNeeds()
		{
			// Needs run in fixed priority order, and the first successful construction ends the
			// call.
			using (new UnityProfileScope("Player::AI_doConstructNeeds"))
			{
				// Get needed power first?
				if (AI_doConstructPowerResource(25))
					return true;

				// Any Required Buildings?
				if (AI_doConstructRequired(50))
					return true;

				// Anything Needed for the Upgrade?
				if (AI_doConstructUpgradeResource(50))
					return true;

				// Best Building value (won't replace)
				if (AI_doConstructBestBuilding(30, 100))
					return true;
			}
			return false;
		}


		protected virtual bool AI_doConstructWants()
		{
			using (new UnityProfileScope("Player::AI_doConstructWants"))
			{
				// Get a nice juicy thing?
				if (gameServer().random().Next(infos().personality(getPersonality()).miBestConstructRoll) == 0)
					if (AI_doConstructBestBuilding(20, 125))
						return true;

				// Entertainment?
				if (AI_doConstructEntertainment(100))
					return true;

				// Order related building?
				if (AI_doConstructOrderAll())
					return true;

				// Anything Needed for the Upgrade?
				if (AI_doConstructUpgradeResource(100))
					return true;

				// Anything Needed for an Order?
				if (AI_doConstructOrderResource(100))
					return true;

				// Get needed power first?
				if (gameServer().random().Next(2) == 0)
				{
					if (AI_doConstructPowerResource(50))
						return true;
				}
				// Get a required building?
				else if (AI_doConstructRequired(100))
					return true;

				// Best Building value (will replace)
				if (getClaims() > 1)
					if (AI_doConstructBestBuilding(10, 150))
						return true;
			}
			return false;
		}


		protected virtual int AI_rivalEntertainmentValue()
		{
			// A player who cannot win ignores rival entertainment entirely.
			if (!isWinEligible())
				return 0;

			int iRival;

			int iValue = 0;
			for (PlayerType ePlayer = 0; ePlayer < gameServer().getNumPlayers(); ePlayer++)
			{
				PlayerServer pRival = gameServer().playerServer(ePlayer);
				if (pRival.isWinEligible())
				{
					if (pRival.getTeam() != getTeam() && pRival.getEntertainment() > 0)
					{
						iRival = gameServer().entertainmentProfit(BuildingType.NONE, null, pRival.getPlayer(), true, false);
						iRival *= pRival.getEntertainment();
						// Divided by player count plus one, so with 4 players, profit 40 and
						// entertainment 3, the rival adds 120 / 5 = 24.
						iRival /= (int)gameServer().getNumPlayers() + 1;

						iValue += iRival;
					}
				}
			}
			return iValue;
		}


		protected virtual bool AI_doConstructReplace()
		{
			using (new UnityProfileScope("Player::AI_doConstructReplace"))
			{
				// don't do this on the last turn.
				if (gameServer().isLastHalfDay())
					return false;

				// Can we even afford to build yet?
				if (getHQLevelInt() < 3)
					return false;

				// Already doing something well?
				if (isRealConstructionAny())
					return false;

				BuildingType eScrap = BuildingType.NONE;
				BuildingType eConstruct = BuildingType.NONE;
				TileServer pPrevious = null;

				int iDepth = 0;
				// Each pass scraps or replaces at most one building, up to 2 for a subsidiary or 3
				// otherwise. After the first pass, later passes only consider the same building
				// type on a tile adjacent to the previous one.
				while (iDepth < (isSubsidiary() ? 2 : 3))
				{
					bool bReturnClaim = false;

					for (SabotageType eSabotage = 0; eSabotage < infos().sabotagesNum(); eSabotage++)
					{
						if (infos().sabotage(eSabotage).mbReturnClaim)
						{
							if (getSabotageCount(eSabotage) > 0)
								bReturnClaim = true;
						}
					}

					bool bFound = false;
					TileServer pBest = null;
					int iBestValue = 0;

					for (int iBuilding = 0; iBuilding < getNumBuildings(); iBuilding++)
					{
						BuildingServer pBuilding = gameServer().buildingServer(getBuildingList()[iBuilding]);
						if (!pBuilding.canScrap())
							continue;

						if(infos().buildingClass(pBuilding.getClass()).meOrderType != OrderType.NONE)
							continue;

						if (eScrap != BuildingType.NONE && eScrap != pBuilding.getType())
							continue;

						TileServer pTile = pBuilding.tileServer();

						if (pPrevious != null && !Utils.adjacentTiles(pPrevious, pTile))
							continue;

						int iConnects = pTile.countConnections(pBuilding.getType(), getPlayer(), true, false);

						int iCurrentValue = gameServer().calculateRevenue(pBuilding.getType(), pTile, getPlayer(), iConnects, true, true, 50, 50, 100);

						if (infos().building(pBuilding.getType()).miEntertainment > 0)
							iCurrentValue += AI_rivalEntertainmentValue() / 2;

						// A building that earns revenue but is not connected to the HQ is not
						// offered for replacement, unless it yields the energy resource.
						if (iCurrentValue > 0 && !pTile.isConnectedToHQ() && !Utils.isBuildingYield(pBuilding.getType(), infos().Globals.ENERGY_RESOURCE, gameServer()))
							continue;

						TileServer pNewBest = null;
						BuildingType eNewBest = BuildingType.NONE;

						if (bReturnClaim && canReturnClaim(pTile, true, null))
						{
							int iRawBest = 0;

							for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
							{
								TileServer pRaw = null;
								BuildingType eRaw = BuildingType.NONE;
								int iValue = 0;

								AI_bestResourceConstruct(eResource, 100, ref pRaw, ref eRaw, ref iValue);

								if (iValue > iRawBest)
								{
									pNewBest = pRaw;
									eNewBest = eRaw;
									iRawBest = iValue;
								}
							}
						}
						else
						{
							pNewBest = pTile;
							eNewBest = AI_doConstructBestBuildingTile(0, 100, pTile, eConstruct, true);
						}

						if (eNewBest == BuildingType.NONE || pNewBest == null)
							continue;

						// different or new location
						if (pNewBest != pTile || eNewBest != pBuilding.getType())
						{
							int iNewConnects = pNewBest.countConnections(eNewBest, getPlayer(), true, false);

							int iNewTotalValue = gameServer().calculateRevenue(eNewBest, pNewBest, getPlayer(), iNewConnects, true, true, 100, 100, 100);
							if (infos().building(eNewBest).miEntertainment > 0)
								iNewTotalValue += AI_rivalEntertainmentValue() / 2;

							if (iNewTotalValue > 0)
							{
								// Adjusts the raw gain by how weak the current building is. Below
								// 10 the gap is added back (current 5, new 60: 55 - (5 - 10) =
								// 60). Above 20 half the excess is taken off (current 30, new 60:
								// 30 - 5 = 25). Between 10 and 20 the gain stands as is.
								int iNewValue = iNewTotalValue - iCurrentValue;
								if (iCurrentValue < 10)
									iNewValue -= iCurrentValue - 10;
								else if (iCurrentValue > 20)
									iNewValue -= (iCurrentValue - 20) / 2;

								// While the HQ can still be upgraded, buildings yielding the HQ
								// base resource or one of its inputs lose half that resource's
								// market price from their gain, floored at 0.
								if (getHQLevel() < infos().HQLevelsNum() - 1)
								{
									for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
									{
										if (eResource == infos().HQ(getHQ()).meBaseResource || gameServer().isResourceInputPlayer(infos().HQ(getHQ()).meBaseResource, eResource, getPlayer()))
										{
											if (Utils.isBuildingYield(pBuilding.getType(), eResource, gameServer()))
												iNewValue = Math.Max(0, iNewValue - (infos().resource(eResource).miMarketPrice / 2));
										}
									}
								}

								if (iNewValue > 0)
								{
									if (infos().building(eNewBest).miEntertainment > 0)
									{
										if (!pNewBest.adjacentToModule())
											iNewValue /= 2;
									}
									else if (iConnects == 0)
										iNewValue *= 2;

									// The personality threshold depends on mobility:
									// miReplaceNormalValue applies when the new site needs no
									// shipping, otherwise miReplaceShippingValue.
									bool bImmobile = (pNewBest.isConnectedToHQ() || isTeleportation() || !gameServer().buildingWantsAnyInput(eNewBest, pNewBest, this));
									if (iNewValue > (bImmobile ? infos().personality(getPersonality()).miReplaceNormalValue : infos().personality(getPersonality()).miReplaceShippingValue))
									{
										if (iNewValue > iBestValue)
										{
											// Stores the tile being scrapped (pTile), not the
											// candidate tile, because the scrap happens here.
											pBest = pTile;
											iBestValue = iNewValue;
										}
									}
								}
							}
						}
					}

					// Build the scrap
					if (pBest != null)
					{
						if (bReturnClaim && canReturnClaim(pBest, true, null))
						{
							BuildingType eBuilding = pBest.getBuildingType();

							if (AI_LOGGING)
								UnityEngine.Debug.Log("SCRAPPED and RETURNED " + TextHelpers.TEXT(infos().building(eBuilding).meName) + " at " + pBest.getX() + ", " + pBest.getY() + " [" + getRealName() + "]");

							pBest.buildingServer().scrap();

							AI_returnClaimSabotage(pBest);
							AI_changeForceConstruct(1);

							// An entertainment building is still scrapped, but the chain ends
							// there because bFound stays false.
							if (infos().building(eBuilding).miEntertainment == 0)
							{
								eScrap = eBuilding;
								pPrevious = pBest;
								iDepth++;

								bFound = true;
							}
						}
						else
						{
							BuildingType eCurrentBuilding = pBest.getBuildingType();
							BuildingType eReplacement = AI_doConstructBestBuildingTile(0, 100, pBest, eConstruct, false);

							if(eReplacement != BuildingType.NONE)
							{
								if(AI_LOGGING)
								{
									UnityEngine.Debug.Log("---->(REPLACED)");
								}

								// The chain continues only when neither the old nor the
								// replacement building is entertainment. Otherwise the loop breaks
								// after this pass.
								if (infos().building(eCurrentBuilding).miEntertainment == 0 && infos().building(eReplacement).miEntertainment == 0)
								{
									eScrap = eCurrentBuilding;
									eConstruct = eReplacement;
									pPrevious = pBest;
									iDepth++;

									bFound = true;
								}
							}
						}
					}

					if (!bFound)
						break;
				}

				// True if at least one pass scrapped or replaced something.
				return iDepth > 0;
			}
		}


		protected virtual bool AI_canConstructOrder(OrderType eOrder)
		{
			for (BuildingType eBuilding = 0; eBuilding < infos().buildingsNum(); eBuilding++)
			{
				if (infos().buildingClass(infos().building(eBuilding).meClass).meOrderType == eOrder)
				{
					if (canConstructPlayer(eBuilding, false, null))
					{
						return true;
					}
				}
			}

			return false;
		}


		protected virtual bool AI_doConstructOrderAll()
		{
			using (new UnityProfileScope("Player::AI_doConstructOrderAll"))
			{
				// don't do this on the last turn.
				if (gameServer().isLastDay())
					return false;

				// Can we even afford to build yet?
				if (getHQLevelInt() < 2)
					return false;

				// Order buildings are skipped while a rival could take majority control.
				if (AI_vulnerableMajorityBuyout())
					return false;

				// Anything available to Launch?
				if (AI_doConstructOrder(OrderType.LAUNCH, getNumBuildings() / 7, 25))
					return true;

				// See if we need any order buildings.
				if (!isWinEligible())
					return false;

				// Caps order buildings below HQ level minus 2, or minus 3 with exactly two
				// players. At HQ level 4 with four players, a second one is not started.
				if (getRealOrderBuildingCount() < getHQLevelInt() - ((gameServer().getNumPlayers() != (PlayerType)2) ? 2 : 3))
				{
					OrderType eBestOrder = OrderType.NONE;
					int iBestValue = 0;

					// check all types.
					for (OrderType eOrder = OrderType.PATENT; eOrder < OrderType.NUM_TYPES; eOrder += 1)
					{
						// make sure we can build it
						if (AI_canConstructOrder(eOrder))
						{
							// make sure it is a good time to.
							if (AI_constructOrderValid(eOrder, 1))
							{
								int iValue = 0;

								// calculate the value for the 4 types.
								switch (eOrder)
								{
									case OrderType.PATENT:
									{
										PatentType eBuyPatent = PatentType.NONE;
										int iSellValue = 0;

										AI_bestPatent(MIN_PRICE_MULTIPLIER_PATENT, ref eBuyPatent, ref iSellValue, 100, false, true);
										iValue += iSellValue / 100;
										break;
									}
									case OrderType.RESEARCH:
									{
										TechnologyType eTech = TechnologyType.NONE;
										TechnologyLevelType eLevel = TechnologyLevelType.NONE;
										int iBuyValue = 0;

										AI_bestResearch(MIN_PRICE_MULTIPLIER_RESEARCH, ref eTech, ref eLevel, ref iBuyValue, false, true);
										iValue += iBuyValue / 100;

										break;
									}
									case OrderType.HACK:
									{
										EspionageType eEspionage = EspionageType.NONE;
										int iStealValue = 0;

										AI_bestEspionage(100, ref eEspionage, ref iStealValue, false, true, false, false);
										iValue += iStealValue / 100;
										break;
									}
									case OrderType.LAUNCH:
									{
										// Launch profit is scaled down by four times the launch
										// duration in turns.
										iValue += getBestLaunchProfit() / (getOrderTurns(OrderType.LAUNCH, infos().Globals.LAUNCH_TIME) * 4);
										break;
									}
								}

								if (iValue > 0)
								{
									// Bonuses!
									switch (eOrder)
									{
										case OrderType.PATENT:
											iValue += gameServer().countPatentsAvailable() * 10;
											break;
										case OrderType.RESEARCH:
											iValue += (getNumBuildings() + getHQLevelInt()) * 5;
											break;
										case OrderType.HACK:
											iValue += gameServer().marketServer().getHighestWholePrice() / 5;
											break;
										case OrderType.LAUNCH:
											// Integer division, so small launch counts in large
											// games add 0.
											iValue += gameServer().countRealBuildingOrderCount(OrderType.LAUNCH) * 50 / (int)gameServer().getNumPlayers();
											break;
									}

									// boost value if no others.
									if (eOrder != OrderType.LAUNCH && gameServer().countRealBuildingOrderCount(eOrder) == 0)
									{
										iValue *= 2;
									}

									// random modifier.
									iValue += gameServer().random().Next(100);

									if (iValue > iBestValue)
									{
										eBestOrder = eOrder;
										iBestValue = iValue;
									}
								}
							}
						}
					}

					// Someone valuable?
					if (eBestOrder != OrderType.NONE)
					{
						if (AI_doConstructOrder(eBestOrder, 1, 25))
							return true;
					}


					// Other orders not as valuable.
					for (OrderType eOrder = 0; eOrder < OrderType.NUM_TYPES; eOrder += 1)
					{
						// Each order type has its own 1-in-n personality roll, tried in enum
						// order. The first success wins.
						if (gameServer().random().Next(infos().personality(getPersonality()).maiOrderConstructRoll[(int)eOrder]) == 0)
						{
							if (AI_doConstructOrder(eOrder, 1, 100))
								return true;
						}
					}
				}
			}

			return false;
		}


		public virtual bool AI_saveForUpgrade()
		{
			// Any claim held means nothing is reserved for the upgrade.
			if (getClaims() > 0)
				return false;

			if (canUpgrade(false))
				return true;

			// since we can't afford to launch... don't save anything (quit taking market away from people).
			if (countOrders(OrderType.LAUNCH) == 0)
				return true;

			return false;
		}


		protected virtual int AI_saveForUpgradeResource(ResourceType eResource)
		{
			if (!AI_saveForUpgrade())
				return 0;

			if (canUpgrade(false))
				return getUpgradeResourceCost(eResource, getHQLevel());
			else
			{
				// When the upgrade is not yet available, reserves the resource cost of the
				// cheapest launch building by base cost that is both wanted and constructible. If
				// none exists, nothing is reserved.
				BuildingType eBest = BuildingType.NONE;
				int iBestValue = int.MaxValue;

				for (BuildingType eBuilding = 0; eBuilding < infos().buildingsNum(); eBuilding++)
				{
					if (infos().buildingClass(infos().building(eBuilding).meClass).meOrderType == OrderType.LAUNCH)
					{
						if (AI_wantLaunchBuilding(eBuilding))
						{
							if (canConstructPlayer(eBuilding, false, null))
							{
								int iValue = infos().building(eBuilding).miBaseCost;
								if (iValue < iBestValue)
								{
									eBest = eBuilding;
									iBestValue = iValue;
								}
							}
						}
					}
				}

				if (eBest != BuildingType.NONE)
				{
					return getBuildingResourceCost(eBest, eResource);
				}
			}

			return 0;
		}


		//
		// called when the AI is about to construct something immediately, to see if he wants to sell shares to get the resources.
		// servers as the desire to build/launch calculation
		//
		public virtual bool AI_fundResources(int iCost, int iMinPriceMultiplier, bool bSaveUpgrade, bool bTest, List<int> aiResources = null, List<int> aiExtraResources = null, bool bSellShares = false, PlayerType eSkipPlayer = PlayerType.NONE)
		{
			// Succeeds only when the full cost can be covered.
			return AI_fundResourcesPercent(iCost, iMinPriceMultiplier, bSaveUpgrade, bTest, aiResources, aiExtraResources, bSellShares, eSkipPlayer) >= 100;
		}


		//
		// called when the AI is about to construct something immediately, to see if he wants to sell shares to get the resources.
		// servers as the desire to build/launch calculation
		//
		public virtual int AI_fundResourcesPercent(int iCost, int iMinPriceMultiplier, bool bSaveUpgrade, bool bTest, List<int> aiResources, List<int> aiExtraResources, bool bSellShares, PlayerType eSkipPlayer)
		{
			if (aiResources != null)
			{
				for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
				{
					// Resource shortfalls are converted to money and added to the explicit cost.
					iCost += getNeededResourceCost(eResource, aiResources[(int)eResource] + (aiExtraResources == null ? 0 : aiExtraResources[(int)eResource]));
				}
			}

			if (iCost == 0)
				return 100;
			if (getMoney(false) >= iCost)
				return 100;


			// second pass... work out how much total value if we sell what we can immediately (after selling everything we can).
			int iPassValue = 0;

			// Estimates market revenue from selling stockpile above what the build needs, or above
			// the upgrade reserve if larger. Sales are only counted at or above the floor price:
			// market price 50 with multiplier 150 gives a floor of 75.
			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource += 1)
			{
				if (infos().resource(eResource).mbTrade)
				{
					int iUnits = 0;
					iUnits += aiResources == null ? 0 : aiResources[(int)eResource];
					iUnits += aiExtraResources == null ? 0 : aiExtraResources[(int)eResource];


					if (bSaveUpgrade)
						iUnits = Math.Max(iUnits, AI_saveForUpgradeResource(eResource));

					int iSell = getWholeResourceStockpile(eResource, false) - iUnits;
					if (iSell > 0)
						iPassValue += gameServer().marketServer().calculateSellRevenue(eResource, iSell, infos().resource(eResource).miMarketPrice * iMinPriceMultiplier / 100);
				}
			}


			// if this means we have the money.
			bool bFundStock = false;

			// second pass two... check if we'll have the money if we sell stock (if allowed).
			if (bSellShares && getMoney(false) + iPassValue < iCost)
			{
				int iStockValue = AI_fundStock(true, eSkipPlayer);

				if (iStockValue > 0)
				{
					iPassValue += iStockValue;
					bFundStock = true;
				}
			}


			// iCost is nonzero here because zero returned earlier. Money 300, estimated sales 200
			// and cost 1000 give 50; the result is capped at 100.
			int iTotalPercent = Math.Min(100, (getMoney(false) + iPassValue) * 100 / iCost);

			// don't do anything if we can't afford it.
			if (iTotalPercent < 100)
				return iTotalPercent;


			// if test mode... leave now.
			if (bTest)
				return 100;


			// CLEAR and re-try until successful (new strategy)
			while (true)
			{
				// just incase we can afford it now
				if (getMoney(false) >= iCost)
					return 100;

				// Each pass sells at most 10 units per tradable resource, and only while the whole
				// price is at the floor. Selling repeats until the money covers the cost or a
				// whole pass leaves money unchanged.
				int iOldMoney = getMoney(false);

				// sell shares if we are making money from it!
				if (bFundStock)
				{
					// Shares are sold again on every pass once the estimate relied on them.
					AI_fundStock(false, eSkipPlayer);
				}


				// first pass... sell stuff that is making money.
				for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource += 1)
				{
					if (infos().resource(eResource).mbTrade)
					{
						if (gameServer().marketServer().getWholePrice(eResource) >= infos().resource(eResource).miMarketPrice * iMinPriceMultiplier / 100)
						{	
							int iUnits = 0;
							iUnits += aiResources == null ? 0 : aiResources[(int)eResource];
							iUnits += aiExtraResources == null ? 0 : aiExtraResources[(int)eResource];

							if (bSaveUpgrade)
								iUnits = Math.Max(iUnits, AI_saveForUpgradeResource(eResource));

							int iSell = getWholeResourceStockpile(eResource, false) - iUnits;
							if (iSell > 0)
								trade(eResource, -Math.Min(10, Math.Max(0, iSell)), false);
						}
					}
				}


				// if no change... fail.
				if (iOldMoney == getMoney(false))
				{
					if (AI_LOGGING)
						UnityEngine.Debug.Log("AI_Fund FAIL!!!! Cost: " + iCost + ", Old Money: " + iOldMoney + ", New Money: " + getMoney(false));

					break;
				}
			}

			// Money still short of the cost after selling what it could.
			return getMoney(false) * 100 / iCost;
		}


		//
		// SELL (or test if would be valuable to sell).
		// 
		protected virtual int AI_fundStock(bool bTest, PlayerType eSkipPlayer)
		{
			// find best player to sell to (or ourselves as last resort)
			PlayerType eBest = PlayerType.NONE;
			int iBestValue = 0;

			// find the best player
			for (PlayerType ePlayer = 0; ePlayer < gameServer().getNumPlayers(); ePlayer += 1)
			{
				// Picks the non-team buyer with the highest share price. Ties keep the earlier
				// player.
				if (ePlayer != eSkipPlayer)
				{
					if (gameServer().playerServer(ePlayer).getTeam() != getTeam())
					{
						if (canSellShares(ePlayer))
						{
							int iValue = getSellSharePrice(ePlayer);
							if (iValue > iBestValue)
							{
								eBest = ePlayer;
								iBestValue = iValue;
							}
						}
					}
				}
			}

			// someone valuable?
			if (eBest != PlayerType.NONE)
			{
				int iReturnSharePrice = getSellSharePrice(eBest);

				if (!bTest)
					sellShares(eBest);

				return iReturnSharePrice;
			}
			// last resort... sell shares to ourselves.
			else
			{
				// don't sell to yourself if we would be losing a majority
				if (eSkipPlayer != getPlayer() && countOwnSharesOwned() > gameServer().getMajorityShares())
				{
					if (canSellShares(getPlayer()))
					{
						int iReturnSharePrice = getSellSharePrice(getPlayer());

						if (!bTest)
							sellShares(getPlayer());

						return iReturnSharePrice;
					}
				}
			}

			return 0;
		}


		protected virtual bool AI_constructFund(TileServer pTile, BuildingType eBuilding, int iMinPriceMultiplier, bool bTest, List<int> aiExtraResources)
		{
			// Builds outright only when no extra resources are requested and money covers the
			// money cost. Otherwise resources are funded while keeping the upgrade reserve and
			// without selling shares.
			bool bFund = aiExtraResources == null && getMoney(false) >= getBuildingMoneyCost(eBuilding, false);
			if (!bFund)
			{
				if (AI_fundResources(0, iMinPriceMultiplier, true, bTest, getBuildingResourceCost(eBuilding), aiExtraResources, false, PlayerType.NONE))
					bFund = true;
			}

			// sold enough... construct.
			if (bFund)
			{
				// test successful!
				if (bTest)
					return true;

				// The existing building is scrapped before construct() is called, so a failed
				// construct still leaves the tile cleared.
				BuildingServer pCurrentBuilding = pTile.buildingServer();
				if (pCurrentBuilding != null)
				{
					pCurrentBuilding.scrap();
					if (AI_LOGGING)
						UnityEngine.Debug.Log("**Scrapped a " + TextHelpers.TEXT(infos().building(pCurrentBuilding.getType()).meName) + " to build a " + TextHelpers.TEXT(infos().building(eBuilding).meName));
				}

				if (construct(pTile, eBuilding))
				{
					return true;
				}
				else
				{
					if (AI_LOGGING)
						UnityEngine.Debug.Log("### AI_construct() failed (canConstruct() returned false) " + TextHelpers.TEXT(infos().building(eBuilding).meName) + " at " + pTile.getX() + ", " + pTile.getY() + " [" + getRealName() + "]");
				}

				return false;
			}

			return false;
		}


		protected virtual bool AI_doConstruct(int iRoll)
		{
			using (new UnityProfileScope("Player::AI_doConstruct"))
			{
				// any tiles available?
				if (!AI_tilesAvailable())
				{
					// Every stage below is gated by its own 1-in-iRoll chance. With iRoll 1 every
					// stage is tried in order, which is why that case logs a skipped build.
					if (gameServer().random().Next(iRoll) == 0)
					{
						// try to free up some tiles for future use
						if (AI_doConstructReplace())
							return true;
					}

					// then order any order building they want (might be able to get some money in the future).
					if (gameServer().random().Next(iRoll) == 0)
						if (AI_doConstructOrderAll())
						{
							if (AI_LOGGING)
								UnityEngine.Debug.Log("---->(because no tiles available)");

							return true;
						}
								
					return false;
				}


				// 
				// Empty to XX Power rush strategy
				//
				if (gameServer().random().Next(iRoll) == 0)
					if (AI_doConstructEmpty())
						return true;


				// ignore personality ways of thinking for some phases
				{
					// Gets the Raw resources while only mining.  High Priority if they are playing a colony.
					if (getHQLevelInt() == 1 || (gameServer().random().Next(iRoll) == 0))
					{
						// Gets the Raw resources while only mining.
						if (AI_doConstructBaseResource(30, true))
							return true;

						if (AI_doConstructUpgradeResource(30))
							return true;
					}

					// REALLY get the second power resource if we don't need it to open out
					if (getEnergyResource() == getGasResource())
					{
						if (gameServer().random().Next(iRoll) == 0)
							if (AI_doConstructPowerResource(25))
							{
								if (AI_LOGGING)
									UnityEngine.Debug.Log("---->(because Robotic)");

								return true;
							}
					}


					// Ah... i think i see one we are missing!
					if (gameServer().random().Next(iRoll) == 0)
						if(AI_doConstructMissing())
							return true;


					// further monopoly strats (so they get a better establishment)
					if (getClaims() == 1)
					{
						if (gameServer().random().Next(iRoll) == 0)
						{
							if (AI_doConstructEntertainment(25))
							{
								if (AI_LOGGING)
									UnityEngine.Debug.Log("---->(because of 1 Claim)");

								return true;
							}

							if (AI_doConstructOrderAll())
							{
								if (AI_LOGGING)
									UnityEngine.Debug.Log("---->(because of 1 Claim)");

								return true;
							}

							if (AI_doConstructPowerResource(25))
							{
								if (AI_LOGGING)
									UnityEngine.Debug.Log("---->(because of 1 Claim)");

								return true;
							}

							if (AI_doConstructBestBuilding(40, 75))
							{
								if (AI_LOGGING)
									UnityEngine.Debug.Log("---->(because of 1 Claim)");

								return true;
							}
						}
					}

					
					// Max Need (R&D/SR) or Max Benefit (Cartel Campaign)
					if (gameServer().random().Next(iRoll) == 0)
					{
						if (gameServer().random().Next(2) == 0)
						{
							if (AI_doConstructNeeds())
								return true;
						}
						else
						{
							if (AI_doConstructWants())
								return true;
						}
					}


					// Best benefit.
					if (gameServer().isCampaign())
					{
						if (gameServer().random().Next(iRoll) == 0)
							if (AI_doConstructBestBuilding(50, 50))
								return true;
					}


					// Really gets the Raw resources while only mining.  Last resort.
					if (getHQLevelInt() == 1)
					{
						if (gameServer().random().Next(iRoll) == 0)
						{
							// Gets the Raw resources while only mining.
							if (AI_doConstructBaseResource(10, false))
								return true;

							// Best building that we can't at least get a modest amount of energy with.
							if (AI_doConstructBestBuilding(0, 10))
								return true;
						}
					}
				}


				if (iRoll == 1)
				{
					if(AI_LOGGING)
					{
						UnityEngine.Debug.Log(getRealName() + " skipped a build.");
					}
				}

				return false;
			}
		}



		/// <summary>
		/// Can we do an upgrade and should we.
		/// PSEUDO: Upgrade when we can upgrade without shares then will or Upgrade when we can and 1/??? say so.
		///         OR ... Or we have to.
		/// </summary>
		/// <param name="bForce"></param>
		/// <returns></returns>
		public virtual bool AI_doUpgradeHQ(bool bForce)
		{
			using (new UnityProfileScope("Player::AI_doUpgrade"))
			{
				// don't affect humans.
				if (isHuman())
					return false;

				// At HQ level 1 the buyout risk does not block upgrading.
				if (AI_vulnerableMajorityBuyout() && getHQLevelInt() > 1)
					return false;

				// first... can we afford it without selling shares?
				if (!bForce)
					if (gameServer().random().Next(infos().personality(getPersonality()).miUpgradeRoll) != 0)
						return false;

				// With one claim, a build is forced first with iRoll 1 so the claim is used before
				// upgrading. With more claims the upgrade waits.
				if (getClaims() > 1)
					return false;

				if (getClaims() == 1)
				{
					// expensive... but need that next level
					if (AI_doConstruct(1))
						return true;
				}

				bool bBuilt = false;

				if (canUpgrade(true))
				{
					upgrade();
					bBuilt = true;
				}
				// then normally...
				else if (canUpgrade(false))
				{
					List<int> aiResources = new List<int>();
					for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
					{
						aiResources.Add(getUpgradeResourceCost(eResource, getHQLevel()));
					}
					// Price floor is (HQ level + 1) * 20 percent, capped at 200: level 2 sells at
					// 60% of market price, level 9 and above at 200%.
					if (AI_fundResources(0, Math.Min(200, (getHQLevelInt() + 1) * 20), false, false, aiResources, null, true, PlayerType.NONE))
					{
						upgrade();
						bBuilt = true;
					}
				}

				// successful!
				if (bBuilt && !isSubsidiary())
				{
					// try to build again
					AI_changeForceConstruct(2);

					return true;
				}

				return false;
			}
		}


		//
		// DO STOCK PURCHASES
		//
		public virtual void AI_doStock()
		{
			if (isHuman())
				return;
			if(isSubsidiary())
				return;


			// SEVEN SOLS
			if(gameServer().getSevenSols() == (SevenSolsType)0)
			{
				AI_doStockSevenSolsColony();
			}
			else if(gameServer().getSevenSols() == SevenSolsType.WHOLESALE)
			{
				AI_doStockSevenSolsWholesale();
			}
			else
			{
				AI_doStockPlayers();
			}
		}


		protected virtual bool AI_vulnerableMajorityBuyout()
		{
			if(isSubsidiary())
				return false;

			if (countOwnSharesOwned() >= gameServer().getMajorityShares())
				return false;

			// Two or fewer available shares counts as vulnerable regardless of rivals.
			if (getSharesAvailable() <= 2)
				return true;

			foreach (PlayerServer pRival in gameServer().getPlayerServerAliveAll())
			{
				// The threshold is twice the available shares, plus 40 when rivals hold fewer of
				// our shares than we do. With 10 available that is 20, or 60. It does not depend
				// on the rival, so the first rival above it decides.
				int iRequirement = getSharesAvailable() * 2;
				if (getSharesBoughtRivals() < countOwnSharesOwned())
					iRequirement += 40;
				if (pRival.getBuyoutPercent(getPlayer()) > iRequirement)
					return true;
			}

			return false;
		}


		protected virtual PlayerType AI_getBestBuyoutTarget(int iMinShares, int iMinPercent)
		{
			if (isHumanTeam())
				return PlayerType.NONE;


			PlayerType eBest = PlayerType.NONE;
			int iBestVal = 0;

			foreach (PlayerServer pOther in gameServer().getPlayerServerAliveAll())
			{
				if (pOther.getTeam() != getTeam())
				{
					int iShares = getSharesOwned(pOther.getPlayer());
					int iPercent = getBuyoutPercent(pOther.getPlayer());
					// Either the share count or the buyout percent alone qualifies a rival.
					if (iShares >= iMinShares || iPercent >= iMinPercent)
					{
						// Adding 1 to each factor lets a rival with 0 shares or 0 percent still
						// rank. 3 shares at 40 percent gives 4 * 41 = 164, and any qualifying
						// rival beats the starting 0.
						int iValue = (iShares + 1) * (iPercent + 1);
						if (iValue > iBestVal)
						{
							eBest = pOther.getPlayer();
							iBestVal = iValue;
						}
					}
				}
			}

			return eBest;
		}
	}
}
