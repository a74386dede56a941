using System;
using System.Linq;
using Offworld.GameCore;
using Xunit;

// The first commit's AI shares one static list between players, so games do not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Offworld.GameCore.Tests
{
	// Makes a game the way the example does: one human and three AI players on a small map, the
	// shipped data, a fixed seed.
	public static class TestGame
	{
		public static readonly Infos INFOS = new Infos(Infos.DEFAULT_PATH);

		public static GameServer make(Action<GameSettings> setup = null)
		{
			GameSettings pSettings = new GameSettings { miWidth = 20, miHeight = 20, miSeed = 7 };
			for (int i = 0; i < 4; i++)
			{
				pSettings.maPlayers.Add(new GameSettings.PlayerSettings { mbHuman = (i == 0), mePersonality = (PersonalityType)(i % 2), meCharacter = (CharacterType)(i % 2), miTeam = i });
			}
			setup?.Invoke(pSettings);
			return new GameServer(pSettings, INFOS);
		}

		public static T type<T>(string zType)
		{
			return INFOS.getType<T>(zType);
		}

		// Founds an HQ of the first type for the player on the first tile that allows it, from
		// the given tile id on.
		public static HQServer found(GameServer pGame, PlayerType ePlayer, int iFrom = 0)
		{
			PlayerServer pPlayer = pGame.playerServer(ePlayer);
			return pPlayer.found(pGame.tileServerAll().Skip(iFrom).First(pTile => pPlayer.canFound(pTile, (HQType)0)), (HQType)0);
		}
	}
}
