/*
 * Holds a unit's mission kind and its datum, NONE and -1 by default.
 */
namespace Offworld.GameCore
{
	public class MissionInfo
	{
		public MissionType meMission = MissionType.NONE;
		public int miData = -1;
	}
}
