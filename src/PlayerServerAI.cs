/*
 * Drives a computer-controlled player on the server. AI_doTurn runs scanning and founding first;
 * once the player has an HQ it rebuilds resource rates and then calls the upgrade, construction,
 * market, stock, debt, auction, black market, switch-off and scrapping steps in a fixed order. The
 * stock methods walk a ladder of checks and mostly stop after the first purchase, ranking
 * candidates with a trial AI_fundResources call plus random jitter and then calling it again for
 * the winner before buying. maiResourceRate, rebuilt by AI_updateRates, is shared by the rate,
 * life-support, save and construction helpers. The construction helpers score (tile, building)
 * pairs through AI_bestConstruct and build through AI_constructFund, while the value helpers give
 * AI_doAuction its money figures.
 */
namespace Offworld.GameCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Offworld.SystemCore;

    // Player AI for server private functions
    public partial class PlayerServer : PlayerClient
	{
        /// <summary>
        /// Makes at most one share purchase or buyout per call and returns as soon as one goes
        /// through. The checks run in priority order: defending its own majority, defending
        /// teammates, buying back its own stock, then attacking rivals, then bargain and subsidiary
        /// shares. In the ranked sections each candidate is first tested with AI_fundResources
        /// using a fourth argument of true. The winner is then funded again with that argument
        /// false just before the purchase.
        /// </summary>
        protected virtual void AI_doStockPlayers()
        {
            // The using block times the whole decision under this label, and every early return
            // below still closes the scope.
            using (new UnityProfileScope("Player::AI_doStockPlayers"))
            {
                // At HQ level 1 nothing is bought, not even the defensive buyback that follows.
                if (getHQLevelInt() == 1)
                {
                    // Save up for upgrade
                    return;
                }

                // The defensive buyback sits before every random gate, so from HQ level 2 on a
                // vulnerable majority is answered on any call where funding succeeds.
                if (canBuyShares(getPlayer(), false) && AI_vulnerableMajorityBuyout())
                {
                    int iBuySharePrice = getBuySharePrice(getPlayer());
                    // The seventh argument is true and the last names itself. If funding fails the
                    // method does not return and goes on to the remaining checks.
                    if (AI_fundResources(iBuySharePrice, 1, false, false, null, null, true, getPlayer()))
                    {
                        buyShares(getPlayer());
                        return;
                    }
                }

                if (getHQLevelInt() == 2 && getClaims() > 0)
                {
                    // Save up for upgrade
                    return;
                }
                else if (gameServer().random().Next(infos().handicap(gameServer().getHumanHandicap()).miAIStockRoll) != 0)
                {
                    // Only a zero draw lets the method go on, so a larger miAIStockRoll from the
                    // human handicap makes stock moves rarer.
                    return;
                }
                else if (calculateCashResourceValue() < gameServer().random().Next(infos().personality(getPersonality()).miStockThreshold) && (gameServer().random().Next(10)) != 0)
                {
                    // This return happens when cash-plus-resource value is under a random draw
                    // below the personality's miStockThreshold. A zero draw from Next(10) still
                    // lets the method continue despite the low value.
                    return;
                }

                if (gameServer().isTeamGame())
                {
                    // Defends each living teammate whose majority is vulnerable. It pays for the
                    // teammate's shares from its own funds, naming the teammate as the last
                    // argument.
                    foreach(PlayerServer playerServer in getAliveTeammatesAll())
                    {
                        if (playerServer != this)
                        {
                            if (canBuyShares(playerServer.getPlayer(), false) && playerServer.AI_vulnerableMajorityBuyout())
                            {
                                int iBuySharePrice = getBuySharePrice(playerServer.getPlayer());
                                if (AI_fundResources(iBuySharePrice, 1, false, false, null, null, true, playerServer.getPlayer()))
                                {
                                    buyShares(playerServer.getPlayer());
                                    return;
                                }
                            }
                        }
                    }
                }

                // At HQ level 2 the method ends here, so at that level the defensive buys above
                // are the only moves it makes.
                if (getHQLevelInt() == 2)
                {
                    return;
                }

                // Buys its own shares while it lacks a majority and rivals hold more than its
                // count minus three, floored at zero. For example, with 5 own shares, rivals need
                // 3 or more. This call uses multiplier 10 and no target player.
                if (canBuyShares(getPlayer(), false) && countOwnSharesOwned() < gameServer().getMajorityShares() && getSharesBoughtRivals() > Math.Max(0, countOwnSharesOwned() - 3))
                {
                    int iBuySharePrice = getBuySharePrice(getPlayer());
                    if (AI_fundResources(iBuySharePrice, 10, false, false, null, null, false))
                    {
                        buyShares(getPlayer());
                        return;
                    }
                }

                // First attack: among living players on other teams, it looks for one whose
                // majority it can pass with the shares still available. It picks the lowest share
                // price after jitter.
                if (isWinEligible())
                {
                    PlayerType eBestOwn = PlayerType.NONE;
                    bool bBestOwn = false;
                    int iBestOwnPrice = int.MaxValue;

                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAliveAll())
                    {
                        if (playerServer.getTeam() != getTeam())
                        {
                            if (canBuyShares(playerServer.getPlayer(), false))
                            {
                                // Shares needed to go one past the majority after subtracting that
                                // player's getSharesBoughtRivals count. For example, majority 5
                                // with 3 held gives 3. Zero or less skips the player.
                                int iStockValueNeeded = gameServer().getMajorityShares() + 1 - playerServer.getSharesBoughtRivals();
                                if (iStockValueNeeded > 0)
                                {
                                    // The player is skipped unless at least that many shares are
                                    // still available to buy.
                                    if (iStockValueNeeded <= playerServer.getSharesAvailable())
                                    {
                                        // Funding is tested for the cost of every needed share at
                                        // the current buy price, even though the commit below buys
                                        // one share per call.
                                        int iAmount = getBuySharePrice(playerServer.getPlayer()) * iStockValueNeeded;

                                        // When more than one share is needed, the third argument
                                        // is true and the seventh false; for a single share it is
                                        // the reverse. The chosen flag is kept so that the
                                        // committing call repeats it.
                                        bool bMayBreak = (iStockValueNeeded > 1);

                                        if (AI_fundResources(iAmount, 1, bMayBreak, true, null, null, !bMayBreak, playerServer.getPlayer()))
                                        {
                                            int iSharePrice = playerServer.getSharePrice();
                                            // The random jitter added to the share price spreads
                                            // the choice among similarly priced rivals, and the
                                            // lowest total wins.
                                            iSharePrice += gameServer().random().Next(100);
                                            if (iSharePrice < iBestOwnPrice)
                                            {
                                                eBestOwn = playerServer.getPlayer();
                                                bBestOwn = bMayBreak;
                                                iBestOwnPrice = iSharePrice;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (eBestOwn != PlayerType.NONE)
                    {
                        // Funds a single share of the winner, repeating the flag that was stored
                        // with it, then buys that one share.
                        AI_fundResources(getBuySharePrice(eBestOwn), 1, bBestOwn, false, null, null, !bBestOwn, eBestOwn);
                        buyShares(eBestOwn);
                        return;
                    }
                }

                // Second attack, run only when isHumanTeam is false. It considers rival-team
                // players for whom canOnlyBuyout holds and whose total buyout price can be funded,
                // and it takes the one with the highest jittered stock value.
                if (isWinEligible() && !isHumanTeam())
                {
                    PlayerType eBestBreak = PlayerType.NONE;
                    int iBestBreak = 0;

                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAliveAll())
                    {
                        if (playerServer.getTeam() != getTeam())
                        {
                            if (canBuyout(playerServer.getPlayer(), false))
                            {
                                if (canOnlyBuyout(playerServer.getPlayer()))
                                {
                                    if (AI_fundResources(getTotalBuyoutPrice(playerServer.getPlayer()), 1, false, true, null, null, true, playerServer.getPlayer()))
                                    {
                                        int iStockValue = playerServer.calculateTotalStockValue(0);
                                        // The stock value is scaled by a random 100 to 149
                                        // percent, multiplying before dividing. For example, 2000
                                        // with a draw of 25 becomes 2000*125/100 = 2500.
                                        iStockValue *= 100 + gameServer().random().Next(50);
                                        iStockValue /= 100;
                                        if (iStockValue > iBestBreak)
                                        {
                                            eBestBreak = playerServer.getPlayer();
                                            iBestBreak = iStockValue;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (eBestBreak != PlayerType.NONE)
                    {
                        // Funds the total buyout price again, with the fourth argument false,
                        // before calling buyout on the winner.
                        AI_fundResources(getTotalBuyoutPrice(eBestBreak), 1, false, false, null, null, true, eBestBreak);
                        buyout(eBestBreak);
                        return;
                    }
                }

                // Third attack uses the same ranking as the second, but over rival-team players
                // for whom canOnlyBuyout is false. It has no human-team check, and its trial
                // funding call uses multiplier 10.
                if (isWinEligible())
                {
                    PlayerType eBestBuyout = PlayerType.NONE;
                    int iBestBuyout = 0;
                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAliveAll())
                    {
                        if (playerServer.getTeam() != getTeam())
                        {
                            if (canBuyout(playerServer.getPlayer(), false))
                            {
                                if (!canOnlyBuyout(playerServer.getPlayer()))
                                {
                                    // Ranks rivals on whether their whole buyout price could be
                                    // funded, but the commit below buys a single share of the
                                    // winner rather than calling buyout.
                                    if (AI_fundResources(getTotalBuyoutPrice(playerServer.getPlayer()), 10, true, true, null, null, false))
                                    {
                                        int iStockValue = playerServer.calculateTotalStockValue(0);
                                        iStockValue *= 100 + gameServer().random().Next(50);
                                        iStockValue /= 100;
                                        if (iStockValue > iBestBuyout)
                                        {
                                            eBestBuyout = playerServer.getPlayer();
                                            iBestBuyout = iStockValue;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (eBestBuyout != PlayerType.NONE)
                    {
                        // The funding call uses one share's buy price with the same multiplier 10
                        // used in ranking.
                        AI_fundResources(getBuySharePrice(eBestBuyout), 10, true, false, null, null, false);
                        buyShares(eBestBuyout);
                        return;
                    }
                }

                // Any claim still held ends the call here, before every remaining purchase.
                if (getClaims() > 0)
                {
                    return;
                }

                // Buys its own stock while rivals hold at least half its own count,
                // integer-halved. For example, 7 own shares gives 3, so 3 rival-held shares
                // trigger it.
                if (canBuyShares(getPlayer(), false) && getSharesBoughtRivals() >= (countOwnSharesOwned() / 2))
                {
                    if (AI_fundResources(getBuySharePrice(getPlayer()), 10, true, false, null, null, false))
                    {
                        buyShares(getPlayer());
                        return;
                    }
                }

                // Fourth attack walks getPlayerServerAll instead of the alive list and has no team
                // test, excluding only itself and subsidiaries. It chooses the cheapest jittered
                // share among the players that qualify.
                if (isWinEligible())
                {
                    PlayerType eBestShareBuyout = PlayerType.NONE;
                    bool bBestShareBuyout = false;
                    int iBestShareBuyoutPrice = int.MaxValue;

                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                    {
                        if (playerServer != this)
                        {
                            if (!playerServer.isSubsidiary())
                            {
                                if (canBuyShares(playerServer.getPlayer(), false))
                                {
                                    int iInterestRate = 0;
                                    int iMultiplier = 0;
                                    int iMedianRevenue = 0;
                                    // The ref outputs are filled by the call but not read here;
                                    // only the returned bond type is used.
                                    BondType eBond = playerServer.calculateBondRating(playerServer.getDebt(), 0, ref iInterestRate, ref iMultiplier, ref iMedianRevenue, true);
                                    // Only players whose bond rating equals the last bond index,
                                    // bondsNum() minus one, are candidates.
                                    if (eBond == infos().bondsNum() - 1)
                                    {
                                        // The flag is true when the target already holds at least
                                        // a majority of its own shares. The commit call repeats it
                                        // for the chosen player.
                                        bool bMayBreak = (playerServer.countOwnSharesOwned() >= gameServer().getMajorityShares());
                                        if (AI_fundResources(getBuySharePrice(playerServer.getPlayer()), 20, bMayBreak, true, null, null, false, playerServer.getPlayer()))
                                        {
                                            int iSharePrice = playerServer.getSharePrice();
                                            iSharePrice += gameServer().random().Next(100);
                                            if (iSharePrice < iBestShareBuyoutPrice)
                                            {
                                                eBestShareBuyout = playerServer.getPlayer();
                                                bBestShareBuyout = bMayBreak;
                                                iBestShareBuyoutPrice = iSharePrice;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (eBestShareBuyout != PlayerType.NONE)
                    {
                        AI_fundResources(getBuySharePrice(eBestShareBuyout), 20, bBestShareBuyout, false, null, null, false, eBestShareBuyout);
                        buyShares(eBestShareBuyout);
                        return;
                    }
                }

                // HQ level 3 ends the call here, so only levels above 3 reach the remaining buys.
                if (getHQLevelInt() == 3)
                {
                    return;
                }

                // See if we can score with our own stock
                if (canBuyShares(getPlayer(), false))
                {
                    // With more than three times the share price in cash, it buys its own share
                    // outright without any funding call.
                    if ((getMoney(false) / 3) > getBuySharePrice(getPlayer()))
                    {
                        buyShares(getPlayer());
                        return;
                    }
                    else if (countOwnSharesOwned() < gameServer().getMajorityShares())
                    {
                        // When below a majority it tries to fund one share and returns either way.
                        // The checks after this branch therefore run only once it holds a
                        // majority.
                        if (AI_fundResources(getBuySharePrice(getPlayer()), 10, true, false, null, null, false))
                        {
                            buyShares(getPlayer());
                        }
                        return;
                    }
                    else if (getSharesBoughtRivals() > (countOwnSharesOwned() - gameServer().getMajorityShares()) && AI_fundResources(getBuySharePrice(getPlayer()), 10, true, false, null, null, false))
                    {
                        // At or above the majority, it buys again while rivals hold more than its
                        // surplus over the majority. For example, majority 5, own 7 and rivals 3
                        // gives 3 > 2.
                        buyShares(getPlayer());
                        return;
                    }

                    // Totals the shares it holds in every other player. It buys its own stock
                    // while its own count does not exceed that total.
                    int iOtherSharesOwned = 0;
                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                    {
                        if (playerServer != this)
                        {
                            iOtherSharesOwned += getSharesOwned(playerServer.getPlayer());
                        }
                    }
                    if (countOwnSharesOwned() <= iOtherSharesOwned && AI_fundResources(getBuySharePrice(getPlayer()), 10, true, false, null, null, false))
                    {
                        buyShares(getPlayer());
                        return;
                    }
                }

                if (isWinEligible())
                {
                    // With a target from AI_getBestBuyoutTarget, a passing check with true acts at
                    // once; otherwise it funds the buyout or share price first.
                    PlayerType eBestOtherMajorityEnemy = AI_getBestBuyoutTarget(3, 50);
                    if (eBestOtherMajorityEnemy != PlayerType.NONE)
                    {
                        if (canOnlyBuyout(eBestOtherMajorityEnemy))
                        {
                            if (canBuyout(eBestOtherMajorityEnemy, true))
                            {
                                buyout(eBestOtherMajorityEnemy);
                                return;
                            }
                            else if (AI_fundResources(getTotalBuyoutPrice(eBestOtherMajorityEnemy), 1, false, false, null, null, true, eBestOtherMajorityEnemy))
                            {
                                buyout(eBestOtherMajorityEnemy);
                                return;
                            }
                        }
                        else
                        {
                            if (canBuyShares(eBestOtherMajorityEnemy, true))
                            {
                                buyShares(eBestOtherMajorityEnemy);
                                return;
                            }
                            else if (AI_fundResources(getBuySharePrice(eBestOtherMajorityEnemy), 10, true, false, null, null, false))
                            {
                                buyShares(eBestOtherMajorityEnemy);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // With no target, it buys the cheapest jittered share of any
                        // non-subsidiary that costs less than half its cash. No funding call is
                        // made.
                        PlayerType eBuyBest = PlayerType.NONE;
                        int iBuyBestPrice = int.MaxValue;
                        foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                        {
                            if (playerServer != this)
                            {
                                if (!playerServer.isSubsidiary())
                                {
                                    if (canBuyShares(playerServer.getPlayer(), true) && (getMoney(false) / 2) > getBuySharePrice(playerServer.getPlayer()))
                                    {
                                        int iSharePrice = playerServer.getSharePrice();
                                        iSharePrice += gameServer().random().Next(100);
                                        if (iSharePrice < iBuyBestPrice)
                                        {
                                            eBuyBest = playerServer.getPlayer();
                                            iBuyBestPrice = iSharePrice;
                                        }
                                    }
                                }
                            }
                        }
                        if (eBuyBest != PlayerType.NONE)
                        {
                            buyShares(eBuyBest);
                            return;
                        }
                        else
                        {
                            // Next it repeats the cheapest-share search, this time gated on a
                            // trial funding call with multiplier 40, and funds the winner again
                            // before buying.
                            PlayerType eBestPickUp = PlayerType.NONE;
                            {
                                int iBestPrice = int.MaxValue;
                                foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                                {
                                    if (playerServer != this)
                                    {
                                        if (!playerServer.isSubsidiary())
                                        {
                                            if (canBuyShares(playerServer.getPlayer(), false) && AI_fundResources(getBuySharePrice(playerServer.getPlayer()), 40, true, true, null, null, false))
                                            {
                                                int iSharePrice = playerServer.getSharePrice();
                                                iSharePrice += gameServer().random().Next(100);
                                                if (iSharePrice < iBestPrice)
                                                {
                                                    eBestPickUp = playerServer.getPlayer();
                                                    iBestPrice = iSharePrice;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (eBestPickUp != PlayerType.NONE)
                            {
                                AI_fundResources(getBuySharePrice(eBestPickUp), 40, true, false, null, null, false);
                                buyShares(eBestPickUp);
                                return;
                            }
                            else
                            {
                                // Last resort is subsidiaries. A share qualifies only if its price
                                // is under 200 times the dividend paid on that subsidiary's cash;
                                // for example, a dividend of 5 allows prices under 1000. The
                                // highest dividend plus a 0 to 9 jitter wins.
                                PlayerType eBestSubsidiary = PlayerType.NONE;
                                {
                                    int iBestReward = 0;

                                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                                    {
                                        if (playerServer != this)
                                        {
                                            if (playerServer.isSubsidiary())
                                            {
                                                if (canBuyShares(playerServer.getPlayer(), false))
                                                {
                                                    int iSharePrice = getBuySharePrice(playerServer.getPlayer());
                                                    int iReward = playerServer.getDividend(playerServer.getMoney(false));

                                                    if (iSharePrice < (iReward * 200))
                                                    {
                                                        if (AI_fundResources(iSharePrice, 60, true, true, null, null, false))
                                                        {
                                                            int iRewardValue = iReward;
                                                            iRewardValue += gameServer().random().Next(10);
                                                            if (iRewardValue > iBestReward)
                                                            {
                                                                eBestSubsidiary = playerServer.getPlayer();
                                                                iBestReward = iRewardValue;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                if (eBestSubsidiary != PlayerType.NONE)
                                {
                                    AI_fundResources(getBuySharePrice(eBestSubsidiary), 60, true, false, null, null, false);
                                    buyShares(eBestSubsidiary);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Colony version of the stock ladder. It applies the same gates, except that any HQ level
        /// below 2 stops it. It may then buy a colony module when labor or population runs short,
        /// at HQ 3 and up a module when colony shares are at risk, and at HQ 4 and up colony
        /// shares. The colony-share purchases at the end do not return, so both can happen in one
        /// call.
        /// </summary>
        protected virtual void AI_doStockSevenSolsColony()
        {
            using (new UnityProfileScope("Player::AI_doStockColony"))
            {
                if (getHQLevelInt() < 2)
                {
                    // Save up for upgrade
                    return;
                }

                if (getHQLevelInt() == 2 && getClaims() > 0)
                {
                    // Save up for upgrade
                    return;
                }
                else if (gameServer().random().Next(infos().handicap(gameServer().getHumanHandicap()).miAIStockRoll) != 0)
                {
                    return;
                }
                else if (calculateCashResourceValue() < gameServer().random().Next(infos().personality(getPersonality()).miStockThreshold)
                    && gameServer().random().Next(gameServer().isLastDay() ? 5 : 20) != 0)
                {
                    // Reached when value is under the draw and the escape roll misses. The escape
                    // chance is 1 in 5 on the last day and 1 in 20 before it, against 1 in 10 in
                    // the player version.
                    return;
                }

                // bConsiderCave is true only at the top HQ level with no claims. The loop below
                // clears it when some LAUNCH building can be constructed but none is built or
                // under construction.
                bool bConsiderCave = (getHQLevel() == infos().HQLevelsNum() - 1 && getClaims() == 0);

                if (bConsiderCave)
                {
                    bool bCrittersExist = false;
                    bool bCrittersBuilt = false;
                    // The loop stops at the first constructible LAUNCH building that is already
                    // built or under way, since one is enough to keep bConsiderCave.
                    for (BuildingType eBuilding = 0; eBuilding < infos().buildingsNum(); ++eBuilding)
                    {
                        if (infos().buildingClass(infos().building(eBuilding).meClass).meOrderType == OrderType.LAUNCH)
                        {
                            if (canEverConstruct(eBuilding, true))
                            {
                                bCrittersExist = true;
                                if (getRealConstructionCount(eBuilding) + getRealBuildingCount(eBuilding) > 0)
                                {
                                    bCrittersBuilt = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (bCrittersExist && !bCrittersBuilt)
                    {
                        bConsiderCave = false;
                    }
                }

                bool bCritical = false;
                bool bCriticalBuyout = false;
                if (bConsiderCave)
                {
                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                    {
                        if (playerServer.getTeam() != getTeam())
                        {
                            // A rival-team player trips the flags when its colony shares times 3/2
                            // exceed ours. For example, ours 6 and theirs 5 gives 15/2 = 7 > 6.
                            // The loop stops at the first such player.
                            if ((playerServer.getColonySharesOwned() * 3 / 2) > getColonySharesOwned())
                            {
                                // In a campaign, bCritical needs labor above half of max
                                // population and bCriticalBuyout needs max population above half
                                // of labor. Outside a campaign both flags are set.
                                if (gameServer().isCampaign())
                                {
                                    if (gameServer().getLabor() > gameServer().getMaxPopulation() / 2)
                                    {
                                        bCritical = true;
                                    }
                                    if (gameServer().getMaxPopulation() > gameServer().getLabor() / 2)
                                    {
                                        bCriticalBuyout = true;
                                    }
                                }
                                else
                                {
                                    bCritical = true;
                                    bCriticalBuyout = true;
                                }
                                break;
                            }
                        }
                    }
                }

                // The same flags are raised at the top HQ level, or when its HQ level exceeds its
                // colony share count. A campaign uses three-quarter thresholds here; for example,
                // max population 100 sets bCritical once labor passes 75.
                if (getHQLevel() == infos().HQLevelsNum() - 1 || getHQLevelInt() > getColonySharesOwned())
                {
                    if (gameServer().isCampaign())
                    {
                        if (gameServer().getLabor() > (gameServer().getMaxPopulation() * 3 / 4))
                        {
                            bCritical = true;
                        }
                        if (gameServer().getMaxPopulation() > (gameServer().getLabor() * 3 / 4))
                        {
                            bCriticalBuyout = true;
                        }
                    }
                    else
                    {
                        bCritical = true;
                        bCriticalBuyout = true;
                    }
                }

                if (bCritical || bCriticalBuyout)
                {
                    // The threshold falls by 10 per HQ level: level 2 gives 50, level 6 gives 10,
                    // and level 7 or more stays at 1.
                    int iBuyColonyModuleThreshold = Math.Max(1, 70 - getHQLevelInt() * 10);
                    ModuleType eBuyColonyModule = ModuleType.NONE;
                    int iBuyColonyModuleBest = 0;
                    foreach (InfoModule kInfoModule in infos().modules())
                    {
                        if (canBuyColonyModule(kInfoModule.meType))
                        {
                            if (AI_fundResources(getModuleMoneyCost(kInfoModule.meType), iBuyColonyModuleThreshold, true, true, kInfoModule.maiResourceCost, null, false))
                            {
                                // Only modules matching a raised flag count: population modules
                                // for bCritical and labor modules for bCriticalBuyout.
                                if ((bCritical && kInfoModule.mbPopulation) || (bCriticalBuyout && kInfoModule.mbLabor))
                                {
                                    // The score is 1 to 100 at random. It doubles for a population
                                    // module when population is under labor, and doubles again for
                                    // a labor module when population is under max population, so a
                                    // module marked both can reach 400.
                                    int iModule = gameServer().random().Next(100) + 1;
                                    if (kInfoModule.mbPopulation && gameServer().getPopulation() < gameServer().getLabor())
                                    {
                                        iModule *= 2;
                                    }
                                    if (kInfoModule.mbLabor && gameServer().getPopulation() < gameServer().getMaxPopulation())
                                    {
                                        iModule *= 2;
                                    }
                                    if (iModule > iBuyColonyModuleBest)
                                    {
                                        eBuyColonyModule = kInfoModule.meType;
                                        iBuyColonyModuleBest = iModule;
                                    }
                                }
                            }
                        }
                    }
                    if (eBuyColonyModule != ModuleType.NONE)
                    {
                        // Funds the chosen module again, with the fourth argument false and its
                        // resource cost, before buying it.
                        if (AI_fundResources(getModuleMoneyCost(eBuyColonyModule), iBuyColonyModuleThreshold, true, false, infos().module(eBuyColonyModule).maiResourceCost, null, false))
                        {
                            buyColonyModule(eBuyColonyModule);
                            return;
                        }
                    }
                }

                // Below HQ level 3 nothing more is done.
                if (getHQLevelInt() < 3)
                {
                    return;
                }

                bool bCriticalZero = false;
                bool bCriticalFlip = false;
                // On the last day, bCriticalFlip is set when any rival-team player matches or
                // beats its colony shares. Before that, bCriticalZero is set when a rival leads by
                // more than getLastDay minus getDays; for example, 3 days left, ours 4 and theirs
                // 8 gives 8 > 7.
                foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                {
                    if (playerServer.getTeam() != getTeam())
                    {
                        if (gameServer().isLastDay())
                        {
                            if (playerServer.getColonySharesOwned() >= getColonySharesOwned())
                            {
                                bCriticalFlip = true;
                            }
                        }
                        else if (playerServer.getColonySharesOwned() > getColonySharesOwned() + Math.Max(0, (gameServer().getLastDay() - gameServer().getDays())))
                        {
                            bCriticalZero = true;
                        }
                    }
                }

                if (gameServer().isLastDay() || bConsiderCave || bCriticalFlip || bCriticalZero)
                {
                    ModuleType eBuyColonyModule = ModuleType.NONE;
                    int iBuyColonyModuleBest = 0;
                    // The first search uses multiplier 1 and still takes only modules that match
                    // the bCritical or bCriticalBuyout flags set earlier.
                    if (eBuyColonyModule == ModuleType.NONE)
                    {
                        foreach (InfoModule kInfoModule in infos().modules())
                        {
                            if (canBuyColonyModule(kInfoModule.meType))
                            {
                                if (AI_fundResources(getModuleMoneyCost(kInfoModule.meType), 1, false, true, kInfoModule.maiResourceCost, null, false))
                                {
                                    if ((bCritical && kInfoModule.mbPopulation) || (bCriticalBuyout && kInfoModule.mbLabor))
                                    {
                                        int iModule = gameServer().random().Next(100) + 1;
                                        if (iModule > iBuyColonyModuleBest)
                                        {
                                            eBuyColonyModule = kInfoModule.meType;
                                            iBuyColonyModuleBest = iModule;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // If nothing matched, a flip or zero risk takes any fundable module with the
                    // best random score, whatever its kind.
                    if (eBuyColonyModule == ModuleType.NONE)
                    {
                        if (bCriticalFlip || bCriticalZero)
                        {
                            foreach (InfoModule kInfoModule in infos().modules())
                            {
                                if (canBuyColonyModule(kInfoModule.meType))
                                {
                                    if (AI_fundResources(getModuleMoneyCost(kInfoModule.meType), 1, false, true, kInfoModule.maiResourceCost, null, false))
                                    {
                                        int iModule = gameServer().random().Next(100) + 1;
                                        if (iModule > iBuyColonyModuleBest)
                                        {
                                            eBuyColonyModule = kInfoModule.meType;
                                            iBuyColonyModuleBest = iModule;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (eBuyColonyModule != ModuleType.NONE)
                    {
                        if (AI_fundResources(getModuleMoneyCost(eBuyColonyModule), 1, false, false, infos().module(eBuyColonyModule).maiResourceCost, null, false))
                        {
                            buyColonyModule(eBuyColonyModule);
                            return;
                        }
                    }
                }

                if (getHQLevelInt() < 4)
                {
                    return;
                }

                // From HQ 4, it buys colony shares when the check with true passes and some
                // rival-team player holds more than two-thirds as many. No funding call is made
                // here.
                if (canBuyColonyShares(true))
                {
                    bool bBuyColonyShares = false;
                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                    {
                        if (playerServer.getTeam() != getTeam())
                        {
                            if ((playerServer.getColonySharesOwned() * 3 / 2) > getColonySharesOwned())
                            {
                                bBuyColonyShares = true;
                                break;
                            }
                        }
                    }
                    if (bBuyColonyShares)
                    {
                        buyColonyShares();
                    }
                }

                // On the last day with flip risk, it funds one colony share at multiplier 1 and
                // buys it, even if shares were already bought just above.
                if (gameServer().isLastDay())
                {
                    if (bCriticalFlip && canBuyColonyShares(false) && AI_fundResources(gameServer().getSharePrice(), 1, false, false, null, null, false))
                    {
                        buyColonyShares();
                    }
                }
            }
        }

        /// <summary>
        /// Wholesale version of the colony ladder. It has the same gates, a 1 in 10 escape roll and
        /// the same bConsiderCave and share-risk flags, but it spends on wholesale slots where the
        /// colony version buys modules. The first slot purchase needs no critical flag, and colony
        /// shares are bought as in the colony version.
        /// </summary>
        protected virtual void AI_doStockSevenSolsWholesale()
        {
            using (new UnityProfileScope("Player::AI_doStockSevenSolsWholesale"))
            {
                if (getHQLevelInt() < 2)
                {
                    // Save up for upgrade
                    return;
                }

                if (getHQLevelInt() == 2 && getClaims() > 0)
                {
                    // Save up for upgrade
                    return;
                }
                else if (gameServer().random().Next(infos().handicap(gameServer().getHumanHandicap()).miAIStockRoll) != 0)
                {
                    return;
                }
                else if (calculateCashResourceValue() < gameServer().random().Next(infos().personality(getPersonality()).miStockThreshold)
                    && (gameServer().random().Next(10)) != 0)
                {
                    return;
                }

                bool bConsiderCave = (getHQLevel() == infos().HQLevelsNum() - 1 && getClaims() == 0);

                if (bConsiderCave)
                {
                    bool bCrittersExist = false;
                    bool bCrittersBuilt = false;
                    for (BuildingType eBuilding = 0; eBuilding < infos().buildingsNum(); ++eBuilding)
                    {
                        if (infos().buildingClass(infos().building(eBuilding).meClass).meOrderType == OrderType.LAUNCH)
                        {
                            if (canEverConstruct(eBuilding, true))
                            {
                                bCrittersExist = true;
                                if (getRealConstructionCount(eBuilding) + getRealBuildingCount(eBuilding) > 0)
                                {
                                    bCrittersBuilt = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (bCrittersExist && !bCrittersBuilt)
                    {
                        bConsiderCave = false;
                    }
                }

                // Same threshold formula as the colony modules: 70 minus 10 per HQ level, never below
                // 1.
                int iBuyWholesaleThreshold = Math.Max(1, 70 - getHQLevelInt() * 10);
                int iWholesaleSlot = -1;
                int iBest = 0;
                // Only slots that can be supplied and have zero delay are considered. Each
                // fundable slot gets a random 1 to 100 score, and a tie keeps the earlier slot.
                for (int iWholesale = 0; iWholesale < infos().Globals.NUM_WHOLESALE_SLOTS; ++iWholesale)
                {
                    if (canSupplyWholesale(iWholesale))
                    {
                        if (gameServer().getWholesaleSlotDelay(iWholesale) == 0)
                        {
                            if (AI_fundResources(getWholesaleMoneyCost(iWholesale), iBuyWholesaleThreshold, true, true, gameServer().buildWholesaleSlotResourceCost(iWholesale), null, false))
                            {
                                int iValue = gameServer().random().Next(100) + 1;
                                if(iValue > iBest)
                                {
                                    iWholesaleSlot = iWholesale;
                                    iBest = iValue;
                                }
                            }                            
                        }
                    }
                }
                if (iWholesaleSlot != -1)
                {
                    // Funds the chosen slot again, with the fourth argument false and the slot's
                    // resource cost, before supplying it.
                    if (AI_fundResources(getWholesaleMoneyCost(iWholesaleSlot), iBuyWholesaleThreshold, true, false, gameServer().buildWholesaleSlotResourceCost(iWholesaleSlot), null, false))
                    {
                        supplyWholesale(iWholesaleSlot);
                        return;
                    }                    
                }

                if (getHQLevelInt() < 3)
                {
                    return;
                }

                bool bCriticalZero = false;
                bool bCriticalFlip = false;
                foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                {
                    if (playerServer.getTeam() != getTeam())
                    {
                        if (gameServer().isLastDay())
                        {
                            if (playerServer.getColonySharesOwned() >= getColonySharesOwned())
                            {
                                bCriticalFlip = true;
                            }
                        }
                        else if (playerServer.getColonySharesOwned() > getColonySharesOwned() + Math.Max(0, (gameServer().getLastDay() - gameServer().getDays())))
                        {
                            bCriticalZero = true;
                        }
                    }
                }

                // Any of these four conditions leads to a slot purchase at multiplier 1 with no
                // type filter, unlike the colony variant's flag-matched first search.
                if (gameServer().isLastDay() || bConsiderCave || bCriticalFlip || bCriticalZero)
                {
                    int iWholesaleSlotFlip = -1;
                    int iBestFlip = 0;
                    for (int iWholesale = 0; iWholesale < infos().Globals.NUM_WHOLESALE_SLOTS; ++iWholesale)
                    {
                        if (canSupplyWholesale(iWholesale))
                        {
                            if (gameServer().getWholesaleSlotDelay(iWholesale) == 0)
                            {
                                if (AI_fundResources(getWholesaleMoneyCost(iWholesale), 1, false, true, gameServer().buildWholesaleSlotResourceCost(iWholesale), null, false))
                                {
                                    int iValue = gameServer().random().Next(100) + 1;
                                    if (iValue > iBestFlip)
                                    {
                                        iWholesaleSlotFlip = iWholesale;
                                        iBestFlip = iValue;
                                    }
                                }
                            }
                        }
                    }
                    if (iWholesaleSlotFlip != -1)
                    {
                        if (AI_fundResources(getWholesaleMoneyCost(iWholesaleSlotFlip), 1, false, false, gameServer().buildWholesaleSlotResourceCost(iWholesaleSlotFlip), null, false))
                        {
                            supplyWholesale(iWholesaleSlotFlip);
                            return;
                        }                        
                    }
                }

                if (getHQLevelInt() < 4)
                {
                    return;
                }

                // The colony-share purchase from HQ 4 works as in the colony version and does not
                // return.
                if (canBuyColonyShares(true))
                {
                    bool bBuyColonyShares = false;
                    foreach (PlayerServer playerServer in gameServer().getPlayerServerAll())
                    {
                        if (playerServer.getTeam() != getTeam())
                        {
                            if ((playerServer.getColonySharesOwned() * 3 / 2) > getColonySharesOwned())
                            {
                                bBuyColonyShares = true;
                                break;
                            }
                        }
                    }
                    if (bBuyColonyShares)
                    {
                        buyColonyShares();
                    }
                }

                if (gameServer().isLastDay())
                {
                    if (bCriticalFlip && canBuyColonyShares(false) && AI_fundResources(gameServer().getSharePrice(), 1, false, false, null, null, false))
                    {
                        buyColonyShares();
                    }
                }
            }
        }

        // Debt
        protected virtual void AI_doDebt()
        {
            // Acts only on a zero draw from Next(5), only when canPayDebt passes, and only when
            // -getDebt() is at least one DEBT_PAYMENT. Each rule below can pay once or, in the
            // loop, several times in the same call.
            using (new UnityProfileScope("Player::AI_doDebt"))
            {
                if (gameServer().random().Next(5) != 0)
                {
                    return;
                }

                if (!canPayDebt())
                {
                    return;
                }

                if (-getDebt() < infos().Globals.DEBT_PAYMENT)
                {
                    return;
                }

                // When getSharesAvailable is zero, each living rival-team player's buyout percent
                // against it decides. Above 80 it keeps paying; above 60 it pays once with the
                // third argument true.
                if (getSharesAvailable() == 0)
                {
                    foreach (PlayerServer kPlayerServer in gameServer().getPlayerServerAliveAll())
                    {
                        if (kPlayerServer.getTeam() != getTeam())
                        {
                            int iBuyoutPercent = kPlayerServer.getBuyoutPercent(getPlayer());
                            if (iBuyoutPercent > 80)
                            {
                                // The loop ends only when AI_fundResources fails or canPayDebt
                                // turns false.
                                while (AI_fundResources(infos().Globals.DEBT_PAYMENT, 10, false, false, null, null, false))
                                {
                                    if (canPayDebt())
                                    {
                                        payDebt();
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }
                            }
                            else if (iBuyoutPercent > 60)
                            {
                                if (AI_fundResources(infos().Globals.DEBT_PAYMENT, 10, true, false, null, null, false))
                                {
                                    payDebt();
                                }
                            }
                        }
                    }
                }

                // Pays once more when the current bond's info sets mbNoBlackMarketSabotage, with
                // multiplier 20.
                if (infos().bond(getBondRating()).mbNoBlackMarketSabotage)
                {
                    if (AI_fundResources(infos().Globals.DEBT_PAYMENT, 20, true, false, null, null, false))
                    {
                        payDebt();
                    }
                }

                // An interest rate of 10 or more can trigger up to two further payments.
                int iInterestRate = getInterestRate();
                if (iInterestRate >= 10)
                {
                    // In a Seven Sols campaign before the last day, the rate must reach 10 plus a
                    // hundredth of the turn count; for example, turn 500 needs 15. The multiplier
                    // is 100 divided by the rate, so a rate of 20 gives 5.
                    if (gameServer().isCampaignSevenSols()
                        &&  iInterestRate >= (gameServer().getTurnCount() / 100 + 10)
                        && !gameServer().isLastDay())
                    {
                        if (AI_fundResources(infos().Globals.DEBT_PAYMENT, 100 / iInterestRate, true, false, null, null, false))
                        {
                            payDebt();
                        }
                    }
                    // The bar is 10 plus 3 times (HQLevelsNum minus level minus 1); for example, 5
                    // levels at level 2 needs 16. The multiplier is 200 over the rate at the top
                    // level and 400 over the rate below it.
                    if (iInterestRate >= (((int)infos().HQLevelsNum() - (int)getHQLevel() - 1) * 3 + 10))
                    {
                        if (AI_fundResources(infos().Globals.DEBT_PAYMENT, ((getHQLevel() == infos().HQLevelsNum() - 1) ? 200 : 400) / iInterestRate, true, false, null, null, false))
                        {
                            payDebt();
                        }
                    }
                }
            }
        }

        // Auction
        public virtual bool AI_doAuction()
        {
            // Raises the bid by one step at most and returns true only when it does. It skips when
            // no auction runs, when human, when canBid fails, or when its own team leads.
            if (!gameServer().isAuction())
            {
                return false;
            }

            if (isHuman())
            {
                return false;
            }

            if (!canBid())
            {
                return false;
            }

            if (gameServer().getAuctionLeader() != PlayerType.NONE)
            {
                if (gameServer().playerClient(gameServer().getAuctionLeader()).getTeam() == getTeam())
                {
                    return false;
                }
            }

            // It bids only on a zero draw. The chance is 1 in 2 early, 1 in 3 once
            // AUCTION_TIME_BID is reached, and 1 in 4 when the bid also exceeds 10000.
            int iLikelihood = 2;
            if (gameServer().getAuctionTime() >= infos().Globals.AUCTION_TIME_BID)
            {
                iLikelihood += 1;
            }
            if (gameServer().getAuctionBid() > 10000)
            {
                iLikelihood += 1;
            }
            if (gameServer().random().Next(iLikelihood) != 0)
            {
                return false;
            }

            int iBid = 0;
            AuctionType eAuction = gameServer().getAuction();
            // Values the lot by kind. getAuctionData1 holds the patent, black market item, tile
            // index or perk, and getAuctionData2 holds the building for TILE_BUILDING. Any other
            // kind leaves the bid at 0, so no bid is made.
            switch (eAuction)
            {
                case AuctionType.PATENT:
                    iBid += AI_patentValue((PatentType)gameServer().getAuctionData1(), true);
                    break;
                case AuctionType.BLACK_MARKET_SABOTAGE:
                    iBid += AI_blackMarketValue((BlackMarketType)gameServer().getAuctionData1());
                    break;
                case AuctionType.TILE:
                    iBid += AI_tileValue(gameServer().tileServer(gameServer().getAuctionData1()));
                    break;
                case AuctionType.TILE_BUILDING:
                    {
                        TileServer kTile = gameServer().tileServer(gameServer().getAuctionData1());
                        iBid += AI_tileValue(kTile);
                        BuildingType eBuilding = (BuildingType)gameServer().getAuctionData2();
                        // The building's value total is weighted by 20, the same weight
                        // AI_tilesValue gives a tile's best gain.
                        iBid += AI_buildingValueTotal(eBuilding, kTile, getPlayer(), kTile.countConnections(eBuilding, getPlayer(), true), true, true, true, false) * 20;
                        break;
                    }
                case AuctionType.CLAIM:
                    iBid += AI_claimValue();
                    break;
                case AuctionType.PERK:
                    iBid += AI_perkValue((PerkType)gameServer().getAuctionData1());
                    break;
            }

            if (iBid > 0)
            {
                // The value is adjusted in order with integer division: plus 25 percent; in Seven
                // Sols times (3L-D)/(3L); the personality modifier as a percent floored at 0; then
                // 50/(50+interest). For example, 800 becomes 1000, then with L 7 and D 7 becomes
                // 1000*14/21 = 666, stays 666 with modifier 0, and becomes 666*50/60 = 555 at
                // interest 10.
                iBid *= 5;
                iBid /= 4;

                if (gameServer().isSevenSols())
                {
                    iBid *= (gameServer().getLastDay() * 3 - gameServer().getDays());
                    iBid /= (gameServer().getLastDay() * 3);
                }

                iBid *= Math.Max(0, infos().personality(getPersonality()).miAuctionValueModifier + 100);
                iBid /= 100;

                iBid *= 50;
                iBid /= 50 + getInterestRate(BondType.NONE);

                // It bids only if the current bid plus getNextAuctionBid does not exceed its
                // value. increaseBid takes no amount.
                int iMinBid = gameServer().getAuctionBid() + gameServer().getNextAuctionBid();
                if (iMinBid <= iBid)
                {
                    increaseBid();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when a tradeable resource should be held back. That happens when its
        /// buildings use more of it than they make and the stockpile is under 50 times that deficit
        /// (a rate of -3000 saves below 150000), when it is the HQ base resource and the whole
        /// stockpile is at most 50 per HQ level, or when the whole stockpile does not exceed
        /// AI_saveForUpgradeResource. Non-tradeable resources return false.
        /// </summary>
        protected virtual bool AI_saveResource(ResourceType eResource)
        {
            if (!infos().resource(eResource).mbTrade)
            {
                return false;
            }

            bool bSave = false;
            if (!bSave)
            {
                int iLifeSupport = AI_getResourceLifeSupport(eResource);
                if (iLifeSupport < 0)
                {
                    if (getResourceStockpile(eResource, false) < -(50 * iLifeSupport))
                    {
                        bSave = true;
                    }
                }
            }

            if (!bSave)
            {
                if (eResource == infos().HQ(getHQ()).meBaseResource)
                {
                    if (getWholeResourceStockpile(eResource, false) <= (getHQLevelInt() * 50))
                    {
                        bSave = true;
                    }
                }
            }

            if (!bSave)
            {
                if (getWholeResourceStockpile(eResource, false) <= AI_saveForUpgradeResource(eResource))
                {
                    bSave = true;
                }
            }

            return bSave;
        }

        /// <summary>
        /// Number of extra AI_doConstruct(1) passes still owed. AI_changeForceConstruct adds to it,
        /// and AI_doTurn uses one per call while it is positive.
        /// </summary>
        protected int miForceConstruct;
        // Net resource made per update (thousandths, as stockpiles) by its buildings and constructions.
        protected int[] maiResourceRate;

        // The update step calls this for every computer player.
        public virtual void AI_doTurn()
        {
            // Scanning and founding run before the HQ check, so a player with no HQ still tries to
            // found one each turn and does nothing else.
            AI_doScan();
            AI_doFound(false);
            if (getNumHQs() == 0)
            {
                return;
            }
            // Rates are rebuilt before construction and stock so that every later helper reads
            // this turn's buildings.
            AI_updateRates();
            AI_doUpgradeHQ(false);
            // While forced construction is pending, one extra AI_doConstruct(1) runs before the
            // regular AI_doConstruct(4).
            if (miForceConstruct > 0)
            {
                miForceConstruct--;
                AI_doConstruct(1);
            }
            AI_doConstruct(4);
            AI_doMarket();
            AI_doStock();
            AI_doDebt();
            // The result of AI_doAuction is ignored, and the black market and cleanup steps run
            // whether or not it bid.
            AI_doAuction();
            AI_doBlackMarketOther();
            AI_doBlackMarketSabotage();
            AI_doBlackMarketDefend();
            AI_doBlackMarketAttack();
            AI_turnOffBuildings();
            AI_scrapBuildings();
        }

        /// <summary>
        /// A negative change lowers the pending count. A count at or below zero forces nothing.
        /// </summary>
        public virtual void AI_changeForceConstruct(int iChange)
        {
            miForceConstruct += iChange;
        }

        public virtual void AI_quip(PlayerType eTo, TextType eText)
        {
            // Sends a quip from this player to eTo through gameEventsServer().AddQuip.
            gameServer().gameEventsServer().AddQuip(getPlayer(), eTo, eText);
        }

        protected virtual IEnumerable<TileServer> AI_builtTiles()
        {
            // Tiles of finished buildings come first, then tiles under construction. The LINQ
            // query is deferred, so it is rebuilt from the current lists each time it is
            // enumerated.
            return getBuildingList().Select(i => gameServer().buildingServer(i).tileServer()).Concat(getConstructionList().Select(i => gameServer().constructionServer(i).tileServer()));
        }

        public virtual void AI_updateRates()
        {
            // A new array replaces the old one on each call and starts zeroed, so the sums never
            // carry over from earlier turns.
            maiResourceRate = new int[(int)infos().resourcesNum()];
            foreach (TileServer pTile in AI_builtTiles())
            {
                BuildingType eBuilding = pTile.getConstructionOrBuildingType();
                for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
                {
                    // Made minus used, times 1000, per resource and tile. For example, a building
                    // making 2 and using 0 adds 2000, and one using 1 and making 0 adds -1000.
                    maiResourceRate[(int)eResource] += (gameServer().getBuildingResourceMade(eBuilding, eResource, pTile) - gameServer().getBuildingResourceUsed(eBuilding, eResource, pTile)) * 1000;
                }
            }
        }

        public virtual int AI_getResourceRateAverage(ResourceType eResource)
        {
            // Builds the rates on first use. After that it returns the values from the last
            // AI_updateRates run.
            if (maiResourceRate == null)
            {
                AI_updateRates();
            }
            return maiResourceRate[(int)eResource];
        }

        // What its buildings use of the resource beyond what they make (negative), else 0.
        protected virtual int AI_getResourceLifeSupport(ResourceType eResource)
        {
            // For example, a rate of -1500 returns -1500, and a rate of +800 returns 0.
            return Math.Min(0, AI_getResourceRateAverage(eResource));
        }

        protected virtual OrderType AI_buildingOrder(BuildingType eBuilding)
        {
            // Gives the building class's order type. NONE marks buildings without orders, which
            // AI_doConstructOrderResource filters out.
            return infos().buildingClass(infos().building(eBuilding).meClass).meOrderType;
        }

        protected virtual int AI_constructValue(BuildingType eBuilding, TileServer pTile, int iPercent)
        {
            // Revenue from calculateRevenue for eBuilding on pTile with its current connection
            // count. iPercent is passed as the last argument, and AI_bestConstruct passes 100 for
            // a building already standing.
            return gameServer().calculateRevenue(eBuilding, pTile, getPlayer(), pTile.countConnections(eBuilding, getPlayer(), true), true, true, 100, 100, iPercent);
        }

        // Its tiles and the tiles next to them.
        protected virtual HashSet<TileServer> AI_constructTiles()
        {
            // The HashSet drops duplicates, so a tile next to several owned tiles is listed once.
            HashSet<TileServer> aTiles = new HashSet<TileServer>();
            foreach (int iTile in getTileList())
            {
                aTiles.Add(gameServer().tileServer(iTile));
                aTiles.UnionWith(gameServer().tileServerAdjacentAll(gameServer().tileServer(iTile)));
            }
            return aTiles;
        }

        // The (tile, building) worth most per update, scaled by iPercent, less what stands on the tile now; kept only above iBest.
        protected virtual void AI_bestConstruct(IEnumerable<TileServer> aTiles, Func<TileServer, BuildingType, bool> bValid, int iPercent, ref TileServer pBest, ref BuildingType eBest, ref int iBest)
        {
            // Candidate buildings are filtered once by canConstructPlayer before the tile loop,
            // and then every pair that passes bValid is scored.
            List<BuildingType> aeBuildings = Enumerable.Range(0, (int)infos().buildingsNum()).Select(i => (BuildingType)i).Where(e => canConstructPlayer(e, false, null)).ToList();
            foreach (TileServer pTile in aTiles)
            {
                foreach (BuildingType eBuilding in aeBuildings)
                {
                    if (bValid(pTile, eBuilding))
                    {
                        // The gain subtracts the standing building's revenue at 100 percent. For
                        // example, new 500 against standing 300 scores 200. Strict > keeps the
                        // first pair on a tie, and callers that start at 0 pick only positive
                        // gains.
                        int iValue = AI_constructValue(eBuilding, pTile, iPercent) - (pTile.isBuilding() ? AI_constructValue(pTile.getBuildingType(), pTile, 100) : 0);
                        if (iValue > iBest)
                        {
                            pBest = pTile;
                            eBest = eBuilding;
                            iBest = iValue;
                        }
                    }
                }
            }
        }

        protected virtual bool AI_doConstructOn(IEnumerable<TileServer> aTiles, int iMinPriceMultiplier, int iValuePercent, Func<BuildingType, bool> bWant)
        {
            TileServer pTile = null;
            BuildingType eBuilding = BuildingType.NONE;
            int iValue = 0;
            // Pairs must pass both bWant and canConstructTile with true. The result is false when
            // nothing scores above zero or AI_constructFund fails.
            AI_bestConstruct(aTiles, (p, e) => bWant(e) && canConstructTile(p, e, true), iValuePercent, ref pTile, ref eBuilding, ref iValue);
            return pTile != null && AI_constructFund(pTile, eBuilding, iMinPriceMultiplier, false, null);
        }

        // The best building that yields a resource bWant picks.
        protected virtual bool AI_doConstructYield(int iMinPriceMultiplier, Func<ResourceType, bool> bWant)
        {
            // A building qualifies when Utils.isBuildingYield holds for it and some resource that
            // bWant accepts. Scoring is at 100 percent.
            return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => infos().resources().Any(p => bWant(p.meType) && Utils.isBuildingYield(e, p.meType, gameServer())));
        }

        protected virtual bool AI_doConstructBestBuilding(int iMinPriceMultiplier, int iValuePercent)
        {
            // Any constructible building on its tiles or beside them, scored at the caller's
            // percent.
            return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, iValuePercent, e => true);
        }

        // Fills its own empty tiles.
        protected virtual bool AI_doConstructEmpty()
        {
            // Only its own tiles, not their neighbours, with both the price multiplier and the
            // percent at 100.
            return AI_doConstructOn(getTileList().Select(i => gameServer().tileServer(i)), 100, 100, e => true);
        }

        protected virtual bool AI_doConstructEntertainment(int iMinPriceMultiplier)
        {
            // Only buildings with a positive miEntertainment.
            return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => infos().building(e).miEntertainment > 0);
        }

        // bMine: only buildings that mine the HQ's base resource, not those making it from inputs.
        protected virtual bool AI_doConstructBaseResource(int iMinPriceMultiplier, bool bMine)
        {
            ResourceType eBase = infos().HQ(getHQ()).meBaseResource;
            // With bMine false, any building for which Utils.isBuildingYield holds for the base
            // resource counts.
            return AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => bMine ? infos().building(e).maiResourceMining[(int)eBase] > 0 : Utils.isBuildingYield(e, eBase, gameServer()));
        }

        protected virtual bool AI_doConstructPowerResource(int iMinPriceMultiplier)
        {
            // Only buildings that yield the global ENERGY_RESOURCE.
            return AI_doConstructYield(iMinPriceMultiplier, e => e == infos().Globals.ENERGY_RESOURCE);
        }

        // What the next upgrade needs beyond the stockpile.
        protected virtual bool AI_doConstructUpgradeResource(int iMinPriceMultiplier)
        {
            // Nothing is built when canUpgrade(false) fails. For example, a next-level cost of 40
            // with 25 held makes the resource wanted.
            return canUpgrade(false) && AI_doConstructYield(iMinPriceMultiplier, e => getUpgradeResourceCost(e, getHQLevel()) > getWholeResourceStockpile(e, false));
        }

        // An input its buildings use more of than they make.
        protected virtual bool AI_doConstructRequired(int iMinPriceMultiplier)
        {
            // Reads the rates from AI_updateRates, so a negative value means net use this turn.
            return AI_doConstructYield(iMinPriceMultiplier, e => AI_getResourceRateAverage(e) < 0);
        }

        // An input its buildings use and none of them makes.
        protected virtual bool AI_doConstructMissing()
        {
            // Rescans the built tiles for each candidate resource, with the price multiplier fixed
            // at 100.
            return AI_doConstructYield(100, e => AI_getResourceRateAverage(e) < 0 && !AI_builtTiles().Any(p => Utils.isBuildingYield(p.getConstructionOrBuildingType(), e, gameServer())));
        }

        // An input its order buildings use.
        protected virtual bool AI_doConstructOrderResource(int iMinPriceMultiplier)
        {
            // The list of order building types is built once, so the per-resource test reuses it
            // instead of rescanning the tiles.
            List<BuildingType> aeOrder = AI_builtTiles().Select(p => p.getConstructionOrBuildingType()).Where(e => AI_buildingOrder(e) != OrderType.NONE).ToList();
            return AI_doConstructYield(iMinPriceMultiplier, e => aeOrder.Any(p => infos().building(p).maiResourceInput[(int)e] > 0));
        }

        // Builds one for eOrder while it has fewer than iMaxCount of them.
        protected virtual bool AI_doConstructOrder(OrderType eOrder, int iMaxCount, int iMinPriceMultiplier)
        {
            // Counts both built and constructing tiles. For example, iMaxCount 2 with one built
            // and one under way builds nothing.
            return AI_builtTiles().Count(p => AI_buildingOrder(p.getConstructionOrBuildingType()) == eOrder) < iMaxCount && AI_doConstructOn(AI_constructTiles(), iMinPriceMultiplier, 100, e => AI_buildingOrder(e) == eOrder);
        }

        // The best building for pTile (eConstruct only, unless NONE), built unless bTest; NONE when none beats what stands there or it cannot be funded.
        protected virtual BuildingType AI_doConstructBestBuildingTile(int iMinPriceMultiplier, int iValuePercent, TileServer pTile, BuildingType eConstruct, bool bTest)
        {
            TileServer pBest = null;
            BuildingType eBest = BuildingType.NONE;
            int iValue = 0;
            // A tile that already holds a building skips canConstructTile, and its score still
            // subtracts the standing building's revenue.
            AI_bestConstruct(new[] { pTile }, (p, e) => (eConstruct == BuildingType.NONE || e == eConstruct) && (p.isBuilding() || canConstructTile(p, e, false)), iValuePercent, ref pBest, ref eBest, ref iValue);
            return (eBest != BuildingType.NONE && AI_constructFund(pTile, eBest, iMinPriceMultiplier, bTest, null)) ? eBest : BuildingType.NONE;
        }

        // Near its tiles, not counting claims: a claim returned pays for it.
        protected virtual void AI_bestResourceConstruct(ResourceType eResource, int iPercent, ref TileServer pTile, ref BuildingType eBuilding, ref int iValue)
        {
            // Uses canConstructTile with false, where AI_doConstructOn passes true.
            AI_bestConstruct(AI_constructTiles(), (p, e) => Utils.isBuildingYield(e, eResource, gameServer()) && canConstructTile(p, e, false), iPercent, ref pTile, ref eBuilding, ref iValue);
        }

        // Money: the best building's gain on the best of aTiles over 20 updates, the weight AI_doAuction gives a building.
        protected virtual int AI_tilesValue(IEnumerable<TileServer> aTiles)
        {
            TileServer pBest = null;
            BuildingType eBest = BuildingType.NONE;
            int iValue = 0;
            // The validator accepts every pair, so canConstructPlayer alone limits the buildings.
            // For example, a gain of 150 values the tiles at 3000.
            AI_bestConstruct(aTiles, (p, e) => true, 100, ref pBest, ref eBest, ref iValue);
            return iValue * 20;
        }

        protected virtual int AI_tileValue(TileServer pTile)
        {
            // Single-tile form, used for TILE and TILE_BUILDING auctions.
            return AI_tilesValue(new[] { pTile });
        }

        // A claim takes a free tile next to its own.
        protected virtual int AI_claimValue()
        {
            // Only usable, unclaimed tiles among its own and their neighbours count. If there are
            // none, the value is 0.
            return AI_tilesValue(AI_constructTiles().Where(p => p.usable() && !p.isClaimed()));
        }

        // Applied at each upgrade left, or once when founding.
        protected virtual int AI_perkValue(PerkType ePerk)
        {
            InfoPerk pInfo = infos().perk(ePerk);
            // For example, miMoney 500 on upgrade with HQLevelsNum 5 at level 1 gives 500*3 =
            // 1500. An on-found perk is worth 0 once it has any HQ, and any other perk counts
            // once.
            return pInfo.miMoney * (pInfo.mbOnUpgrade ? (int)infos().HQLevelsNum() - 1 - (int)getHQLevel() : (pInfo.mbOnFound && getNumHQs() > 0) ? 0 : 1);
        }

        // bNow: held at once (an auction), else after its research, worth less the longer that takes.
        protected virtual int AI_patentValue(PatentType ePatent, bool bNow)
        {
            if (isPatentAcquiredLab(ePatent))
            {
                // A patent it already holds through a lab is worth nothing more.
                return 0;
            }
            int iValue = infos().patent(ePatent).miValue;
            // The deferred value shrinks with research turns as value*10/(10+turns). For example,
            // 600 over 5 turns gives 400.
            return bNow ? iValue : iValue * 10 / (10 + getOrderTurns(OrderType.PATENT, infos().patent(ePatent).miTime));
        }

        // bNew: for a new patent lab, so a free lab is not needed. Researching costs nothing here, so no price floor applies.
        protected virtual void AI_bestPatent(int iMinPriceMultiplier, ref PatentType ePatent, ref int iValue, int iPercent, bool bNow, bool bNew)
        {
            // Without bNew it returns with ePatent unchanged when patent orders fill the capacity.
            if (!bNew && countOrders(OrderType.PATENT) >= getOrderCapacity(OrderType.PATENT))
            {
                return;
            }
            for (PatentType eLoop = 0; eLoop < infos().patentsNum(); eLoop++)
            {
                // A patent is held by one player only; skip those taken or already in research.
                if (gameServer().getPlayerServerAll().Any(p => p.isPatentAcquiredLab(eLoop)) || getOrderInfos(OrderType.PATENT).Any(p => p.miData1 == (int)eLoop))
                {
                    continue;
                }
                // Percent scaling comes before the comparison. Strict > keeps the lower-numbered
                // patent on a tie.
                int iLoopValue = AI_patentValue(eLoop, bNow) * iPercent / 100;
                if (iLoopValue > iValue)
                {
                    ePatent = eLoop;
                    iValue = iLoopValue;
                }
            }
        }

        protected virtual bool AI_wantsAnyPatent()
        {
            PatentType ePatent = PatentType.NONE;
            int iValue = 0;
            // Probes with bNew true, so full labs do not block it, and with deferred values. Any
            // patent scoring above 0 means it wants one.
            AI_bestPatent(0, ref ePatent, ref iValue, 100, false, true);
            return ePatent != PatentType.NONE;
        }

        // No technologies exist in this game and a finished RESEARCH order changes nothing, so no research has a value.
        protected virtual void AI_bestResearch(int iMinPriceMultiplier, ref TechnologyType eTechnology, ref TechnologyLevelType eLevel, ref int iValue, bool bNow, bool bNew)
        {
        }

        // The price moves against a supply change, one per unit as AI_doMarket trades it: stock above the upgrade's need gains from a
        // shortage, a need beyond the stock from a surplus. bNew: for a new hack building, so a free one is not needed.
        protected virtual void AI_bestEspionage(int iPercent, ref EspionageType eEspionage, ref int iValue, bool bNow, bool bNew, bool bShortageOnly, bool bSurplusOnly)
        {
            // Without bNew it returns with eEspionage unchanged when hack orders fill the
            // capacity.
            if (!bNew && countOrders(OrderType.HACK) >= getOrderCapacity(OrderType.HACK))
            {
                return;
            }
            for (EspionageType eLoop = 0; eLoop < infos().espionagesNum(); eLoop++)
            {
                InfoEventGame pEvent = infos().eventGame(infos().espionage(eLoop).meEventGame);
                int iLoopValue = 0;
                for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
                {
                    int iChange = pEvent.maiResourceChange[(int)eResource];
                    // bShortageOnly skips rises and bSurplusOnly skips falls.
                    if (!(bShortageOnly && iChange > 0 || bSurplusOnly && iChange < 0))
                    {
                        // Left to right: (change*miTime/1000)*(stock minus upgrade cost). For
                        // example, change -2 and time 3000 give -6; with stock 50 and cost 20 that
                        // adds +180.
                        iLoopValue -= iChange * pEvent.miTime / 1000 * (getWholeResourceStockpile(eResource, false) - getUpgradeResourceCost(eResource, getHQLevel()));
                    }
                }
                iLoopValue = iLoopValue * iPercent / 100;
                if (iLoopValue > iValue)
                {
                    eEspionage = eLoop;
                    iValue = iLoopValue;
                }
            }
        }

        // Every patent lab, the iNew new ones too, needs a patent left; a launch building needs a profitable launch.
        protected virtual bool AI_constructOrderValid(OrderType eOrder, int iNew)
        {
            // For example, 3 patents available with capacity 2 allows iNew 1 but not 2. Order
            // types other than PATENT and LAUNCH pass both tests.
            return (eOrder != OrderType.PATENT || gameServer().countPatentsAvailable() >= getOrderCapacity(eOrder) + iNew) && (eOrder != OrderType.LAUNCH || getBestLaunchProfit() > 0);
        }

        protected virtual bool AI_wantLaunchBuilding(BuildingType eBuilding)
        {
            // Wanted only while a launch profits and none of this building is built or under
            // construction, so at most one is sought at a time.
            return getBestLaunchProfit() > 0 && getRealBuildingCount(eBuilding) + getRealConstructionCount(eBuilding) == 0;
        }
	}
}
