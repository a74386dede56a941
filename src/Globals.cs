/*
 * Static data and factory for the running game, set by GameServer.
 */
namespace Offworld.GameCore
{
	public static class Globals
	{
		public static Infos Infos;
		public static GameFactory Factory;
	}
}
