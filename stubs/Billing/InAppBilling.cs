// Stand-in for the store's in-app billing (Assets.Online.InApp): offline, answers unpaid; only a test's own call marks a product paid.
using System.Collections.Generic;

namespace Assets.Online.InApp
{
	public static class InAppBilling
	{
		static readonly HashSet<string> paidProducts = new HashSet<string>();

		public static bool IsPaid(string productId)
		{
			return paidProducts.Contains(productId);
		}

		public static void SetPaidForTest(string productId)
		{
			paidProducts.Add(productId);
		}
	}
}
