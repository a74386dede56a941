namespace Offworld.GameCore
{
	// A game event announced or running: miDelay updates until it starts, then miTime updates left.
	public class EventGameTime
	{
		public EventGameType meEventGame;
		public PlayerType mePlayer;
		public int miDelay;
		public int miMultiplier;
		public int miTime;
	}
}
