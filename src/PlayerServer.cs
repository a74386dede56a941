/*
 * Server-side player actions for a tile-based economic game: sabotage, founding and upgrading HQs,
 * claiming and building on tiles, money, debt and stockpile accounting, share trades and buyouts,
 * colony purchases and timed orders. Most public actions first run a matching can... check and
 * return quietly if it fails, then change player and tile state and report through gameServer()'s
 * event and stats services. Money flows through changeMoney, which moves any shortfall into debt,
 * and resource costs flow through spend, which buys from the market whatever the stockpile lacks.
 * Stockpiles are stored at 1000 per whole unit. Orders queued by addOrder are counted down and
 * completed by doUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Offworld.SystemCore;
using Offworld.AppCore;

namespace Offworld.GameCore
{
	/// <summary>
	/// Player for server
	/// </summary>
	public partial class PlayerServer : PlayerClient
	{
		#region INFO_INTERACT
		
		/// <summary>
		/// Uses one charge of eSabotage and then takes one of two paths. If the tile holds a defend
		/// sabotage, is claimed and this sabotage triggers defenses, the attempt is caught.
		/// Otherwise each effect the InfoSabotage enables is applied in a fixed order: unit
		/// destruction, timed building effects over a radius, a spreading chain, resource loss,
		/// takeover, unit creation, building damage, then the flag effects. aeSabotagedPlayers
		/// collects every affected player for stats; aeReportPlayers collects those who receive the
		/// event report.
		/// </summary>
		public virtual void sabotage(TileServer pTile, SabotageType eSabotage)
		{
			if (!canSabotage(pTile, eSabotage, null))
			{
				return;
			}
			
			HashSet<PlayerType> aeSabotagedPlayers = new HashSet<PlayerType>();
			HashSet<PlayerType> aeReportPlayers = new HashSet<PlayerType>();

			// The charge is taken before either path, so a caught attempt still costs the saboteur
			// one charge.
			changeSabotageCount(eSabotage, -1);
			
			PlayerType eResourcesChangedPlayer = PlayerType.NONE;

			InfoSabotage pSabotage = infos().sabotage(eSabotage);
			
			if (pTile.getDefendSabotage() != SabotageType.NONE && pTile.isClaimed() && pSabotage.mbTriggersDefense)
			{
				// The defending owner gains one charge of the sabotage type that was used against
				// it.
				pTile.ownerServer().changeSabotageCount(eSabotage, 1);
				aeSabotagedPlayers.Add(pTile.getOwner());
				if (pTile.isOwnerReal())
				{
					aeReportPlayers.Add(pTile.getOwner());
					if (isHuman() && !pTile.ownerServer().isHumanTeam())
					{
						pTile.ownerServer().AI_quip(getPlayer(), infos().character(pTile.ownerServer().getCharacter()).meQuipCaughtSabotage);
					}
				}
				gameServer().gameEventsServer().AddSabotageReversalEvent(pTile.getDefendSabotage(), eSabotage, pTile.getID(), getPlayer(), pTile.getOwner());
				gameServer().gameEventsServer().AddSteamStat(pTile.ownerServer(), "CaughtSabotage");
				gameServer().statsServer().addEvent(getPlayer(), StatEventType.SABOTAGE_CAUGHT, (int)pTile.getOwner(), (int)eSabotage, -1, -1);
				if (pSabotage.mbHostile)
				{
					gameServer().statsServer().changeStat(StatsType.SABOTAGED, 2, pTile.getOwner(), (int)eSabotage, 1);
				}
				// The defense is used up: the tile gets the defending sabotage's miDefendTime and
				// its defend sabotage is cleared, so a later attempt is not caught by it.
				pTile.setDefendTime(infos().sabotage(pTile.getDefendSabotage()).miDefendTime);
				pTile.setDefendSabotage(SabotageType.NONE);
				if (isHuman() && pTile.isOwnerReal() && !pTile.ownerServer().wasEverHuman())
				{
					gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_AI_CAUGHT_SABOTAGE"));
				}
			}
			else
			{
				
				// aiSabotagedTiles and aiSabotagedTileTimes stay index-aligned for the event.
				// aiSabotagedTiles also serves as the visited set for the chain walk and as the
				// list whose sabotaged counts are raised at the end.
				List<int> aiSabotagedTiles = new List<int>();
				List<int> aiSabotagedUnits = new List<int>();
				List<int> aiSabotagedTileTimes = new List<int>();
				
				// eAchievement is shared by the radius and chain passes. Each counts own-team
				// tiles of the achievement's building whose double timer it lengthens, and the
				// award is given below when the total is more than one.
				AchievementType eAchievement = infos().getType<AchievementType>("ACHIEVEMENT_BOOST_TWO_OFFWORLDS");
				int iAchievementCount = 0;
				
				// sabotage units

				int iDestroyRange = pSabotage.miDestroyUnitRange;
				if (iDestroyRange > 0)
				{
					// The range is widened by one before the <= test, so a miDestroyUnitRange of 2
					// destroys units within a step distance of 3.
					iDestroyRange++;

					// Units are copied out first because killUnit removes entries from the unit
					// dictionary and createUnit adds them, and a Dictionary cannot be changed
					// while it is being enumerated.
					List<UnitServer> aUnits = new List<UnitServer>();
					foreach (KeyValuePair<int, UnitClient> pair in gameServer().getUnitDictionary())
					{
						aUnits.Add((UnitServer)pair.Value);
					}
					int iUnitCount = 0;
					foreach (UnitServer pUnit in aUnits)
					{
						if (!infos().unit(pUnit.getType()).mbImmuneDestroy)
						{
							if (Utils.stepDistanceTile(pTile, pUnit.tileServer()) <= iDestroyRange)
							{
								// The mission is read before the kill, so a unit that was
								// constructing or repairing can be recreated at its owner's
								// closest HQ with the same mission and data.
								MissionType eMission = pUnit.getMissionInfo().meMission;
								int iData = pUnit.getMissionInfo().miData;
								pUnit.ownerServer().killUnit(pUnit, true, false);
								if (eMission == MissionType.CONSTRUCT || eMission == MissionType.REPAIR)
								{
									HQServer pHQ = pUnit.ownerServer().findClosestHQServer(pUnit.tileServer());
									if (pHQ != null)
									{
										pUnit.ownerServer().createUnit(pUnit.getType(), pUnit.getConstructionType(), pHQ.tileServer())?.setMissionInfo(eMission, iData, false);
									}
								}
								aeSabotagedPlayers.Add(pUnit.getOwner());
								aeReportPlayers.Add(pUnit.getOwner());
								aiSabotagedUnits.Add(pUnit.getID());
								aiSabotagedTiles.Add(pUnit.tileServer().getID());
								// Units add a time of 0, so aiSabotagedTileTimes stays index-aligned
								// with aiSabotagedTiles for the sabotage event.
								aiSabotagedTileTimes.Add(0);
								iUnitCount++;
							}
						}
					}
					// Units destroyed by this one sabotage are compared against the achievement's
					// miValue.
					if (isHuman())
					{
						AchievementType eAchievement2 = infos().getType<AchievementType>("ACHIEVEMENT_DESTROY_10_UNITS");
						if (iUnitCount >= infos().achievement(eAchievement2).miValue)
						{
							gameServer().gameEventsServer().AddAchievement(getPlayer(), eAchievement2);
						}
					}
				}

				// sabotage tiles

				int iEffectTime = pSabotage.miEffectTime;
				// Both tile passes, the radius and the chain, run only when miEffectTime is
				// positive.
				if (iEffectTime > 0)
				{
					int iEffectRange = pSabotage.miEffectRange;
					if (iEffectRange > 0)
					{
						AchievementType eAchievement2 = infos().getType<AchievementType>("ACHIEVEMENT_EMP_20_BUILDINGS");
						int iAchievementCount2 = 0;
						// Tiles that still hold a defense only have it revealed, when this
						// sabotage triggers defenses. Claimed, undefended tiles receive the
						// effects, and unclaimed tiles are skipped.
						foreach (TileServer pTile2 in gameServer().tileServerRangeIterator(pTile, iEffectRange))
						{
							if (canSabotageTile(pTile2, eSabotage, null))
							{
								if (pTile2.getDefendSabotage() != SabotageType.NONE && pSabotage.mbTriggersDefense)
								{
									pTile2.setRevealDefendSabotage(true);
								}
								else if (pTile2.isClaimed())
								{
									// Time falls with distance and with earlier sabotages of this
									// type on the tile. For example, miEffectTime 100 at distance
									// 2 gives 100/3 = 33, times 10 is 330, and with a sabotaged
									// count of 5 that becomes 330/15 = 22. All steps use integer
									// division.
									int iTime = iEffectTime;
									int iBuildingSabotageTime = 0;
									iTime /= (Utils.stepDistanceTile(pTile,pTile2) + 1);
									iTime *= 10;
									iTime /= (10 + pTile2.getSabotagedCount(eSabotage));
									// Each timer is only ever lengthened: it is set only when its
									// current value is shorter than the new time.
									if (pSabotage.mbDoubleBuilding && pTile2.getDoubleTime() < iTime)
									{
										pTile2.setDoubleTime(iTime);
										iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);
										if (pTile2.getTeam() == getTeam() && pTile2.getBuildingType() == infos().achievement(eAchievement).meBuilding)
										{
											iAchievementCount++;
										}
									}
									// The owner's adjacent-HQ modifier is a percentage added to
									// 100, so -50 halves the time and -100 or lower makes it 0. It
									// applies after the double timer, so only the half, overload,
									// virus and freeze effects use the modified time.
									if (pTile2.isOwnerReal() && pTile2.adjacentToHQ(pTile2.getOwner()))
									{
										iTime *= Math.Max(0, pTile2.ownerServer().getAdjacentHQSabotageModifier() + 100);
										iTime /= 100;
									}
									if (pSabotage.mbHalfBuilding && pTile2.getHalfTime() < iTime)
									{
										pTile2.setHalfTime(iTime);
										iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);
									}
									if (pSabotage.mbOverloadBuilding && pTile2.getOverloadTime() < iTime)
									{
										pTile2.setOverloadTime(iTime);
										iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);
									}
									// A virus strips a hologram even when the virus timer itself
									// is not lengthened.
									if (pSabotage.mbVirusBuilding)
									{
										if (pTile2.getVirusTime() < iTime)
										{
											pTile2.setVirusTime(iTime);
											iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);

											testVirusAchievement(pTile2);
										}
										if (pTile2.isHologram())
										{
											pTile2.setHologram(false);
											BuildingType eBuildingType = pTile2.getConstructionOrBuildingType();
											if (eBuildingType != BuildingType.NONE && pTile2.isOwnerReal())
											{
												gameServer().gameEventsServer().AddHologramRevealed(pTile2.getOwner(), eBuildingType, pTile.getID());
											}
											if (isHuman())
											{
												gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_DESTROY_HOLOGRAM"));
											}
										}
									}
									if (pSabotage.mbFreezeBuilding)
									{
										// Freeze time is scaled again by the owner HQ's
										// miFrozenEffectModifier. For example, 20 turns 50 into
										// 60.
										int iFreezeTime = iTime;
										if (pTile2.isOwnerReal())
										{
											iFreezeTime *= Math.Max(0, infos().HQ(pTile2.ownerServer().getHQ()).miFrozenEffectModifier + 100);
											iFreezeTime /= 100;
										}
										if (pTile2.getFrozenTime() < iFreezeTime)
										{
											pTile2.setFrozenTime(iFreezeTime);
											pTile2.setFrozenSabotage(eSabotage);
											iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iFreezeTime);
										}
									}

									aeSabotagedPlayers.Add(pTile2.getOwner());
									if (pTile2.isOwnerReal())
									{
										aeReportPlayers.Add(pTile2.getOwner());
									}
									aiSabotagedTiles.Add(pTile2.getID());
									// The recorded time is the longest timer set on this tile, or
									// 0 if no timer was lengthened.
									aiSabotagedTileTimes.Add(iBuildingSabotageTime);
									// Every tile hit counts toward the achievement when the
									// achievement's sabotage is this one.
									if (infos().achievement(eAchievement2).meSabotage == eSabotage)
									{
										iAchievementCount2++;
									}
								}						
							}
						}
						if (isHuman() && iAchievementCount2 >= infos().achievement(eAchievement2).miValue)
						{
							gameServer().gameEventsServer().AddAchievement(getPlayer(), eAchievement2);
						}
					}

					// sabotage range
					
					int iEffectLength = pSabotage.miEffectLength;
					// The chain starts at the target tile and walks up to miEffectLength tiles.
					// Base time falls linearly along it: with time 100 and length 4 it is 100, 75,
					// 50 and 25 before the sabotaged-count scaling. It stops at a defended tile
					// after revealing it, when this sabotage triggers defenses.
					if (iEffectLength > 0)
					{
						AchievementType eAchievement2 = infos().getType<AchievementType>("ACHIEVEMENT_MAXIMUM_SURGE");
						int iAchievementCount2 = 0;
						TileServer pTile2 = pTile;
						for (int i = 0; i < iEffectLength; i++)
						{
							if (pTile2.getDefendSabotage() != SabotageType.NONE && pSabotage.mbTriggersDefense)
							{
								pTile2.setRevealDefendSabotage(true);
								break;
							}
							else
							{
								// Unlike the radius pass, this step applies effects to the reached
								// tile without an isClaimed test.
								int iTime = iEffectTime * (iEffectLength - i) / iEffectLength;
								int iBuildingSabotageTime = 0;
								iTime *= 10;
								iTime /= (10 + pTile2.getSabotagedCount(eSabotage));
								if (pSabotage.mbDoubleBuilding && pTile2.getDoubleTime() < iTime)
								{
									pTile2.setDoubleTime(iTime);
									iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);
									if (pTile2.getTeam() == getTeam() && pTile2.getBuildingType() == infos().achievement(eAchievement).meBuilding)
									{
										iAchievementCount++;
									}
								}
								if (pTile2.isOwnerReal() && pTile2.adjacentToHQ(pTile2.getOwner()))
								{
									iTime *= Math.Max(0, pTile2.ownerServer().getAdjacentHQSabotageModifier() + 100);
									iTime /= 100;
								}
								if (pSabotage.mbHalfBuilding && pTile2.getHalfTime() < iTime)
								{
									pTile2.setHalfTime(iTime);
									iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);
								}
								if (pSabotage.mbOverloadBuilding && pTile2.getOverloadTime() < iTime)
								{
									pTile2.setOverloadTime(iTime);
									iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);
								}
								if (pSabotage.mbVirusBuilding)
								{
									if (pTile2.getVirusTime() < iTime)
									{
										pTile2.setVirusTime(iTime);
										iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iTime);

										testVirusAchievement(pTile2);
									}
									if (pTile2.isHologram())
									{
										pTile2.setHologram(false);
										BuildingType eBuildingType = pTile2.getConstructionOrBuildingType();
										if (eBuildingType != BuildingType.NONE && pTile2.isOwnerReal())
										{
											gameServer().gameEventsServer().AddHologramRevealed(pTile2.getOwner(), eBuildingType, pTile.getID());
										}
										if (isHuman())
										{
											gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_DESTROY_HOLOGRAM"));
										}
									}
								}
								if (pSabotage.mbFreezeBuilding)
								{
									int iFreezeTime = iTime;
									if (pTile2.isOwnerReal())
									{
										iFreezeTime *= Math.Max(0, infos().HQ(pTile2.ownerServer().getHQ()).miFrozenEffectModifier + 100);
										iFreezeTime /= 100;
									}
									if (pTile2.getFrozenTime() < iFreezeTime)
									{
										pTile2.setFrozenTime(iFreezeTime);
										pTile2.setFrozenSabotage(eSabotage);
										iBuildingSabotageTime = Math.Max(iBuildingSabotageTime, iFreezeTime);
									}
								}

								aeSabotagedPlayers.Add(pTile2.getOwner());
								if (pTile2.isOwnerReal())
								{
									aeReportPlayers.Add(pTile2.getOwner());
								}
								aiSabotagedTiles.Add(pTile2.getID());
								aiSabotagedTileTimes.Add(iBuildingSabotageTime);
								if (infos().achievement(eAchievement2).meSabotage == eSabotage)
								{
									iAchievementCount2++;
								}
							}

							// Candidates are neighbours this sabotage may hit and that are not
							// already in aiSabotagedTiles, which includes tiles from the radius
							// pass and tiles of destroyed units. Each gets a random 1 to 1000,
							// plus 1000 if undefended. Undefended neighbours therefore always beat
							// defended ones, and the random part decides among them. Because the
							// best value starts at 0, any candidate is picked.
							TileServer pNextTile = null;
							int iBestAdjacentTileValue = 0;
							foreach (TileServer pAdjacentTile in gameServer().tileServerAdjacentAll(pTile2))
							{
								if (canSabotageTile(pAdjacentTile, eSabotage, null) && !aiSabotagedTiles.Contains(pAdjacentTile.getID()))
								{
									int iAdjacentTileValue = gameServer().random().Next(1000) + 1;
									if (pAdjacentTile.getDefendSabotage() == SabotageType.NONE)
									{
										iAdjacentTileValue += 1000;
									}
									if (iAdjacentTileValue > iBestAdjacentTileValue)
									{
										pNextTile = pAdjacentTile;
										iBestAdjacentTileValue = iAdjacentTileValue;
									}
								}
							}
							if (pNextTile != null)
							{
								pTile2 = pNextTile;
							}
							else
							{
								// A dead end with no eligible neighbour ends the chain early.
								break;
							}
						}
						if (isHuman() && iAchievementCount2 >= infos().achievement(eAchievement2).miValue)
						{
							gameServer().gameEventsServer().AddAchievement(getPlayer(), eAchievement2);
						}
					}
				}
				if (isHuman() && iAchievementCount > 1)
				{
					gameServer().gameEventsServer().AddAchievement(getPlayer(), eAchievement);
				}
				
				// sabotage resource

				int iLevelChange = pSabotage.miResourceLevelChange;
				// A negative miResourceLevelChange lowers resource levels. The adjacent-HQ
				// modifier scales it, and a result that rounds to 0 is forced to -1, so at least
				// one step always happens. For example, -3 with a -50 modifier becomes -1.
				if (iLevelChange < 0)
				{
					if (pTile.isClaimed() && pTile.isOwnerReal() && pTile.adjacentToHQ(pTile.getOwner()))
					{
						iLevelChange *= Math.Max(0, pTile.ownerServer().getAdjacentHQSabotageModifier() + 100);
						iLevelChange /= 100;
					}
					if (iLevelChange == 0)
					{
						iLevelChange = -1;
					}

					// Each pass lowers every resource on the tile whose current level allows
					// bombing by one level. A level with mbCanBomb false stops further drops for
					// that resource.
					for (int i = 0; i < -iLevelChange; i++)
					{
						foreach (InfoResource pInfo in infos().resources())
						{
							ResourceLevelType eLevel = pTile.getResourceLevel(pInfo.meType, false);
							if (eLevel > ResourceLevelType.NONE && infos().resourceLevel(eLevel).mbCanBomb)
							{
								pTile.changeResourceLevel(pInfo.meType, -1);
								if (pTile.isClaimed())
								{
									aeSabotagedPlayers.Add(pTile.getOwner());
									if (pTile.isOwnerReal())
									{
										aeReportPlayers.Add(pTile.getOwner());
									}
								}
							}
						}
					}
					if (isHuman())
					{
						// After the drops, this counts resources left at a level that cannot be
						// bombed.
						int iNoBombCount = 0;
						foreach (InfoResource pInfo in infos().resources())
						{
							ResourceLevelType eLevel = pTile.getResourceLevel(pInfo.meType, false);
							if (eLevel > ResourceLevelType.NONE && !infos().resourceLevel(eLevel).mbCanBomb)
							{
								iNoBombCount++;
							}
						}
						if (iNoBombCount > 1)
						{
							gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_NUKE_TWO_RESOURCES_TRACE"));
						}
					}
				}
				
				// special abilities

				int iTakeover = pSabotage.miTakeoverTime;
				// The takeover time is scaled by the adjacent-HQ modifier. If that reduces it to
				// 0, no takeover happens.
				if (iTakeover > 0)
				{
					if (pTile.isClaimed() && pTile.isOwnerReal() && pTile.adjacentToHQ(pTile.getOwner()))
					{
						iTakeover *= Math.Max(0, pTile.ownerServer().getAdjacentHQSabotageModifier() + 100);
						iTakeover /= 100;
					}
					
					if (iTakeover > 0)
					{
						if (isHuman() && pTile.isShowWrongBuilding() && !pTile.showCorrectBuilding(getTeam(), true))
						{
							BuildingType eBuilding = pTile.getBuildingType();
							if (eBuilding != BuildingType.NONE)
							{
								AchievementType eAchievement2 = infos().getType<AchievementType>("ACHIEVEMENT_MUTINY_HIDDEN_OFFWORLD");
								if (infos().achievement(eAchievement2).meBuilding == eBuilding)
								{
									gameServer().gameEventsServer().AddAchievement(getPlayer(), eAchievement2);
								}
							}
						}						
						// The previous owner is recorded before setOwner so the sabotage event can
						// name whose resources changed.
						eResourcesChangedPlayer = pTile.getOwner();
						aeSabotagedPlayers.Add(pTile.getOwner());
						if (pTile.isOwnerReal())
						{
							aeReportPlayers.Add(pTile.getOwner());
						}
						pTile.setOwner(getPlayer(), false);
						// isOwnerReal is read after the owner change. If the tile now reports a
						// real owner, no takeover timer is set, and the tile instead gets a defend
						// time of twice TAKEOVER_DEFEND_TIME.
						pTile.setTakeoverTime(!pTile.isOwnerReal() ? iTakeover : 0);
						if (pTile.isOwnerReal())
						{
							pTile.setDefendTime(infos().Globals.TAKEOVER_DEFEND_TIME * 2);
						}
						
						// achievements
						
						if (isHuman())
						{
							if (pTile.isOwnerReal())
							{
								gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_MUTINY_BACK"));
							}
							else if (pTile.isBuilding())
							{
								// This checks every direction for an adjacent tile this player
								// holds by takeover with the same building type.
								for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
								{
									TileClient pAdjacentTile = gameServer().tileServerAdjacent(pTile, eDirection);
									if (pAdjacentTile != null && pAdjacentTile.isTakeover() && pAdjacentTile.getOwner() == getPlayer())
									{
										if (pAdjacentTile.getBuildingType() == pTile.getBuildingType())
										{
											gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_MUTINY_ADJACENT"));
										}
									}
								}
							}
						}
					}
				}
				
				// unit action

				UnitType eUnit = pSabotage.meUnit;
				if (eUnit != UnitType.NONE)
				{
					HQServer pClosestHQ = findClosestHQServer(pTile);
					// A unit with no plunder quantity starts at the saboteur's closest HQ when one
					// exists. Plunder units, or any unit when there is no HQ, start on the target
					// tile.
					TileServer pCreateTile = (pSabotage.miPlunderQuantity <= 0 && pClosestHQ != null) ? pClosestHQ.tileServer() : pTile;

					UnitServer pUnit = createUnit(eUnit, BuildingType.NONE, pCreateTile);
					if (pUnit != null)
					{
						pUnit.setHarvestQuantity(pSabotage.miHarvestQuantity);
						pUnit.setPlunderQuantity(pSabotage.miPlunderQuantity);
						pUnit.setSabotageType(eSabotage);
						// Only harvesting units get a MINE mission on the target tile, and that
						// marks the saboteur itself as affected.
						if (pUnit.getHarvestQuantity() > 0)
						{
							pUnit.setMissionInfo(MissionType.MINE, pTile.getID(), false);
							aeSabotagedPlayers.Add(getPlayer());
							aeReportPlayers.Add(getPlayer());
						}
					}
				}

				int iDamage = pSabotage.miDamageBuilding;
				if (iDamage > 0)
				{
					// The building type is read before damage, because destroyBuilding replaces
					// the building with a construction, and the market achievement below needs the
					// old type.
					BuildingType eOldBuilding = pTile.getConstructionOrBuildingType();
					
					// Damage is scaled by the same adjacent-HQ percentage as the other effects.
					if (pTile.isClaimed() && pTile.isOwnerReal() && pTile.adjacentToHQ(pTile.getOwner()))
					{
						iDamage *= Math.Max(0, pTile.ownerServer().getAdjacentHQSabotageModifier() + 100);
						iDamage /= 100;
					}
					
					if (pTile.isBuilding())
					{
						destroyBuilding(pTile.buildingServer(), iDamage, false);
					}
					else if (pTile.isConstruction())
					{
						ConstructionServer pConstruction = pTile.constructionServer();
						pConstruction.setDamage(iDamage);
					}
					aeSabotagedPlayers.Add(pTile.getOwner());
					if (pTile.isOwnerReal())
					{
						aeReportPlayers.Add(pTile.getOwner());
					}
					
					// acheivements
					
					if (isHuman())
					{
						if (pTile.getRealOwner() == getPlayer())
						{
							gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_DYNAMITE_OWN_BUILDING"));
						}
						
						AchievementType eAchievement2 = infos().getType<AchievementType>("ACHIEVEMENT_DYNAMITE_OFFWORLD_MARKET");
						if (eOldBuilding == infos().achievement(eAchievement2).meBuilding)
						{
							gameServer().gameEventsServer().AddAchievement(getPlayer(), eAchievement2);
						}
					}
				}
				if (pSabotage.mbReturnClaim)
				{
					returnClaim(pTile, true);
					aeSabotagedPlayers.Add(getPlayer());
					aeReportPlayers.Add(getPlayer());
				}
				if (pSabotage.mbAuctionTile)
				{
					gameServer().startAuction(AuctionType.TILE, pTile.getID(), -1, false);
					aeSabotagedPlayers.Add(getPlayer());
					aeReportPlayers.Add(getPlayer());
				}
				if (pSabotage.mbWrongBuilding)
				{
					pTile.setHologram(true);
					aeSabotagedPlayers.Add(pTile.getOwner());
					// When mbAnnounce is false, the tile's real owner is the one told. When it is
					// true, the owner is told only if ownership is real. The two blocks below
					// follow the same rule.
					if (!pSabotage.mbAnnounce)
					{
						aeReportPlayers.Add(pTile.getRealOwner());
					}
					else if (pTile.isOwnerReal())
					{
						aeReportPlayers.Add(pTile.getOwner());
					}
				}
				if (pSabotage.mbRevealBuilding)
				{
					pTile.setRevealBuilding(getTeam(), true);
					aeSabotagedPlayers.Add(pTile.getOwner());
					if (!pSabotage.mbAnnounce)
					{
						aeReportPlayers.Add(pTile.getRealOwner());
					}
					else if (pTile.isOwnerReal())
					{
						aeReportPlayers.Add(pTile.getOwner());
					}
					if (isHuman())
					{
						// This checks the 3x3 block around the target for another team's hologram.
						int iRange = 1;
						for (int i = -iRange; i <= iRange; i++)
						{
							for (int j = -iRange; j <= iRange; j++)
							{
								TileServer pRangeTile = gameServer().tileServerRange(pTile, i, j, iRange);
								if (pRangeTile != null && pRangeTile.isHologram() && pRangeTile.getTeam() != getTeam())
								{
									gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_REVEALED_HOLOGRAM"));
								}
							}
						}
					}
				}
				if (pSabotage.mbNewResource)
				{
					TerrainGenerator.addResource(gameServer(), pTile, true);
					aeSabotagedPlayers.Add(getPlayer());
					aeReportPlayers.Add(getPlayer());
					// The saboteur is recorded as the claim-block player, with a
					// NEW_RESOURCE_CLAIM_BLOCK_TIME timer, on the tile that just gained a
					// resource.
					pTile.setClaimBlockPlayer(getPlayer());
					pTile.setClaimBlockTime(infos().Globals.NEW_RESOURCE_CLAIM_BLOCK_TIME);
					
					// acheivements
					
					if (isHuman() && pTile.getResourceCount() > 1)
					{
						gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_MULTIPLE_NEW_RESOURCES"));
					}
				}
				if (pSabotage.mbDefendSabotage)
				{
					// This installs the sabotage as the tile's defense. A later sabotage with
					// mbTriggersDefense aimed at the tile then takes the caught path above.
					pTile.setDefendSabotage(eSabotage);
					aeSabotagedPlayers.Add(pTile.getOwner());
					if (!pSabotage.mbAnnounce)
					{
						aeReportPlayers.Add(pTile.getRealOwner());
					}
					else if (pTile.isOwnerReal())
					{
						aeReportPlayers.Add(pTile.getOwner());
					}
					if (isHuman() && pTile.getOwner() == getPlayer() && pTile.getRealOwner() != getPlayer())
					{
						gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_DEFEND_MUTINY_BUILDING"));
					}
				}
				// Sabotaged counts feed the 10 + count divisor used for effect times, so repeated
				// sabotage of one type on a tile grows weaker. The target is raised first and
				// skipped in the loop.
				pTile.incrementSabotagedCount(eSabotage);
				foreach (int iTileID in aiSabotagedTiles)
				{
					TileServer pTile2 = gameServer().tileServer(iTileID);
					if (pTile2 != pTile)
					{
						pTile2.incrementSabotagedCount(eSabotage);
					}
				}
				if (pTile.isClaimed() && pTile.isOwnerReal() && isHuman() && !pTile.ownerServer().isHumanTeam())
				{
					// There is a one in five chance, drawn from randomMisc, of the AI target
					// quipping.
					if (gameServer().randomMisc().Next(5) == 0)
					{
						pTile.ownerServer().AI_quip(getPlayer(), infos().character(pTile.ownerServer().getCharacter()).meQuipHitSabotage);
					}
				}
				
				// One stats event is added per affected player.
				foreach (PlayerType eSabotagedPlayer in aeSabotagedPlayers)
				{
					gameServer().statsServer().addEvent(getPlayer(), StatEventType.SABOTAGE, (int)eSabotagedPlayer, (int)eSabotage, -1, -1);
				}
				
				gameServer().gameEventsServer().AddSabotageEvent(pTile, getPlayer(), eResourcesChangedPlayer, aiSabotagedTiles, aiSabotagedUnits, aiSabotagedTileTimes, aeReportPlayers, eSabotage);
			}
			
			// This runs after either path. After a caught attempt, aeSabotagedPlayers holds just
			// the defending owner.
			if (pSabotage.mbHostile)
			{
				foreach (PlayerType eSabotagedPlayer in aeSabotagedPlayers)
				{
					gameServer().playerServer(eSabotagedPlayer).incrementSabotagedCount();
					gameServer().statsServer().changeStat(StatsType.SABOTAGING, 0, getPlayer(), (int)eSabotagedPlayer, 1);
					gameServer().statsServer().changeStat(StatsType.SABOTAGED, 1, eSabotagedPlayer, (int)eSabotage, 1);
				}
				gameServer().statsServer().changeStat(StatsType.SABOTAGED, 0, getPlayer(), (int)eSabotage, 1);
			}
		}
		
		/// <summary>
		/// Called right after a virus timer is lengthened on a tile. It awards the achievement to a
		/// human saboteur when the building's revenue, from calculateRevenue, comes out negative.
		/// </summary>
		private void testVirusAchievement(TileServer pTile)
		{
			if (!isHuman())
			{
				return;
			}

			if (!pTile.isOwnerReal())
			{
				return;
			}
			
			BuildingServer pBuilding = pTile.buildingServer();
			if (pBuilding != null)
			{
				int iValue = gameServer().calculateRevenue(pBuilding.getType(), pTile, pBuilding.getOwner(), pBuilding.getConnections(), false, false, 0, 0, 100, false);
				if (iValue < 0)
				{
					gameServer().gameEventsServer().AddAchievement(getPlayer(), infos().getType<AchievementType>("ACHIEVEMENT_NETWORK_VIRUS_UNPROFITABLE"));
				}
			}
		}

		/// <summary>
		/// Founds an HQ on pTile and returns it, or null when canFound fails. The first founding
		/// also sets the claim bonus by found order, records the turn, grants found money or debt
		/// on reveal-map games, and applies on-found perks in campaigns. Each founding makes every
		/// map tile visible to the player. The HQ counts as founded, through makeHQFounded, only
		/// once the player holds 1 + miExtraHQs HQs.
		/// </summary>
		public virtual HQServer found(TileServer pTile, HQType eHQ)
		{
			using (new UnityProfileScope("PlayerServer.found"))
			{
				using (new UnityProfileScope("PlayerServer.canFound"))
				{
					if (!canFound(pTile, eHQ))
					{
						return null;
					}
				}
				using (new UnityProfileScope("PlayerServer.setFoundHQStats"))
				{
					setHQ(eHQ);
					// getNumHQs() is read before createHQ, so 0 means this is the player's first
					// HQ.
					if (getNumHQs() == 0)
					{
						// countPlayersStarted() + 1 is this player's place in the founding order.
						setHQClaimBonus(gameServer().getFoundOrderClaimBonus(gameServer().countPlayersStarted() + 1));

						gameServer().statsServer().changeStat(StatsType.MISCELLANEOUS, 11, getPlayer(), 0, gameServer().getTurnCount());

						if (gameServer().isGameOption(GameOptionType.REVEAL_MAP))
						{
							int iAmount = gameServer().getFoundMoney();
							if (iAmount > 0)
							{
								changeMoney(iAmount);
								gameServer().statsServer().changeStat(StatsType.MISCELLANEOUS, 0, getPlayer(), 0, iAmount);
							}
							else if (iAmount < 0)
							{
								// Debt is kept as a non-positive number, so a negative found
								// amount is added to it as it stands.
								changeDebt(iAmount);
								gameServer().statsServer().changeStat(StatsType.MISCELLANEOUS, 1, getPlayer(), 0, iAmount);
							}
						}

						if (gameServer().isCampaign())
						{
							// The footprint tile IDs are collected so on-found perks know which
							// tiles the HQ covers.
							IEnumerable<TileClient> aTiles = HQClient.getHQFootprint(pTile, gameClient(), infos().HQ(eHQ));
							HashSet<int> siTiles = new HashSet<int>();
							aTiles.ForEach(tile => siTiles.Add(tile.getID()));

							for (PerkType ePerk = 0; ePerk < infos().perksNum(); ePerk++)
							{
								if (infos().perk(ePerk).mbOnFound)
								{
									for (int iCount = getPerkCount(ePerk), j = 0; j < iCount; j++)
									{
										doPerk(ePerk, pTile, siTiles);
									}
								}
							}
						}
					}
				}

				HQServer pHQ = createHQ(pTile);

				using (new UnityProfileScope("PlayerServer.foundIncreaseVisibility"))
				{
					gameServer().tileServerAll().ForEach(tile => tile.increaseVisibility(getPlayer(), VisibilityType.VISIBLE));
				}

				using (new UnityProfileScope("PlayerServer.makeHQFounded"))
				{
					// Equality fires exactly once: on the founding that brings the count to the HQ
					// type's required total.
					if (getNumHQs() == 1 + infos().HQ(getHQ()).miExtraHQs)
					{
						makeHQFounded(pTile);
					}
				}
				return pHQ;
			}
		}
		
		/// <summary>
		/// Pays the resource costs for the current level, raises the HQ level, grants that level's
		/// claims, adds each sabotage type's upgrade charges from the HQ info, and applies
		/// on-upgrade perks in campaigns at the starting HQ tile. An AI player quips when it is the
		/// first to reach the new level.
		/// </summary>
		public virtual void upgrade()
		{
			if (!canUpgrade(true))
			{
				return;
			}
			
			for (ResourceType eType = 0; eType < infos().resourcesNum(); eType++)
			{
				// The cost is looked up with the level before incrementHQLevel, and it is recorded
				// in stats at 1000 per whole unit.
				int iCost = getUpgradeResourceCost(eType, getHQLevel());
				if (iCost > 0)
				{
					spend(eType, iCost);
					gameServer().statsServer().changeStat(StatsType.RESOURCE, 7, getPlayer(), (int)eType, iCost * 1000);
				}
			}
		
			incrementHQLevel();
			changeClaims(getLevelClaims(getHQLevel()));
			// The claim bonus is cleared once the HQ reaches the bonus level.
			if (getHQClaimBonus() == getHQLevel())
			{
				setHQClaimBonus(HQLevelType.NONE);
			}
			
			for (SabotageType eSabotage = 0; eSabotage < infos().sabotagesNum(); eSabotage++)
			{
				changeSabotageCount(eSabotage, infos().HQ(getHQ()).maiUpgradeSabotage[(int)eSabotage]);
			}
			
			// immediately apply on-upgrade perks
			if (gameServer().isCampaign())
			{
				TileServer pTile = startingHQServer().tileServer();
				foreach (InfoPerk pInfo in infos().perks())
				{
					if (pInfo.mbOnUpgrade)
					{
						for (int iCount = getPerkCount(pInfo.meType), j = 0; j < iCount; j++)
						{
							doPerk(pInfo.meType, pTile, null);
						}
					}
				}
			}
			
			gameServer().gameEventsServer().AddHQUpgrade(getPlayer(), getHQLevel());
			
			gameServer().statsServer().addEvent(getPlayer(), StatEventType.UPGRADE, (int)getHQLevel(), -1, -1, -1);
			
			if (!isHumanTeam())
			{
				// take note if this is the bot with the highest upgrade level to say a quip
				bool bFirst = true;
				foreach (PlayerServer pPlayer in gameServer().getPlayerServerAliveAll())
				{
					// Ties count: another alive player at the same level is enough to cancel the
					// quip.
					if (pPlayer.getPlayer() != getPlayer() && (pPlayer.getHQLevel() >= getHQLevel()))
					{
						// at least one other player has the same (or a higher) upgrade level
						bFirst = false;
						break;
					}
				}
				if (bFirst)
				{
					TextType eQuip = infos().character(getCharacter()).maeQuipUpgradeFirst[(int)getHQLevel()];
					if (eQuip != TextType.NONE)
					{
						AI_quip(PlayerType.NONE, eQuip);
					}
				}
			}
		}

		public virtual void startClaim(TileServer pTile)
		{
			if (!canClaimTile(pTile))
			{
				return;
			}
			if (infos().rulesSet(gameServer().getRulesSet()).mbNoClaiming)
			{
				return;
			}

			// A plain claim takes no building and spends nothing.
			finishClaim(pTile, BuildingType.NONE, false);
		}

		/// <summary>
		/// Claims pTile when this player does not own it yet, using one claim and recording the
		/// first claim turn only if none is set (0). Then it either starts a construction of
		/// eBuilding, paying the cost when bSpend is set, or reports a finished claim. It returns
		/// false only when the claim check fails.
		/// </summary>
		public virtual bool finishClaim(TileServer pTile, BuildingType eBuilding, bool bSpend)
		{
			if (pTile.getOwner() != getPlayer())
			{
				if (!canClaimTile(pTile))
				{
					return false;
				}
				changeClaims(-1);
				pTile.setOwner(getPlayer(), true);
				if (pTile.getFirstClaimTurn() == 0)
				{
					pTile.setFirstClaimTurn(gameClient().getTurnCount());
				}
			}
			if (eBuilding != BuildingType.NONE)
			{
				createConstruction(eBuilding, pTile, bSpend);
				gameServer().gameEventsServer().AddConstructionStarted(getPlayer(), eBuilding, pTile.getID());
			}
			else
			{
				gameServer().gameEventsServer().AddClaimFinish(getPlayer(), pTile.getID());
			}
			return true;
		}

		/// <summary>
		/// Refunds one claim and clears the double-building and takeover timers, which belong to
		/// the old owner. A building standing there keeps the claim, so none is left without an owner.
		/// </summary>
		public virtual void returnClaim(TileServer pTile, bool bSabotage)
		{
			if (!canReturnClaim(pTile, bSabotage) || pTile.isBuilding())
			{
				return;
			}
			pTile.setOwner(PlayerType.NONE, true);
			changeClaims(1);
			pTile.setDoubleTime(0);
			pTile.setTakeoverTime(0);
		}

		public virtual void cancelConstruct(TileServer pTile)
		{
			if (!canCancelConstruct(pTile))
			{
				return;
			}
			// Unit IDs are copied into a set before any unit is killed, so the loop does not
			// enumerate getUnitList() while units are removed.
			HashSet<int> aiUnits = new HashSet<int>();
			foreach (int iID in getUnitList())
			{
				aiUnits.Add(iID);
			}
			foreach (int iID in aiUnits)
			{
				UnitServer pUnit = gameServer().unitServer(iID);
				// This kills every one of this player's units whose CONSTRUCT mission targets this
				// tile.
				if (pUnit.getMissionInfo().meMission == MissionType.CONSTRUCT && pUnit.getMissionInfo().miData == pTile.getID())
				{
					killUnit(pUnit, true, false);
				}
			}
		}

		/// <summary>
		/// Needs at least one HQ. On a potential HQ connection, the tile is claimed and
		/// construction starts at once, paid in full. Otherwise only the claim happens, and a
		/// CLAIM_UNIT carrying eBuilding leaves the closest HQ with a CONSTRUCT mission to the
		/// tile. AI players refresh their rates after a success.
		/// </summary>
		public virtual bool construct(TileServer pTile, BuildingType eBuilding)
		{
			if (!canConstruct(pTile, eBuilding))
			{
				return false;
			}
			bool bConstructed = false;
			HQServer pHQ = findClosestHQServer(pTile);
			if (pHQ != null)
			{
				if (pTile.isPotentialHQConnection(getPlayer()))
				{
					if (finishClaim(pTile, eBuilding, true))
					{
						bConstructed = true;
					}
				}
				else
				{
					if (finishClaim(pTile, BuildingType.NONE, false))
					{
						UnitServer pUnit = createUnit(infos().Globals.CLAIM_UNIT, eBuilding, pHQ.tileServer());
						if (pUnit != null)
						{
							pUnit.setMissionInfo(MissionType.CONSTRUCT, pTile.getID(), false);
						}
						bConstructed = true;
					}
				}
			}
			if (bConstructed && !isHuman())
			{
				AI_updateRates();
			}
			return bConstructed;
		}

		public virtual void sendPatent(PatentType ePatent, PlayerType ePlayer)
		{
			if (!canSendPatent(ePatent, ePlayer))
			{
				return;
			}
			// The patent's lab acquisition moves from this player to ePlayer.
			setPatentAcquiredLab(ePatent, false);
			gameServer().playerServer(ePlayer).setPatentAcquiredLab(ePatent, true);
			gameServer().gameEventsServer().AddPatentSent(getPlayer(), ePlayer, ePatent);
		}

		public virtual void patent(PatentType ePatent)
		{
			// The order completes in doUpdate, which then grants the patent.
			addOrder(OrderType.PATENT, infos().patent(ePatent).miTime, (int)ePatent);
		}
		#endregion

		public PlayerServer(GameServer pGame, PlayerType ePlayer) : base(pGame, ePlayer)
		{
		}

		public virtual GameServer gameServer()
		{
			return (GameServer)mGame;
		}

		public virtual List<PlayerServer> getAliveTeammatesAll()
		{
			// The list includes this player itself.
			return gameServer().getPlayerServerAliveAll().FindAll(p => p.getTeam() == getTeam());
		}

		// Money never goes below zero: what it lacks is borrowed as debt.
		public virtual void changeMoney(int iChange)
		{
			// For example, with 30 money a change of -50 gives -20: debt changes by -20 and money
			// is set to 0.
			miMoney += iChange;
			if (miMoney < 0)
			{
				changeDebt(miMoney);
				miMoney = 0;
			}
		}

		public virtual void changeDebt(int iChange)
		{
			miDebt += iChange;
		}

		public virtual void payDebt()
		{
			if (!canPayDebt())
			{
				return;
			}
			// Debt is non-positive, so -getDebt() is the amount owed. With DEBT_PAYMENT 100 and
			// debt -60, the payment is 60: money falls by 60 and debt rises to 0.
			int iPayment = Math.Min(infos().Globals.DEBT_PAYMENT, -getDebt());
			changeMoney(-iPayment);
			changeDebt(iPayment);
		}

		public virtual void changeResourceStockpile(ResourceType eResource, int iChange)
		{
			maiResourceStockpile[(int)eResource] += iChange;
		}

		public virtual void changeWholeResourceStockpile(ResourceType eResource, int iChange)
		{
			// Whole units become the 1000-per-unit stored amount.
			changeResourceStockpile(eResource, iChange * 1000);
		}

		// What the stockpile lacks is bought on the market.
		public virtual void spend(ResourceType eResource, int iQuantity)
		{
			// For example, needing 5 with 3 whole in stock means 2 are bought and paid for. The
			// stockpile then changes by 2 - 5 = -3 whole units, so the bought units are used at
			// once and never added.
			int iShort = Math.Max(0, iQuantity - getWholeResourceStockpile(eResource, false));
			if (iShort > 0)
			{
				changeMoney(-gameServer().marketServer().buy(eResource, iShort));
			}
			changeWholeResourceStockpile(eResource, iShort - iQuantity);
		}

		// iQuantity > 0 buys, as much as the money pays for; < 0 sells, as much as the stockpile holds. Returns the
		// quantity traded; without bPartial a trade that cannot go through in full does nothing.
		public virtual int trade(ResourceType eResource, int iQuantity, bool bPartial)
		{
			MarketServer pMarket = gameServer().marketServer();
			// Buys start at 0. Sells are clamped to what is held: selling 10 with 4 held gives -4.
			int iTrade = Math.Min(0, Math.Max(iQuantity, -getWholeResourceStockpile(eResource, false)));
			// Each further unit is added only while the total cost for iTrade + 1 still fits the
			// money. For example, buying 5 when only 3 are affordable gives 3.
			while (iTrade >= 0 && iTrade < iQuantity && pMarket.calculateBuyCost(eResource, iTrade + 1) <= getMoney(false))
			{
				iTrade++;
			}
			// Without bPartial, a shortened trade such as 3 of 5, or -4 of -10, returns 0 and
			// changes nothing.
			if (iTrade == 0 || (!bPartial && iTrade != iQuantity))
			{
				return 0;
			}
			// Buying charges the market cost and selling adds the market proceeds; the stockpile
			// then moves by iTrade.
			changeMoney((iTrade > 0) ? -pMarket.buy(eResource, iTrade) : pMarket.sell(eResource, -iTrade));
			changeWholeResourceStockpile(eResource, iTrade);
			return iTrade;
		}

		/// <summary>
		/// aiResources is indexed by resource type, and spend buys whatever the stockpile lacks.
		/// </summary>
		private void pay(int iMoney, IList<int> aiResources)
		{
			changeMoney(-iMoney);
			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
			{
				spend(eResource, aiResources[(int)eResource]);
			}
		}

		public virtual void buyShares(PlayerType ePlayer)
		{
			if (!canBuyShares(ePlayer, true))
			{
				return;
			}
			changeMoney(-getBuySharePrice(ePlayer));
			maiSharesOwned[(int)ePlayer]++;
		}

		public virtual void sellShares(PlayerType ePlayer)
		{
			if (!canSellShares(ePlayer))
			{
				return;
			}
			changeMoney(getSellSharePrice(ePlayer));
			maiSharesOwned[(int)ePlayer]--;
		}

		// The buyer pays every other holder for its shares and takes them all; the bought company becomes a subsidiary.
		public virtual void buyout(PlayerType ePlayer)
		{
			if (!canBuyout(ePlayer, true))
			{
				return;
			}
			// The per-share price is read before any holdings change.
			int iPrice = getBuySharePrice(ePlayer);
			changeMoney(-getTotalBuyoutPrice(ePlayer));
			// The buyer's own count is zeroed before the loop, which also visits the buyer, so it
			// is not paid for its own shares.
			maiSharesOwned[(int)ePlayer] = 0;
			foreach (PlayerServer pPlayer in gameServer().getPlayerServerAll())
			{
				pPlayer.changeMoney(pPlayer.getSharesOwned(ePlayer) * iPrice);
				pPlayer.maiSharesOwned[(int)ePlayer] = 0;
			}
			// After all holders are paid and cleared, the buyer holds the full initial share
			// count.
			maiSharesOwned[(int)ePlayer] = gameServer().getInitialShares();
			gameServer().playerServer(ePlayer).mbSubsidiary = true;
		}

		public virtual void buyColonyModule(ModuleType eModule)
		{
			if (!canBuyColonyModule(eModule))
			{
				return;
			}
			pay(getModuleMoneyCost(eModule), infos().module(eModule).maiResourceCost);
			gameServer().addColonyModule(eModule);
		}

		public virtual void buyColonyShares()
		{
			if (!canBuyColonyShares(true))
			{
				return;
			}
			changeMoney(-gameServer().getSharePrice());
			miColonyShares++;
		}

		public virtual void supplyWholesale(int iSlot)
		{
			if (!canSupplyWholesale(iSlot))
			{
				return;
			}
			pay(getWholesaleMoneyCost(iSlot), gameServer().buildWholesaleSlotResourceCost(iSlot));
			// Supplying a wholesale slot also earns one colony share.
			miColonyShares++;
			gameServer().supplyWholesaleSlot(iSlot);
		}

		public virtual void blackMarket(BlackMarketType eBlackMarket)
		{
			if (!canBlackMarket(eBlackMarket))
			{
				return;
			}
			InfoBlackMarket pInfo = infos().blackMarket(eBlackMarket);
			changeMoney(-getBlackMarketCost(eBlackMarket));
			if (pInfo.meSabotage != SabotageType.NONE)
			{
				changeSabotageCount(pInfo.meSabotage, pInfo.miSabotageCount);
			}
			changeClaims(pInfo.miNewClaims);
			// This accumulates onto any pending bond rating change.
			miBondRatingChange += pInfo.miBondRatingChange;
		}

		public virtual void changeSabotageCount(SabotageType eSabotage, int iChange)
		{
			maiSabotageCount[(int)eSabotage] += iChange;
		}

		public virtual void incrementSabotagedCount()
		{
			miSabotagedCount++;
		}

		public virtual void changePerkCount(PerkType ePerk, int iChange)
		{
			maiPerkCount[(int)ePerk] += iChange;
		}

		// Money is all a perk gives here; pTile and siTiles say where it is applied.
		public virtual void doPerk(PerkType ePerk, TileServer pTile, HashSet<int> siTiles)
		{
			changeMoney(infos().perk(ePerk).miMoney);
		}

		public virtual void setPatentAcquiredLab(PatentType ePatent, bool bAcquired)
		{
			if (bAcquired)
			{
				maePatentAcquiredLab.Add(ePatent);
			}
			else
			{
				maePatentAcquiredLab.Remove(ePatent);
			}
		}

		public virtual void scan(TileServer pTile)
		{
			if (!canScan(pTile))
			{
				return;
			}
			// This makes every tile within innerScanRange() of pTile visible to this player.
			foreach (TileServer pLoopTile in gameServer().tileServerRangeIterator(pTile, innerScanRange()))
			{
				pLoopTile.increaseVisibility(getPlayer(), VisibilityType.VISIBLE);
			}
		}

		public virtual void increaseBid()
		{
			if (canBid())
			{
				gameServer().increaseAuctionBid(getPlayer());
			}
		}

		public virtual void setHQ(HQType eHQ)
		{
			meHQ = eHQ;
		}

		public virtual void incrementHQLevel()
		{
			meHQLevel++;
		}

		public virtual void setHQClaimBonus(HQLevelType eLevel)
		{
			meHQClaimBonus = eLevel;
		}

		public virtual void changeClaims(int iChange)
		{
			miClaims += iChange;
		}

		// The HQ's footprint becomes the player's and is marked with the HQ.
		public virtual HQServer createHQ(TileServer pTile)
		{
			// One ID from nextID names the HQ in the dictionary and is stamped on each footprint
			// tile.
			int iID = gameServer().nextID();
			HQServer pHQ = new HQServer(gameServer(), iID, getPlayer(), pTile, getHQ());
			gameServer().getHQDictionary().Add(iID, pHQ);
			foreach (TileServer pLoop in HQClient.getHQFootprint(pTile, gameClient(), infos().HQ(getHQ())))
			{
				pLoop.setOwner(getPlayer(), true);
				pLoop.setHQID(iID);
			}
			return pHQ;
		}

		// First level: its claims, and the initial stockpile plus the resource bonus of the footprint.
		public virtual void makeHQFounded(TileServer pTile)
		{
			incrementHQLevel();
			changeClaims(getLevelClaims(getHQLevel()));
			List<TileClient> aTiles = HQClient.getHQFootprint(pTile, gameClient(), infos().HQ(getHQ())).ToList();
			for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
			{
				// For each resource, the amount is the HQ's initial stockpile plus the resource
				// bonus summed over every footprint tile, in whole units.
				changeWholeResourceStockpile(eResource, infos().HQ(getHQ()).maiInitialStockpile[(int)eResource] + aTiles.Sum(p => HQClient.resourceBonus(eResource, p, getPlayer(), getHQ(), gameServer(), infos())));
			}
		}

		// null while the player has no HQ.
		public virtual HQServer startingHQServer()
		{
			return (getNumHQs() == 0) ? null : gameServer().hqServer(getHQList().First());
		}

		public virtual HQServer findClosestHQServer(TileClient pTile)
		{
			// Orders HQs by step distance to pTile and returns the nearest, or null with no HQs.
			// Because LINQ OrderBy is stable, ties go to the earlier HQ in getHQList().
			return getHQList().Select(i => gameServer().hqServer(i)).OrderBy(p => Utils.stepDistanceTile(p.tileServer(), pTile)).FirstOrDefault();
		}

		// bSpend: pays the base cost in money and the resource cost through the stockpile.
		public virtual ConstructionServer createConstruction(BuildingType eBuilding, TileServer pTile, bool bSpend)
		{
			// Resource costs go through spend, so shortages are bought from the market before the
			// money cost is charged.
			if (bSpend)
			{
				for (ResourceType eResource = 0; eResource < infos().resourcesNum(); eResource++)
				{
					spend(eResource, getBuildingResourceCost(eBuilding, eResource));
				}
				changeMoney(-getBuildingMoneyCost(eBuilding, true));
			}
			// The construction is registered under a fresh ID, and the tile points at it through
			// that ID.
			int iID = gameServer().nextID();
			ConstructionServer pConstruction = new ConstructionServer(gameServer(), iID, pTile, eBuilding);
			gameServer().getConstructionDictionary().Add(iID, pConstruction);
			pTile.setConstructionID(iID);
			return pConstruction;
		}

		// The building falls back to an unpaid construction of its type, delayed by the damage.
		public virtual void destroyBuilding(BuildingServer pBuilding, int iDamage, bool bEvent)
		{
			pBuilding.scrap();
			// The construction is created with bSpend false, so rebuilding costs nothing and only
			// the damage delays it.
			createConstruction(pBuilding.getType(), pBuilding.tileServer(), false).setDamage(iDamage);
		}

		public virtual UnitServer createUnit(UnitType eUnit, BuildingType eBuilding, TileServer pTile)
		{
			UnitServer pUnit = new UnitServer(gameServer(), gameServer().nextID(), getPlayer(), pTile, eUnit, eBuilding);
			gameServer().getUnitDictionary().Add(pUnit.getID(), pUnit);
			return pUnit;
		}

		public virtual void killUnit(UnitServer pUnit, bool bDestroyed, bool bEvent)
		{
			gameServer().getUnitDictionary().Remove(pUnit.getID());
		}

		public virtual void addOrder(OrderType eOrder, int iTime, int iData)
		{
			// Time is stored times ten: miTime 5 becomes 50, and with an order rate of 10 the
			// order completes on the fifth doUpdate.
			maOrders.Add(new OrderInfo { meType = eOrder, miData1 = iData, miTime = iTime * 10 });
		}

		// Orders work off their rate; a finished PATENT order gives its patent.
		public virtual void doUpdate()
		{
			// This iterates a copy, because finished orders are removed from maOrders inside the
			// loop.
			foreach (OrderInfo pOrder in maOrders.ToList())
			{
				pOrder.miTime -= getOrderRate(pOrder.meType);
				if (pOrder.miTime <= 0)
				{
					maOrders.Remove(pOrder);
					if (pOrder.meType == OrderType.PATENT)
					{
						setPatentAcquiredLab((PatentType)pOrder.miData1, true);
					}
				}
			}
		}
	}
}
