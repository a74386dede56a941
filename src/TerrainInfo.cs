/*
 * Pairs a terrain with its height, wind and ice; TileClient reads height and ice from these.
 */
namespace Offworld.GameCore
{
	public class TerrainInfo
	{
		public TerrainType meTerrain;
		public HeightType meHeight;
		public WindType meWind;
		public IceType meIce;

		public TerrainInfo(TerrainType eTerrain, HeightType eHeight, WindType eWind, IceType eIce)
		{
			meTerrain = eTerrain;
			meHeight = eHeight;
			meWind = eWind;
			meIce = eIce;
		}
	}
}
