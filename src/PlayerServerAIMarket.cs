/*
 * Decides a server-side computer player's commodity trading and black-market purchases, and scores
 * sabotage options and buildings for those choices. AI_doMarket runs in staged passes that share
 * one set of resources already handled this turn: event-driven trades, saving for an upgrade,
 * marking resources touched by the player's own hacks, price-band buying and selling, and a dump
 * of stock on the last day. Each black-market routine passes its gates, scores candidates with
 * AI_blackMarketValue (which calls AI_sabotageValue for sabotage items) and checks
 * AI_fundResources with its last flag true. It then calls AI_fundResources again with that flag
 * false and buys the winner. Building worth comes from AI_buildingValueTotal, which adds
 * AI_buildingValueOrders to the game's revenue calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Offworld.SystemCore;
using Offworld.GameCore.Text;



namespace Offworld.GameCore
{
	public partial class PlayerServer : PlayerClient
	{
		//
		// AI
		//


		// Market

		protected virtual void AI_doMarket()
		{
			// The turn test below staggers players so they do not all trade on the same turn:
			// player 1 trades on turns 3, 7, 11 and player 2 on turns 2, 6, 10.
			using( new UnityProfileScope( "Player::AI_doMarket" ) )
			{

				// Only once every 4 turns (not on the same turn as a human, so they can figure out whom did the trade)
				if( ( ( int )getPlayer() + gameServer().getTurnCount() ) % 4 == 0 )
				{

					// Holds every resource that the event, upgrade, espionage or selling stages
					// have dealt with. The stock-buying loop and the last-day dump skip these, so
					// the same resource is not traded twice in one pass.
					HashSet<ResourceType> eTradedResources = new HashSet<ResourceType>();

					// Economic Events
					foreach( EventGameTime pEventGameTime in gameServer().getEventGameTimes() )
					{

						for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
						{
							if( !gameServer().isResourceValid( eResource ) || !infos().resource( eResource ).mbTrade )
							{
								continue;
							}

							// The event definition's change for this resource, scaled next by the
							// event's multiplier as a percent. For example, a change of 200 with a
							// multiplier of 150 becomes 300.
							int iResourceChange = infos().eventGame( pEventGameTime.meEventGame ).maiResourceChange[( int )eResource];
							if( iResourceChange == 0 )
							{
								continue;
							}

							iResourceChange *= pEventGameTime.miMultiplier;
							iResourceChange /= 100;

							// Positive values lead to buying and negative values to selling, which
							// matches the Bought/Sold logging below. A zero value skips the
							// resource.
							int iTradePercent = 0;

							// Delay
							if( pEventGameTime.miDelay > 0 )
							{
								// A pending event is only traded ahead of when this player owns it
								// or the player's HQ type has early event announcement. Otherwise
								// the percent stays 0.
								if( pEventGameTime.mePlayer == getPlayer() || infos().HQ( getHQ() ).mbEarlyEventAnnounce )
								{
									// The trade opposes the change and scales with delay plus
									// duration. For a change of 300, delay 20 and time 80, the
									// result is -(300*100/1000) = -30, so a surplus leads to a
									// sale before it arrives.
									iTradePercent = -( iResourceChange * ( pEventGameTime.miDelay + pEventGameTime.miTime ) / 1000 );
								}
							}
							// Active
							else
							{
								// The event type's full duration, used to split the active window
								// into thirds.
								int iEventTimeBase = infos().eventGame( pEventGameTime.meEventGame ).miTime;

								// Within 1/3rd of beginning or ending of effect
								if( pEventGameTime.miTime > ( iEventTimeBase * 2 ) / 3 || pEventGameTime.miTime < iEventTimeBase / 3 )
								{
									// The AI trades only in the first or last third of the window,
									// and the sign flips at the midpoint. With base 90 and change
									// 300, time 80 gives -(300*35/1000) = -10 and time 20 gives
									// -(300*-25/1000) = 7.
									iTradePercent = -( iResourceChange * ( pEventGameTime.miTime - ( iEventTimeBase / 2 ) ) / 1000 );
								}
							}


							int iPrice = gameServer().marketServer().getWholePrice( eResource );

							// A surplus event can still produce a buy in its active phase. That
							// buy is dropped if the price already exceeds the resource's base
							// market price.
							if( iTradePercent > 0 && iResourceChange > 0 && iPrice > infos().resource( eResource ).miMarketPrice )
							{
								iTradePercent = 0;
							}

							// skip if bot price is reasonable AND we are trying to buy at base price or higher
							if( iTradePercent > 0 && iPrice > 800 )
							{
								// A fixed price ceiling: above 800 no event-driven buy happens at
								// all.
								iTradePercent = 0;
							}


							if( iTradePercent != 0 )
							{
								// Take loan if shortage
								if( iTradePercent > 0 )
								{
									// Builds a per-resource list that is zero everywhere except
									// this resource, which is set to the current stockpile plus
									// the planned purchase. The list goes to AI_fundResources
									// before the trade.
									List<int> aiResources = Enumerable.Repeat( 0, (int)infos().resourcesNum() ).ToList();
									aiResources[( int )eResource] = getWholeResourceStockpile( eResource, false ) + iTradePercent;

									AI_fundResources( 0, 50, true, false, aiResources );
								}

								// do trade
								int iQuantityTraded = trade( eResource, iTradePercent, true );

								// Only a nonzero trade marks the resource as handled. A trade of 0
								// leaves the resource open to the stock and last-day stages.
								if( iQuantityTraded != 0 )
								{
									eTradedResources.Add( eResource );

									if( AI_LOGGING && iQuantityTraded > 0 )
									{
										UnityEngine.Debug.Log( ( ( iResourceChange <= 0 ) ? "[SHORTAGE]" : "[SURPLUS]" ) + " Bought " + iQuantityTraded + " " + infos().resource( eResource ).meName.TEXT() + " at $" + iPrice + " [" + getRealName() + "]" );
									}

									if( AI_LOGGING && iQuantityTraded < 0 )
									{
										UnityEngine.Debug.Log( ( ( iResourceChange <= 0 ) ? "[SHORTAGE]" : "[SURPLUS]" ) + " Sold " + iQuantityTraded + " " + infos().resource( eResource ).meName.TEXT() + " at $" + iPrice + " [" + getRealName() + "]" );
									}
								}
							}
						}
					}


					// Save For Upgrade
					if( AI_saveForUpgrade() )
					{
						// Saving for an upgrade buys only resources whose average rate is not
						// positive. Resources the player already produces are left to accumulate
						// on their own.
						for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
						{
							if( !gameServer().isResourceValid( eResource ) || !infos().resource( eResource ).mbTrade )
							{
								continue;
							}

							if( AI_getResourceRateAverage( eResource ) > 0 )
							{
								continue;
							}

							// Shortfall against the upgrade target, never negative. For example, a
							// target of 35 with 20 in stock gives 15, which the next step caps at
							// 10 per pass.
							int iQuantity = Math.Max( 0, AI_saveForUpgradeResource( eResource ) - getWholeResourceStockpile( eResource, false ) );
							if( iQuantity > 0 )
							{
								iQuantity = Math.Min( 10, iQuantity );

								// Same funding pattern as the event stage: the target stockpile is
								// current stock plus the amount about to be bought.
								List<int> aiResources = Enumerable.Repeat( 0, (int)infos().resourcesNum() ).ToList();
								aiResources[( int )eResource] = getWholeResourceStockpile( eResource, false ) + iQuantity;

								AI_fundResources( 0, 50, true, false, aiResources );

								int iQuantityTraded = trade( eResource, iQuantity, true );

								if( iQuantityTraded != 0 )
								{
									eTradedResources.Add( eResource );
								}
							}
						}
					}


					// Espionage
					foreach( OrderInfo pOrder in getOrderInfos( OrderType.HACK ) )
					{
						// Each hack order's data selects an espionage type, and its game event is
						// looked up. Orders whose espionage has no event are ignored.
						EventGameType eEventGame = infos().espionage( ( EspionageType )pOrder.miData1 ).meEventGame;
						if( eEventGame == EventGameType.NONE )
						{
							continue;
						}

						for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
						{
							// Every resource the hacked event will change is marked handled
							// without trading. The stock stages then leave those resources alone
							// this pass.
							if( infos().eventGame( eEventGame ).maiResourceChange[( int )eResource] != 0 )
							{
								eTradedResources.Add( eResource );
							}
						}
					}


					// Stockpile and trade commodities

					int iBaseQuantity = getHQLevelInt() * 10 + 20;

					// iBaseQuantity is 20 plus 10 per HQ level, so HQ level 2 gives 40. Buying
					// applies below 5 times that (200) and selling above 1 times it (40), so stock
					// between 40 and 200 is eligible for both checks.
					for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
					{
						if( !gameServer().isResourceValid( eResource ) || !infos().resource( eResource ).mbTrade || eTradedResources.Contains( eResource ) )
						{
							continue;
						}

						int iPrice = gameServer().marketServer().getWholePrice( eResource );
						// Stock is read once here, so the sell check below uses the pre-buy amount
						// even if a buy just happened.
						int iQuantity = getWholeResourceStockpile( eResource, false );

						// Buy
						if( iQuantity < iBaseQuantity * 5 )
						{
							int iTradePercent = 0;

							// Cheaper prices buy a bigger share. For a base price of 400 the
							// cutoffs are 20, 28, 44 and 66, giving 80, 40, 20 and 10. The
							// Math.Max floors of 1 to 4 keep the bands open for very cheap
							// resources.
							if( iPrice <= Math.Max( 1, infos().resource( eResource ).miMarketPrice / 20 ) )
							{
								iTradePercent = 80;
							}
							else if( iPrice <= Math.Max( 2, infos().resource( eResource ).miMarketPrice / 14 ) )
							{
								iTradePercent = 40;
							}
							else if( iPrice <= Math.Max( 3, infos().resource( eResource ).miMarketPrice / 9 ) )
							{
								iTradePercent = 20;
							}
							else if( iPrice <= Math.Max( 4, infos().resource( eResource ).miMarketPrice / 6 ) )
							{
								iTradePercent = 10;
							}

							if( iTradePercent != 0 )
							{
								int iQuantityTraded = trade( eResource, iTradePercent, true );

								// Buys are not added to eTradedResources, unlike sells, so a
								// bought resource is still reachable by the last-day dump.
								if( AI_LOGGING && iQuantityTraded != 0 )
								{
									UnityEngine.Debug.Log( "Bought " + iQuantityTraded + " " + infos().resource( eResource ).meName.TEXT() + " at $" + iPrice + " [" + getRealName() + "]" );
								}
							}
						}

						// Sell
						if( iQuantity > iBaseQuantity && !AI_saveResource( eResource ) )
						{
							// The average rate scaled down by 100. For example, a rate of 12000
							// gives 120, which exceeds the 80 floor of the top band, so a strong
							// producer sells more than the band minimum.
							int iResourceChangeRate = AI_getResourceRateAverage( eResource ) * 10 / 1000;

							int iTradePercent = 0;

							// Sell bands are multiples of the base price: above 5 times sells at
							// least 80, above 4 times at least 40, above 3 times at least 20, and
							// above 2 times at least 10.
							if( iPrice > infos().resource( eResource ).miMarketPrice * 5 )
							{
								iTradePercent = -Math.Max( 80, iResourceChangeRate );
							}
							else if( iPrice > infos().resource( eResource ).miMarketPrice * 4 )
							{
								iTradePercent = -Math.Max( 40, iResourceChangeRate );
							}
							else if( iPrice > infos().resource( eResource ).miMarketPrice * 3 )
							{
								iTradePercent = -Math.Max( 20, iResourceChangeRate );
							}
							else if( iPrice > infos().resource( eResource ).miMarketPrice * 2 )
							{
								iTradePercent = -Math.Max( 10, iResourceChangeRate );
							}

							if( iTradePercent != 0 )
							{
								int iQuantityTraded = trade( eResource, iTradePercent, true );

								if( iQuantityTraded != 0 )
								{
									eTradedResources.Add( eResource );

									if( AI_LOGGING && iQuantityTraded != 0 )
									{
										UnityEngine.Debug.Log( "Sold " + iQuantityTraded + " " + infos().resource( eResource ).meName.TEXT() + " at $" + iPrice + " [" + getRealName() + "]" );
									}
								}
							}
						}
					}


					// Last Day Commodity Dump
					if( gameServer().isLastDay() )
					{
						// Share of the final day already elapsed, as a percent. At hour 12 of a
						// 24-hour day this is 50, so a stock of 60 sells 30 this pass, and the
						// share rises as the day runs out.
						int iHoursPercent = 100 * gameServer().getHours() / infos().location( gameServer().getLocation() ).miHoursPerDay;

						for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
						{
							if( !gameServer().isResourceValid( eResource ) || !infos().resource( eResource ).mbTrade || eTradedResources.Contains( eResource ) )
							{
								continue;
							}

							int iTradePercent = getWholeResourceStockpile( eResource, false ) * iHoursPercent / 100;

							// Negated so the computed amount is sold.
							int iQuantityTraded = trade( eResource, -iTradePercent, true );

							if( iQuantityTraded != 0 )
							{
								eTradedResources.Add( eResource );
							}
						}
					}
				}
			}
		}

		protected virtual int AI_sabotageValue( SabotageType eSabotage )
		{
			// base value
			int iBaseValue = 8000;

			// increase as more exist
			iBaseValue += getNumBuildings() * 500;

			// greater value (at a cost)
			iBaseValue *= Math.Max( 100, infos().personality( getPersonality() ).miSabotageValueModifier + 100 );
			// iBaseValue is (8000 + 500 per building) times max(100, modifier + 100) / 100, then
			// doubled and divided by player count. With 10 buildings, modifier 0 and 4 players:
			// 13000, then 26000, then 6500. A negative modifier cannot lower it below 100%.
			iBaseValue /= 100;


			// multiply by two if they want sabotages to be common
			iBaseValue *= 2;

			// account for num players
			iBaseValue /= ( int )gameServer().getNumPlayers();


			// iValue sums a term for each effect the sabotage type has; effects it lacks add
			// nothing.
			int iValue = 0;


			// Harvest
			if( infos().sabotage( eSabotage ).miHarvestQuantity > 0 )
			{
				// Harvest uses the highest price among resources that have a rate count above 0
				// and still have at least one mineable, unclaimed tile with that resource.
				int iHighestResourcePrice = 0;

				for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
				{
					if( gameServer().getResourceRateCount( eResource ) > 0 )
					{
						bool bFound = false;

						foreach( TileServer pTile in gameServer().tileServerAll() )
						{
							if( pTile.canMine() && !pTile.isClaimed() && pTile.getResourceLevel( eResource, isAdjacentMining() ) > 0 )
							{
								bFound = true;
								break;
							}
						}

						if( bFound )
						{
							iHighestResourcePrice = Math.Max( iHighestResourcePrice, gameServer().marketServer().getWholePrice( eResource ) );
						}
					}
				}

				int iPrice = iHighestResourcePrice;

				// calculate price for 1 + 90% of 1 + 81% of 1 etc
				int iLast = 1;
				// Worked example: a price of 100 adds 36 (40*9/10) for the first step and 32
				// (36*9/10) for the second, leaving 20 added in full, for a total of 88. Prices of
				// 40 or less pass through unchanged.
				iHighestResourcePrice = 0;
				// Each full step of 40 in price is valued at a
				// geometrically shrinking share (90%, 81%, ...) of that step, and the remainder
				// below one step is added at full value, so high prices are discounted against
				// diminishing returns.
				while( iPrice > 40 )
				{
					int iPriceAdjusted = 40;
					for( int i = 0; i < iLast; i++ )
					{
						iPriceAdjusted *= 9;
						iPriceAdjusted /= 10;
					}

					iHighestResourcePrice += iPriceAdjusted;

					iLast++;
					iPrice -= 40;
				}

				iHighestResourcePrice += iPrice;

				iValue += iHighestResourcePrice * infos().sabotage( eSabotage ).miHarvestQuantity;
			}

			// Plunder
			if( infos().sabotage( eSabotage ).miPlunderQuantity > 0 )
			{
				// Starts at 40 so plunder keeps a floor value even when
				// no unit carries cargo.
				int iHighestCargoPrice = 40;
				// Scans every unit of every player for carried cargo. Cargo of players who are not
				// win-eligible, or of this player's team, counts at half price.
				for( PlayerType ePlayer = 0; ePlayer < gameServer().getNumPlayers(); ePlayer++ )
				{
					PlayerServer pPlayer = gameServer().playerServer( ePlayer );

					for( int i = 0; i < pPlayer.getNumUnits(); i++ )
					{
						UnitServer pUnit = gameServer().unitServer( pPlayer.getUnitList()[i] );

						if( pUnit.getCargoResource() != ResourceType.NONE )
						{
							int iPriceCargo = gameServer().marketServer().getWholePrice( pUnit.getCargoResource() );

							if( !pPlayer.isWinEligible() || pPlayer.getTeam() == getTeam() )
							{
								iPriceCargo /= 2;
							}

							iHighestCargoPrice = Math.Max( iHighestCargoPrice, iPriceCargo );
						}
					}
				}

				// The best cargo price is raised by a third, so 60 becomes 80, before being
				// multiplied by the plunder quantity.
				iHighestCargoPrice *= 4;
				iHighestCargoPrice /= 3;

				iValue += iHighestCargoPrice * infos().sabotage( eSabotage ).miPlunderQuantity;
			}

			// Destroy Unit
			int iSabotageRange = infos().sabotage( eSabotage ).miDestroyUnitRange;
			if( iSabotageRange > 0 )
			{
				// Values the single most valuable enemy-team cargo load, price times quantity,
				// among units whose type is not immune to destruction. The result is scaled by
				// range / 10.
				int iHighestCargoPrice = 0;
				foreach( KeyValuePair<int, UnitClient> unitPair in gameServer().getUnitDictionary() )
				{
					UnitServer pUnit = ( UnitServer )unitPair.Value;

					if( pUnit.getTeam() != getTeam() && !infos().unit( pUnit.getType() ).mbImmuneDestroy && pUnit.getCargoResource() != ResourceType.NONE )
					{
						iHighestCargoPrice = Math.Max( iHighestCargoPrice, gameServer().marketServer().getWholePrice( pUnit.getCargoResource() ) * pUnit.getWholeCargoQuantity() );
					}
				}

				iValue += iHighestCargoPrice * iSabotageRange / 10;
			}


			// Effects
			if( infos().sabotage( eSabotage ).miEffectTime > 0 )
			{
				// Effect flags add multiples of iBaseValue: double 6, freeze 2, half 1.5, overload
				// 1, virus 1. The sum is scaled by effect time / 100, range / 2 and length / 10.
				// Freeze alone with base 6500 and time 50 gives 13000*50/100 = 6500.
				int iTime = 0;

				if( infos().sabotage( eSabotage ).mbFreezeBuilding )
				{
					iTime += iBaseValue * 2;
				}

				if( infos().sabotage( eSabotage ).mbDoubleBuilding )
				{
					iTime += iBaseValue * 6;
				}

				if( infos().sabotage( eSabotage ).mbHalfBuilding )
				{
					iTime += iBaseValue * 3 / 2;
				}

				if( infos().sabotage( eSabotage ).mbOverloadBuilding )
				{
					iTime += iBaseValue;
				}

				if( infos().sabotage( eSabotage ).mbVirusBuilding )
				{
					iTime += iBaseValue;
				}

				iTime *= infos().sabotage( eSabotage ).miEffectTime;
				iTime /= 100;

				// range
				if( infos().sabotage( eSabotage ).miEffectRange > 0 )
				{
					iTime *= infos().sabotage( eSabotage ).miEffectRange;
					iTime /= 2;
				}

				// length
				if( infos().sabotage( eSabotage ).miEffectLength > 0 )
				{
					iTime *= infos().sabotage( eSabotage ).miEffectLength;
					iTime /= 10;
				}


				iValue += iTime;
			}

			// Economic (negative)
			if( infos().sabotage( eSabotage ).miResourceLevelChange < 0 )
			{
				// Highest price among resources that have a rate count above 0, used to weight a
				// negative resource-level change.
				int iHighestSaleValue = 0;

				for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
				{
					if( gameServer().getResourceRateCount( eResource ) > 0 )
					{
						iHighestSaleValue = Math.Max( iHighestSaleValue, gameServer().marketServer().getWholePrice( eResource ) );
					}
				}

				// low end
				iValue += iBaseValue * -infos().sabotage( eSabotage ).miResourceLevelChange / 2;

				// high end
				iValue += iBaseValue * iHighestSaleValue * -infos().sabotage( eSabotage ).miResourceLevelChange / 100;
			}


			// Takeover
			if( infos().sabotage( eSabotage ).miTakeoverTime > 0 )
			{
				// Each 60 units of takeover time adds one iBaseValue.
				iValue += iBaseValue * infos().sabotage( eSabotage ).miTakeoverTime / 60;
			}

			// Damage
			if( infos().sabotage( eSabotage ).miDamageBuilding > 0 )
			{
				iValue += iBaseValue * infos().sabotage( eSabotage ).miDamageBuilding / 100;
			}


			// New resource
			if( infos().sabotage( eSabotage ).mbNewResource )
			{
				// Worth rises with the priciest resource that can appear at this location and
				// decays with turn count. With base 6500 and max price 150, 6500*200/100 = 13000,
				// and at turn 1000 this becomes 13000*1000/2000 = 6500.
				int iBase = iBaseValue;

				int iMaxResourcePrice = 0;
				for( ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++ )
				{
					if( infos().resource( eResource ).maiLocationAppearanceProb[( int )gameServer().getLocation()] > 0 )
					{
						iMaxResourcePrice = Math.Max( iMaxResourcePrice, gameServer().marketServer().getWholePrice( eResource ) );
					}
				}

				iBase *= iMaxResourcePrice + 50;
				iBase /= 100;
				iBase *= 1000;
				iBase /= 1000 + gameServer().getTurnCount();

				iValue += iBase;
			}


			// Defense
			if( infos().sabotage( eSabotage ).mbDefendSabotage )
			{
				// Defense worth is 2 times iBaseValue plus a share proportional to defend time,
				// doubled below when the player's HQ is at the top level.
				int iDefend = iBaseValue * 2;
				iDefend += iBaseValue * infos().sabotage( eSabotage ).miDefendTime / 100;

				// relative importance
				if( gameServer().countTeamsWinEligible() == 2 )
				{
					iValue *= 3;
					iValue /= 2;
				}

				// during endgame
				if( getHQLevel() == infos().HQLevelsNum() - 1 )
				{
					iDefend *= 2;
				}

				iValue += iDefend;
			}

			// bonus
			if( !infos().sabotage( eSabotage ).mbTriggersDefense && infos().sabotage( eSabotage ).mbHostile )
			{
				// A hostile sabotage that does not trigger the target's defense earns one extra
				// iBaseValue.
				iValue += iBaseValue * 1;
			}

			// relative importance
			if( gameServer().countTeamsWinEligible() == 2 )
			{
				// With exactly two win-eligible teams the total is raised by half, so 10000
				// becomes 15000.
				iValue *= 3;
				iValue /= 2;
			}

			return iValue;
		}

		/// <summary>
		/// Adds the worth of new claims, the interest effect of a bond rating change, and the
		/// sabotage score times the number of sabotages granted.
		/// </summary>
		protected virtual int AI_blackMarketValue( BlackMarketType eBlackMarket )
		{
			int iValue = 0;

			// Claim
			iValue += infos().blackMarket( eBlackMarket ).miNewClaims * AI_claimValue();

			// Bond Rating
			int iBondRatingChange = infos().blackMarket( eBlackMarket ).miBondRatingChange;
			if( iBondRatingChange != 0 )
			{
				BondType eBondStart = getBondRating();
				// The new rating is clamped into the valid bond range, so a change past either end
				// values only the part that applies.
				BondType eBondEnd = ( BondType )Utils.clamp( ( int )getBondRating() + iBondRatingChange, 0, ( int )infos().bondsNum() - 1 );

				// A rating change is valued by the interest difference on current debt; the debt
				// is negative, so a change that raises the interest rate takes value away.
				iValue -= getDebt() * getInterestRate( eBondStart ) / 100;
				// Example: debt -1000 moving from rate 5 to rate 8 gives +50 then -80, a net of
				// -30.
				iValue += getDebt() * getInterestRate( eBondEnd ) / 100;
			}

			// Sabotage
			SabotageType eSabotage = infos().blackMarket( eBlackMarket ).meSabotage;
			if( eSabotage != SabotageType.NONE )
			{
				iValue += AI_sabotageValue( eSabotage ) * infos().blackMarket( eBlackMarket ).miSabotageCount;
			}

			return iValue;
		}


		// Other
		protected virtual void AI_doBlackMarketOther()
		{
			// Runs in roughly one call out of ten and considers only black-market items without a
			// sabotage.
			using( new UnityProfileScope( "Player::AI_doBlackMarketOther" ) )
			{

				// Random
				if( gameServer().random().Next( 10 ) != 0 )
				{
					return;
				}

				if( !canBlackMarket() )
				{
					return;
				}

				// Require L2 HQ
				if( getHQLevelInt() < 2 )
				{
					return;
				}

				// If threatened with a majority buyout, never use the black market (trying to save up for the buyout)
				if( AI_vulnerableMajorityBuyout() )
				{
					return;
				}


				BlackMarketType eUse = BlackMarketType.NONE;
				// Starting at 0 means an item wins only if its randomized value net of cost is
				// positive; ties keep the earlier item.
				int iValue = 0;
				for( BlackMarketType eBlackMarket = 0; eBlackMarket < infos().blackMarketsNum(); eBlackMarket++ )
				{
					if( !canBlackMarket( eBlackMarket ) ||
						infos().blackMarket( eBlackMarket ).meSabotage != SabotageType.NONE )
					{
						continue;
					}

					// The first call, with the last flag true, is used only to reject items that
					// cannot be funded. The matching call with the flag false comes just before
					// the purchase.
					if( !AI_fundResources( getBlackMarketCost( eBlackMarket ), 20, true, true ) )
					{
						continue;
					}

					int iBlackMarketValue = AI_blackMarketValue( eBlackMarket );
					// A random bonus of 0 to 1999 makes the choice vary between similar items.
					iBlackMarketValue += gameServer().random().Next( 2000 );
					iBlackMarketValue -= getBlackMarketCost( eBlackMarket );

					if( iBlackMarketValue > iValue )
					{
						eUse = eBlackMarket;
						iValue = iBlackMarketValue;
					}
				}

				if( eUse != BlackMarketType.NONE )
				{
					AI_fundResources( getBlackMarketCost( eUse ), 20, true, false );
					blackMarket( eUse );

					if( AI_LOGGING )
					{
						UnityEngine.Debug.Log( "@@@Black Market Other " + infos().blackMarket( eUse ).meName.TEXT() );
					}
				}
			}
		}

		// Sabotage
		protected virtual void AI_doBlackMarketSabotage()
		{
			// Gated on win eligibility, a personality-driven random roll, not the last day, HQ
			// level, no remaining claims and no buyout risk. It then considers only items that
			// carry a sabotage.
			using( new UnityProfileScope( "Player::AI_doBlackMarketSabotage" ) )
			{

				// Must be Win Eligible
				if( !isWinEligible() )
				{
					return;
				}

				// Limited Random
				if( gameServer().random().Next( infos().personality( getPersonality() ).miBlackMarketRoll ) != 0 )
				{
					return;
				}

				// Not on the last day
				if( gameServer().isLastDay() )
				{
					return;
				}

				if( !canBlackMarket() )
				{
					return;
				}

				// Require L2 HQ
				if( getHQLevelInt() < 2 )
				{
					return;
				}

				// Nearest to endgame, and definitely in endgame
				if( getHQLevelInt() < gameServer().getHQLevels() / ( int )gameServer().getNumPlayers() )
				{
					// Reached when the HQ level is below getHQLevels() divided by player count.
					// For example, 8 / 4 = 2, so level 2 or higher is required.
					return;
				}

				// don't use it if they still have claims
				if( getClaims() > 0 )
				{
					return;
				}

				// If threatened with a majority buyout, never use the black market (trying to save up for the buyout)
				if( AI_vulnerableMajorityBuyout() )
				{
					return;
				}


				BlackMarketType eUse = BlackMarketType.NONE;
				int iValue = 0;
				for( BlackMarketType eBlackMarket = 0; eBlackMarket < infos().blackMarketsNum(); eBlackMarket++ )
				{
					if( !canBlackMarket( eBlackMarket ) ||
						infos().blackMarket( eBlackMarket ).meSabotage == SabotageType.NONE )
					{
						continue;
					}

					if( !AI_fundResources( getBlackMarketCost( eBlackMarket ), 50, true, true ) )
					{
						continue;
					}

					int iBlackMarketValue = AI_blackMarketValue( eBlackMarket );
					iBlackMarketValue += gameServer().random().Next( 2000 );
					iBlackMarketValue -= getBlackMarketCost( eBlackMarket );

					if( iBlackMarketValue > iValue )
					{
						eUse = eBlackMarket;
						iValue = iBlackMarketValue;
					}
				}

				if( eUse != BlackMarketType.NONE )
				{
					AI_fundResources( getBlackMarketCost( eUse ), 50, true, false );
					blackMarket( eUse );

					if( AI_LOGGING )
					{
						UnityEngine.Debug.Log( "@@@Black Market Sabotage " + infos().blackMarket( eUse ).meName.TEXT() );
					}
				}
			}
		}

		// Defend
		protected virtual void AI_doBlackMarketDefend()
		{
			// Picks this player's single most valuable construction or building and tries to buy a
			// defensive sabotage for its tile.
			using( new UnityProfileScope( "Player::AI_doBlackMarketDefend" ) )
			{

				// Limited Random
				if( gameServer().random().Next( infos().personality( getPersonality() ).miBlackMarketRoll ) != 0 )
				{
					return;
				}

				if( !canBlackMarket() )
				{
					return;
				}

				// Require L2 HQ
				if( getHQLevelInt() < 2 )
				{
					return;
				}

				// If threatened with a majority buyout, never use the black market (trying to save up for the buyout)
				if( AI_vulnerableMajorityBuyout() )
				{
					return;
				}
				// Find most-needed defended tile
				TileServer pTileDefend = null;
				// Only sites worth more than 100 are considered. Because buildings are scanned
				// after constructions with a strict comparison, a building must beat the best
				// construction to replace it.
				int iValueDefend = 100;

				// constructions
				for( int i = 0; i < getNumConstructions(); i++ )
				{
					ConstructionServer pConstruction = gameServer().constructionServer( getConstructionList()[i] );
					TileServer pTile = pConstruction.tileServer();

					if( !pTile.isOwnerReal() )
					{
						continue;
					}

					// Connections for an unfinished construction are counted from the tile, since
					// no building exists yet to report them.
					int iConstructionValue = AI_buildingValueTotal(
						// type
						pConstruction.getType(),
						// tile
						pTile,
						// player
						getPlayer(),
						// connections
						pTile.countConnections( pConstruction.getType(), getPlayer(), true, false ),
						// order
						true,
						// ignore temp
						false,
						// new
						false,
						// no expenses
						false );

					if( iConstructionValue <= iValueDefend )
					{
						continue;
					}

					pTileDefend = pTile;
					iValueDefend = iConstructionValue;
				}

				// buildings
				for( int i = 0; i < getNumBuildings(); i++ )
				{
					BuildingServer pBuilding = gameServer().buildingServer( getBuildingList()[i] );
					TileServer pTile = pBuilding.tileServer();

					if( !pTile.isOwnerReal() )
					{
						continue;
					}

					int iBuildingValue = AI_buildingValueTotal(
						// type
						pBuilding.getType(),
						// tile
						pTile,
						// player
						getPlayer(),
						// connections
						pBuilding.getConnections(),
						// order
						true,
						// ignore temp
						false,
						// new
						false,
						// no expenses
						false );

					if( iBuildingValue <= iValueDefend )
					{
						continue;
					}

					pTileDefend = pTile;
					iValueDefend = iBuildingValue;
				}

				if( pTileDefend != null )
				{
					AI_doBlackMarketDefendTile( pTileDefend, iValueDefend );
				}
			}
		}

		/// <summary>
		/// Entry point for defending one given tile. Humans, subsidiaries and tiles whose owner
		/// check fails are skipped, and the tile is valued the same way AI_doBlackMarketDefend
		/// values buildings.
		/// </summary>
		public virtual void AI_doBlackMarketDefendBuilding( TileServer pTile )
		{
			// Human
			if( isHuman() )
			{
				return;
			}

			// Subsidiary
			if( isSubsidiary() )
			{
				return;
			}

			if( !pTile.isOwnerReal() )
			{
				return;
			}

			// Building
			BuildingServer pBuilding = pTile.buildingServer();

			AI_doBlackMarketDefendTile( pTile, AI_buildingValueTotal( pBuilding.getType(), pTile, getPlayer(), pBuilding.getConnections(), true, false, false, false ) );
		}

		/// <summary>
		/// Among affordable defensive sabotages usable on this tile, the AI scores each as item
		/// value plus the building's value minus half its cost. Only a positive score is bought.
		/// Funding, purchase and applying the sabotage to the tile happen in that order.
		/// </summary>
		protected virtual void AI_doBlackMarketDefendTile( TileServer pTile, int iBestBuildingValue )
		{
			BlackMarketType eBest = BlackMarketType.NONE;
			int iBestValue = 0;
			for( BlackMarketType eBlackMarket = 0; eBlackMarket < infos().blackMarketsNum(); eBlackMarket++ )
			{
				if( !canBlackMarket( eBlackMarket ) )
				{
					continue;
				}

				SabotageType eSabotage = infos().blackMarket( eBlackMarket ).meSabotage;

				if( eSabotage == SabotageType.NONE || !infos().sabotage( eSabotage ).mbDefendSabotage || !canSabotageTile( pTile, eSabotage ) )
				{
					continue;
				}

				if( !AI_fundResources( getBlackMarketCost( eBlackMarket ), 25, true, true ) )
				{
					continue;
				}

				int iBlackMarketValue = AI_blackMarketValue( eBlackMarket );
				iBlackMarketValue += iBestBuildingValue;
				iBlackMarketValue -= getBlackMarketCost( eBlackMarket ) / 2;

				if( iBlackMarketValue > iBestValue )
				{
					eBest = eBlackMarket;
					iBestValue = iBlackMarketValue;
				}
			}

			if( eBest != BlackMarketType.NONE )
			{
				AI_fundResources( getBlackMarketCost( eBest ), 25, true, false );
				blackMarket( eBest );
				sabotage( pTile, infos().blackMarket( eBest ).meSabotage );

				if( AI_LOGGING )
				{
					UnityEngine.Debug.Log( "@@@Black Market Defend " + infos().blackMarket( eBest ).meName.TEXT() + ": (" + pTile.getX() + ", " + pTile.getY() + ") [" + getRealName() + "]" );
				}
			}
		}

		// Attack
		protected virtual void AI_doBlackMarketAttack()
		{
			// Needs win eligibility, a personality roll, HQ level 3 and no buyout risk. It then
			// finds one enemy building to hit and the best attack item for it.
			using( new UnityProfileScope( "Player::AI_doBlackMarketAttack" ) )
			{

				// Must be Win Eligible
				if( !isWinEligible() )
				{
					return;
				}

				// Limited Random
				if( gameServer().random().Next( infos().personality( getPersonality() ).miBlackMarketRoll ) != 0 )
				{
					return;
				}

				if( !canBlackMarket() )
				{
					return;
				}

				// Require L3 HQ
				if( getHQLevelInt() < 3 )
				{
					return;
				}

				// If threatened with a majority buyout, never use the black market (trying to save up for the buyout)
				if( AI_vulnerableMajorityBuyout() )
				{
					return;
				}

				// Find best single building sabotage (invites AI randomness)
				TileServer pTileAttack = null;
				// A target must score above 200 after adjustment and randomization, or no attack
				// happens.
				int iValueAttack = 200;

				for( PlayerType ePlayer = 0; ePlayer < gameServer().getNumPlayers(); ePlayer++ )
				{
					// Ignore the sabotage if we are in the same team as the target player OR not Win Eligble)
					PlayerServer pPlayer = gameServer().playerServer( ePlayer );
					// Same-team players and players who are not win-eligible are never targeted.
					if( !pPlayer.isWinEligible() || pPlayer.getTeam() == getTeam() )
					{
						continue;
					}

					for( int i = 0; i < pPlayer.getNumBuildings(); i++ )
					{
						BuildingServer pBuilding = gameServer().buildingServer( pPlayer.getBuildingList()[i] );
						TileServer pTile = pBuilding.tileServer();

						// Buildings already frozen, halved, overloaded or closed to this team are
						// skipped. A target also needs a calculateOpenCount(60, team) result of at
						// least 40.
						if( pTile.isOwnerReal() && // tile type
							!pBuilding.isFrozen() && !pBuilding.isHalf() &&
							!pBuilding.isOverload() && !pBuilding.isClosed( getTeam() ) && // open
							pBuilding.calculateOpenCount( 60, getTeam() ) >= 40 )
						{
							// base off the "sell value"
							int iBuildingValue = AI_buildingValueTotal( pBuilding.getType(), pTile, pPlayer.getPlayer(), pBuilding.getConnections(), true, false, false, false );

							if( iBuildingValue <= 0 )
							{
								continue;
							}

							// Scales the value by the target's shares and sabotage history, and by
							// handicap and rules modifiers when the target is human.
							AI_adjustHostileSabotageValue( ref iBuildingValue, pPlayer );

							// AI variation
							iBuildingValue *= 75 + gameServer().random().Next( 50 );
							iBuildingValue /= 100;

							// must be better than the best
							if( iBuildingValue <= iValueAttack )
							{
								continue;
							}

							pTileAttack = pTile;
							iValueAttack = iBuildingValue;
						}
					}
				}

				if( pTileAttack != null )
				{
					// Find best attack
					BlackMarketType eBest = BlackMarketType.NONE;
					int iBestValue = 0;
					for( BlackMarketType eBlackMarket = 0; eBlackMarket < infos().blackMarketsNum(); eBlackMarket++ )
					{
						if( !canBlackMarket( eBlackMarket ) )
						{
							continue;
						}

						SabotageType eSabotage = infos().blackMarket( eBlackMarket ).meSabotage;
						// Only items whose sabotage freezes, halves, damages or takes over a
						// building are used, and only if it can be applied to the chosen tile.
						if( eSabotage == SabotageType.NONE ||
							!( infos().sabotage( eSabotage ).mbFreezeBuilding || infos().sabotage( eSabotage ).mbHalfBuilding ||
							infos().sabotage( eSabotage ).miDamageBuilding > 0 || infos().sabotage( eSabotage ).miTakeoverTime > 0 ) ||
							!canSabotageTile( pTileAttack, eSabotage ) )
						{
							continue;
						}

						if( !AI_fundResources( getBlackMarketCost( eBlackMarket ), 50, true, true ) )
						{
							continue;
						}

						int iBlackMarketValue = AI_blackMarketValue( eBlackMarket );
						// Attack items get the same 75% to 124% randomization, then their cost is
						// subtracted; the result must be positive to be chosen.
						iBlackMarketValue *= 75 + gameServer().random().Next( 50 );
						iBlackMarketValue /= 100;
						iBlackMarketValue -= getBlackMarketCost( eBlackMarket );

						if( iBlackMarketValue > iBestValue )
						{
							eBest = eBlackMarket;
							iBestValue = iBlackMarketValue;
						}
					}

					if( eBest != BlackMarketType.NONE )
					{
						AI_fundResources( getBlackMarketCost( eBest ), 50, true, false );
						blackMarket( eBest );
						sabotage( pTileAttack, infos().blackMarket( eBest ).meSabotage );

						if( AI_LOGGING )
						{
							UnityEngine.Debug.Log( "@@@Black Market Attack " + infos().blackMarket( eBest ).meName.TEXT() + ": (" + pTileAttack.getX() + ", " + pTileAttack.getY() + ") [" + getRealName() + "]" );
						}
					}
				}
			}
		}


		/// <summary>
		/// Returns a per-turn value for the order type of the building's class, or 0 when the class
		/// has no order type.
		/// </summary>
		protected virtual int AI_buildingValueOrders( BuildingType eBuilding, PlayerType ePlayer, TileServer pTile )
		{
			PlayerServer pPlayer = gameServer().playerServer( ePlayer );

			OrderType eOrderType = infos().buildingClass( infos().building( eBuilding ).meClass ).meOrderType;
			if( eOrderType != OrderType.NONE )
			{
				int iValue = 0;

				switch( eOrderType )
				{
					case OrderType.PATENT:
						iValue += gameServer().countPatentsAvailable() * 20;
						break;
					case OrderType.RESEARCH:
						iValue += ( pPlayer.getNumBuildings() + pPlayer.getHQLevelInt() ) * 10;
						break;
					case OrderType.HACK:
						iValue += gameServer().marketServer().getHighestWholePrice() / 2;
						break;
					case OrderType.LAUNCH:
						// Launch profit is divided by the turns an order takes, which makes it a
						// per-turn figure already; this is why launch skips the rate scaling
						// below.
						iValue += pPlayer.getBestLaunchProfit() / pPlayer.getOrderTurns( OrderType.LAUNCH, infos().Globals.LAUNCH_TIME, pTile );
						break;
				}

				// Set a price per turn for each order (easier and more equitable for AIs to base their starting orders off of)
				if( eOrderType != OrderType.LAUNCH )
				{
					// Other order types scale by order rate / 10. For example, a base of 100 at
					// rate 30 gives 300.
					iValue *= pPlayer.getOrderRate( eOrderType, pTile );
					iValue /= 10;
				}

				return iValue;
			}

			return 0;
		}

		protected virtual int AI_buildingValueTotal( BuildingType eBuilding, TileServer pTile, PlayerType ePlayer, int iConnections, bool bOrder, bool bIgnoreTemp, bool bNew, bool bNoExpenses )
		{
			int iValueTotal = 0;

			if( bOrder )
			{
				iValueTotal += AI_buildingValueOrders( eBuilding, ePlayer, pTile );
			}

			// Revenue is calculated with all three percentage arguments at 100; order value is
			// added only when bOrder is set.
			iValueTotal += gameServer().calculateRevenue( eBuilding, pTile, ePlayer, iConnections, bIgnoreTemp, bNew, 100, 100, 100, bNoExpenses );

			return iValueTotal;
		}

		protected virtual int AI_buildingValueTotal( BuildingServer pBuilding, bool bIgnoreTemp )
		{
			// Uses the building's own owner and connections, and includes order value only when
			// the building is worked.
			return AI_buildingValueTotal( pBuilding.getType(), pBuilding.tileServer(), pBuilding.getOwner(),
				pBuilding.getConnections(), pBuilding.isWorked(), bIgnoreTemp, false, false );
		}

		/// <summary>
		/// Requires a claimed tile, then counts adjacent tiles with the same owner. A count of 0
		/// returns false; 1 or more than 2 returns true.
		/// </summary>
		protected virtual bool AI_validSabotageLine( TileClient pTile )
		{
			if( !pTile.isClaimed() )
			{
				return false;
			}

			int iConnectionCount = 0;

			// count all connections
			for( DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.DIRECTION_NUM; eDirection++ )
			{
				TileClient pTileAdjacent = gameServer().mapServer().tileClientAdjacent( pTile, eDirection );
				if( pTileAdjacent != null && pTileAdjacent.getOwner() == pTile.getOwner() )
				{
					iConnectionCount++;
				}
			}

			// Spurs
			if( iConnectionCount == 1 || iConnectionCount > 2 )
			{
				return true;
			}

			// 2
			if( iConnectionCount == 2 )
			{
				// Straight line
				for( DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.DIRECTION_NUM; eDirection++ )
				{
					TileClient pTileAdjacent = gameServer().mapServer().tileClientAdjacent( pTile, eDirection );
					if( pTileAdjacent != null && pTileAdjacent.getOwner() == pTile.getOwner() )
					{
						// With exactly two same-owner neighbours, the result is true only if, for
						// one of them, the direction offset by 5 or by 1 (mod DIRECTION_NUM) also
						// holds a same-owner tile.
						TileClient pTileAdjacentDiagonal = gameServer().mapServer().tileClientAdjacent( pTile, ( DirectionType )( ( ( int )eDirection + 5 ) % ( int )DirectionType.DIRECTION_NUM ) );
						if( pTileAdjacentDiagonal != null && pTileAdjacentDiagonal.getOwner() == pTile.getOwner() )
						{
							return true;
						}

						pTileAdjacentDiagonal = gameServer().mapServer().tileClientAdjacent( pTile, ( DirectionType )( ( ( int )eDirection + 1 ) % ( int )DirectionType.DIRECTION_NUM ) );
						if( pTileAdjacentDiagonal != null && pTileAdjacentDiagonal.getOwner() == pTile.getOwner() )
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Example outside Seven Sols: with 10 initial shares, a target owning 10 keeps the value
		/// (x20/20) and one owning 0 halves it. Then x20/(10 + times sabotaged) doubles a
		/// never-sabotaged target and leaves one sabotaged 10 times unchanged.
		/// </summary>
		protected virtual void AI_adjustHostileSabotageValue( ref int iValue, PlayerServer pTargetPlayer )
		{
			if( gameServer().isSevenSols() )
			{
				// Seven Sols uses colony shares instead: 10 shares owned leaves the value
				// unchanged and 0 halves it.
				iValue = iValue * ( 10 + pTargetPlayer.getColonySharesOwned() );
				iValue = iValue / 20;
			}
			else
			{
				iValue = iValue * ( gameServer().getInitialShares() + pTargetPlayer.countTotalSharesOwned() );
				iValue = iValue / ( gameServer().getInitialShares() + gameServer().getInitialShares() );
			}

			iValue = iValue * 20;
			iValue = iValue / ( 10 + pTargetPlayer.getSabotagedCount() );

			if( pTargetPlayer.isHuman() )
			{
				// For human targets, the handicap and rules-set modifiers each apply as a percent
				// offset floored at 0, so -100 or lower removes the value entirely.
				iValue = iValue * Math.Max( 0, infos().handicap( pTargetPlayer.getHandicap() ).miAISabotageModifier + 100 );
				iValue = iValue / 100;

				iValue = iValue * Math.Max( 0, infos().rulesSet( gameServer().getRulesSet() ).miAISabotageModifier + 100 );
				iValue = iValue / 100;
			}
		}
	}

}
