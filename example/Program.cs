/*
 * Sets up a seeded 20 by 20 game with four players, only the first of them human, and plays the
 * human's opening by hand. The human founds the first HQ type on the first tile that allows it,
 * claims one neighbouring tile, builds the first allowed building on the nearest tile that takes
 * one, and tries the first patent. The game then runs 300 updates, in which the AI players act,
 * and the human buys and uses a sabotage once partway. At the end it prints the event log, the
 * market prices and each player's state.
 */
using System;
using System.Linq;
using Offworld.GameCore;

namespace Offworld.Example
{
	// Starts a game with one human and three AI players, has the human act, runs the updates and
	// prints what happened.
	public static class Program
	{
		public static void Main()
		{
			GameSettings pSettings = new GameSettings { miWidth = 20, miHeight = 20, miSeed = 7 };
			for (int i = 0; i < 4; i++)
			{
				// Player 0 is the only human. Personality and character alternate between the
				// first two data entries, and every player gets its own team, so this is not a
				// team game.
				pSettings.maPlayers.Add(new GameSettings.PlayerSettings { mbHuman = (i == 0), mePersonality = (PersonalityType)(i % 2), meCharacter = (CharacterType)(i % 2), miTeam = i });
			}
			GameServer pGame = new GameServer(pSettings, new Infos(Infos.DEFAULT_PATH));
			Infos pInfos = pGame.infos();
			PlayerServer pHuman = pGame.playerServer((PlayerType)0);

			HQType eHQ = (HQType)0;
			// First throws if no tile on the map allows founding this HQ type.
			HQServer pHQ = pHuman.found(pGame.tileServerAll().First(pTile => pHuman.canFound(pTile, eHQ)), eHQ);
			Console.WriteLine("Human founded at " + pHQ.tileServer().getX() + ", " + pHQ.tileServer().getY());

			TileServer pClaim = pGame.tileServerAdjacentAll(pHQ.tileServer()).FirstOrDefault(pTile => pHuman.canClaimTile(pTile));
			if (pClaim != null)
			{
				pHuman.startClaim(pClaim);
			}
			// Tiles are tried nearest the HQ first, and the loop stops at the first building
			// actually constructed.
			foreach (TileServer pTile in pGame.tileServerAll().OrderBy(pTile => Utils.stepDistanceTile(pTile, pHQ.tileServer())))
			{
				BuildingType eBuilding = Enumerable.Range(0, (int)pInfos.buildingsNum()).Select(i => (BuildingType)i).FirstOrDefault(e => pHuman.canConstruct(pTile, e), BuildingType.NONE);
				if (eBuilding != BuildingType.NONE && pHuman.construct(pTile, eBuilding))
				{
					Console.WriteLine("Human constructs " + pInfos.building(eBuilding).zType + " at " + pTile.getX() + ", " + pTile.getY());
					break;
				}
			}
			pHuman.patent((PatentType)0);

			for (int i = 0; i < 300; i++)
			{
				pGame.doUpdate();
				// The check comes after the update, so the sabotage happens after the 61st update.
				if (i == 60)
				{
					BlackMarketType eOffer = pInfos.getType<BlackMarketType>("BLACK_MARKET_DYNAMITE");
					BuildingServer pTarget = pGame.getBuildingDictionary().Values.FirstOrDefault(pBuilding => pBuilding.getOwner() != pHuman.getPlayer());
					if (pTarget != null && pHuman.canBlackMarket(eOffer))
					{
						pHuman.blackMarket(eOffer);
						pHuman.sabotage(pTarget.tileServer(), pInfos.blackMarket(eOffer).meSabotage);
						Console.WriteLine("Human sabotages the building at " + pTarget.getX() + ", " + pTarget.getY());
					}
				}
			}

			foreach (GameEvent pEvent in pGame.gameEventsServer().maEvents)
			{
				Console.WriteLine(pEvent);
			}
			// Prices away from the data's market prices show what the players bought and sold.
			Console.WriteLine("Market: " + string.Join(", ", pInfos.resources().Select(pInfo => pInfo.zType + " " + pGame.marketServer().getWholePrice(pInfo.meType) + " (from " + pInfo.miMarketPrice + ")")));
			foreach (PlayerServer pPlayer in pGame.getPlayerServerAll())
			{
				HQServer pPlayerHQ = pPlayer.startingHQServer();
				Console.WriteLine(pPlayer.getRealName() + (pPlayer.isHuman() ? " (human)" : " (AI)") + (pPlayerHQ == null ? ", no HQ" : ", HQ at " + pPlayerHQ.tileServer().getX() + ", " + pPlayerHQ.tileServer().getY()) + ": money " + pPlayer.getMoney(false) + ", stockpile " + string.Join(" ", pInfos.resources().Select(pInfo => pPlayer.getWholeResourceStockpile(pInfo.meType, false))) + ", HQ level " + pPlayer.getHQLevelInt() + ", buildings " + string.Join(" ", pPlayer.getBuildingList().Select(iID => pInfos.building(pGame.buildingServer(iID).getType()).zType)));
			}
		}
	}
}
