/*
 * Calls the WP8 plug-in once per entry point with the product id "coins" and prints each answer:
 * DPI, trial state, the app and product listings, a licence, a purchase receipt and the four store
 * tasks. It ends by setting ProductInformation.License to nothing, then to an inactive licence,
 * and printing IsPurchased each time.
 */
using System;
using UnityPluginForWindowsPhone;

/// <summary>
/// Calls each part of the plug-in once and prints what it answers.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Console.WriteLine("DPI: " + WP8.DPI);
		// Results that come through a callback print when the plug-in calls back, which need not
		// happen before the next line runs.
		WP8.GetIsTrial(false, isTrial => Console.WriteLine("GetIsTrial: " + isTrial));
		WP8.LoadListing(listing => Console.WriteLine("LoadListing: " + (listing == null ? "null" : listing.Name)));
		WP8.LoadListing(new[] { "coins" }, products => Console.WriteLine("LoadListing(coins): " + (products == null ? "null" : products.Length + " products")));
		Console.WriteLine("GetLicense(coins): " + (WP8.GetLicense("coins") == null ? "null" : "licence"));
		WP8.BeginProductPurchase("coins", true, receipt => Console.WriteLine("BeginProductPurchase(coins): receipt " + (receipt ?? "null")));
		Console.WriteLine("ShowReviewTask: " + WP8.ShowReviewTask());
		Console.WriteLine("ShowSearchTask: " + WP8.ShowSearchTask("coins"));
		Console.WriteLine("ShowDetailTask: " + WP8.ShowDetailTask("coins"));
		Console.WriteLine("ShowBuyTask: " + WP8.ShowBuyTask());
		var product = new ProductInformation { ProductId = "coins" };
		// License has not been set yet, so this prints IsPurchased for a product with no licence
		// at all.
		Console.WriteLine("IsPurchased with no licence: " + product.IsPurchased);
		product.License = new ProductLicense { IsActive = false };
		Console.WriteLine("IsPurchased with an inactive licence: " + product.IsPurchased);
	}
}
