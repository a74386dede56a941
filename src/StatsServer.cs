/*
 * Records stat events and stat changes as tuples in call order, with no summing, merging or
 * checking. Both lists are public, and each tuple keeps its method's arguments in the order given.
 */
using System.Collections.Generic;

namespace Offworld.GameCore
{
	public class StatsServer
	{
		public List<(PlayerType, StatEventType, int, int, int, int)> maEvents = new List<(PlayerType, StatEventType, int, int, int, int)>();
		public List<(StatsType, int, PlayerType, int, int)> maStats = new List<(StatsType, int, PlayerType, int, int)>();

		public virtual void addEvent(PlayerType ePlayer, StatEventType eEvent, int iData1, int iData2, int iData3, int iData4)
		{
			maEvents.Add((ePlayer, eEvent, iData1, iData2, iData3, iData4));
		}

		public virtual void changeStat(StatsType eStat, int iSubType, PlayerType ePlayer, int iIndex, int iChange)
		{
			maStats.Add((eStat, iSubType, ePlayer, iIndex, iChange));
		}
	}
}
