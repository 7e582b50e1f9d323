/*
 * Defines data holders for an app listing, its in-app products and their licenses, plus a static
 * WP8 API whose members return fixed results: callbacks run synchronously with false or null, the
 * Show methods return false, and the void members have empty bodies.
 */
using System;

namespace UnityPluginForWindowsPhone
{
	public class AppInformation
	{
		public string Name;
		public string Description;
		public string Cost;
		public ProductInformation[] Products;
	}

	public class ProductLicense
	{
		public DateTimeOffset ExpirationDate;
		public bool IsActive;
		public bool IsConsumable;
	}

	public class ProductInformation
	{
		public string Name;
		public string ProductId;
		public string Description;
		public Uri ImageUri;
		public string Cost;
		public ProductLicense License;

		public bool IsPurchased
		{
			// A product counts as purchased only when it has a license that is active, so a null
			// License gives false instead of throwing.
			get { return License != null && License.IsActive; }
		}
	}

	public static class WP8
	{
		/// <summary>
		/// Nothing in the class assigns this, so it keeps its default false.
		/// </summary>
		private static bool isTrial;

		public static float DPI { get { return 0; } }

		public static void GetIsTrial(bool forceRefresh, Action<bool> onResult)
		{
			// The callback runs before GetIsTrial returns, and forceRefresh is not read.
			onResult(isTrial);
		}

		public static void BeginVibration(TimeSpan duration)
		{
		}

		public static bool ShowReviewTask()
		{
			return false;
		}

		public static bool ShowSearchTask(string query)
		{
			return false;
		}

		public static bool ShowDetailTask(string id)
		{
			return false;
		}

		public static bool ShowBuyTask()
		{
			return false;
		}

		public static void LoadListing(Action<AppInformation> onResult)
		{
			onResult(null);
		}

		public static void LoadListing(string[] productId, Action<ProductInformation[]> onResult)
		{
			onResult(null);
		}

		public static event Action OnLicensesChanged
		{
			add
			{
			}

			remove
			{
			}
		}

		public static void UpdateLicenses(ProductInformation[] products)
		{
		}

		public static ProductLicense GetLicense(string productId)
		{
			return null;
		}

		public static void ReportProductFulfillment(string productId)
		{
		}

		public static void BeginProductPurchase(string productId, bool includeReceipt, Action<string> onComplete)
		{
			onComplete(null);
		}
	}
}
