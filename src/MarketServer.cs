using System;
using System.Linq;

namespace Offworld.GameCore
{
	// A whole price per resource; each unit bought raises it by one, each unit sold lowers it by one, never below 1.
	public class MarketServer
	{
		protected int[] maiWholePrice;

		public MarketServer(Infos pInfos)
		{
			maiWholePrice = pInfos.resources().Select(p => p.miMarketPrice).ToArray();
		}

		public virtual int getWholePrice(ResourceType eResource)
		{
			return maiWholePrice[(int)eResource];
		}

		public virtual int getHighestWholePrice()
		{
			return maiWholePrice.Max();
		}

		// Units are sold one by one while the price stays at iMinPrice or above.
		public virtual int calculateSellRevenue(ResourceType eResource, int iQuantity, int iMinPrice)
		{
			int iRevenue = 0;
			for (int iPrice = getWholePrice(eResource); iQuantity-- > 0 && iPrice >= iMinPrice; iPrice = Math.Max(1, iPrice - 1))
			{
				iRevenue += iPrice;
			}
			return iRevenue;
		}

		public virtual int calculateBuyCost(ResourceType eResource, int iQuantity)
		{
			return iQuantity * getWholePrice(eResource) + iQuantity * (iQuantity - 1) / 2;
		}

		public virtual int buy(ResourceType eResource, int iQuantity)
		{
			int iCost = calculateBuyCost(eResource, iQuantity);
			maiWholePrice[(int)eResource] += iQuantity;
			return iCost;
		}

		public virtual int sell(ResourceType eResource, int iQuantity)
		{
			int iRevenue = calculateSellRevenue(eResource, iQuantity, 0);
			maiWholePrice[(int)eResource] = Math.Max(1, getWholePrice(eResource) - iQuantity);
			return iRevenue;
		}
	}
}
