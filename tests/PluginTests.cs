/*
 * Checks the store plugin as it runs in this host: a product counts as purchased only once it has
 * a licence and that licence is active, and both the listing load and a purchase call back at once
 * with null results.
 */
using UnityPluginForWindowsPhone;
using Xunit;

public class PluginTests : HostTest
{
	[Fact]
	public void IsPurchasedOnlyWithActiveLicence()
	{
		var product = new ProductInformation { ProductId = "coins" };
		Assert.False(product.IsPurchased);
		product.License = new ProductLicense();
		Assert.False(product.IsPurchased);
		product.License.IsActive = true;
		Assert.True(product.IsPurchased);
	}

	[Fact]
	public void StoreAnswersNoListingAndUnpaidPurchase()
	{
		var listing = new AppInformation();
		// The callback runs before LoadListing returns, replacing the listing with null.
		WP8.LoadListing(result => listing = result);
		Assert.Null(listing);

		var completed = false;
		string receipt = "none yet";
		WP8.BeginProductPurchase("coins", true, result => { completed = true; receipt = result; });
		Assert.True(completed);
		Assert.Null(receipt);
	}
}
