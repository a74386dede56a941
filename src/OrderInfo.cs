namespace Offworld.GameCore
{
	public class OrderInfo
	{
		public OrderType meType;
		public int miData1;
		// Tenths of a turn left; an order loses its rate (10 at the normal speed) each update.
		public int miTime;
	}
}
