/*
 * Shopping is a static store front over one platform implementation, chosen on first use: Android
 * outside the editor, and a PlayerPrefs-backed fake inside it. Public calls forward to that
 * implementation. Results return as JSON through OnLoaded and OnPurchasesUpdated, which feed
 * ProcessProducts and ProcessPurchases. Those two methods merge the JSON into the shared product
 * and purchase lists and their lookup dictionaries, then raise events. Products must be known
 * before a new purchase can bind to one, so a successful load normally comes before purchase
 * updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

namespace DORDETEC
{
	public static class Shopping
	{
		/// <summary>
		/// The fake implementation passes this value to Loop.Delay each time it is called, so a
		/// change applies to later calls.
		/// </summary>
		public static float FakeDelay;

		/// <summary>
		/// This can be null if the resource is missing; then no product has a configured ProductId
		/// or consumable flag.
		/// </summary>
		private static ShoppingConfig shoppingConfig;

		private static LoadStates loadState;
		private static bool canMakePayments;
		private static List<Product> products = new List<Product>();
		/// <summary>
		/// The key is the configured ProductId, or the platform id when the product is
		/// unconfigured. Keys must stay unique, because Dictionary.Add throws on a repeat.
		/// </summary>
		private static Dictionary<string, Product> productsByProductId = new Dictionary<string, Product>();
		private static Dictionary<string, Product> productsByPlatformId = new Dictionary<string, Product>();
		private static List<Purchase> purchases = new List<Purchase>();
		private static Dictionary<string, Purchase> purchasesByPlatformId = new Dictionary<string, Purchase>();
		private static IShoppingImpl impl;

		public static event Action<LoadStates>
				LoadStateChanged;
		public static event Action ProductsUpdated;
		public static event Action PurchasesUpdated;

		public static LoadStates LoadState { get { return loadState; } }
		public static bool CanMakePayments { get { return canMakePayments; } }
		/// <summary>
		/// Returns a copy, so callers cannot change the internal list.
		/// </summary>
		public static Product[] Products { get { return products.ToArray(); } }
		public static Purchase[] Purchases { get { return purchases.ToArray(); } }

		private static IShoppingImpl CreateImplementation()
		{
			if (!Application.isEditor)
				return new AndroidShoppingImpl();
			return new FakeShoppingImpl();
		}
		/// <summary>
		/// The static constructor runs on first access to Shopping. On a device this constructs
		/// AndroidShoppingImpl, whose constructor calls the Java init, so the first touch of this
		/// class also initializes the platform side.
		/// </summary>
		static Shopping()
		{
			shoppingConfig = Resources.Load<ShoppingConfig>("DORDETEC/ShoppingConfig");
			impl = CreateImplementation();
		}

		public static void Load()
		{
			impl.Load();
		}

		/// <summary>
		/// The event fires only on a real change, so repeated identical states stay silent.
		/// </summary>
		private static void ChangeLoadState(LoadStates next)
		{
			if (loadState == next)
				return;
			loadState = next;
			if (LoadStateChanged != null)
				LoadStateChanged(loadState);
		}

		/// <summary>
		/// Products are merged before purchases so that new purchases can find their product. The
		/// Load context suppresses events inside the Process methods, and this method raises them
		/// once afterwards. PendingAction maps to Loading, and any other error maps to NotLoaded
		/// without touching the lists.
		/// </summary>
		private static void OnLoaded(
			ShoppingErrors err,
			JsonObject stateJson)
		{
			if (err == ShoppingErrors.None)
			{
				// Convert.ChangeType also accepts a non-bool JSON value such as the string "true".
				// A missing key keeps the previous value.
				if (stateJson.ContainsKey("canMakePayments"))
					canMakePayments = (bool)Convert.ChangeType(
							stateJson["canMakePayments"],
							typeof(bool));

				if (stateJson.ContainsKey("products"))
					ProcessProducts(
							(JsonArray)stateJson["products"],
							ProcessingContexts.Load);

				if (stateJson.ContainsKey("purchases"))
					ProcessPurchases(
							(JsonArray)stateJson["purchases"],
							ProcessingContexts.Load);

				// The count includes products from earlier loads, so this can fire even when this
				// load added none.
				if (products.Count > 0 &&
						ProductsUpdated != null)
					ProductsUpdated();

				if (purchases.Count > 0)
				{
					if (PurchasesUpdated != null)
						PurchasesUpdated();

					// Only products that hold at least one purchase get their own
					// PurchasesUpdated.
					for (int i = 0; i < products.Count; i++)
					{
						var product = products[i];
						if (product.Purchases.Length > 0)
							product.OnPurchasesUpdated();
					}
				}

				ChangeLoadState(LoadStates.Loaded);
			}
			else if (err == ShoppingErrors.PendingAction)
				ChangeLoadState(LoadStates.Loading);
			else
				ChangeLoadState(LoadStates.NotLoaded);
		}

		/// <summary>
		/// The match uses the implementation's own id, so Android compares against GooglePlayId and
		/// the fake compares against ProductId. The search is linear over the configured products.
		/// </summary>
		private static ShoppingConfig.Product GetProductConfig(
			string platformId)
		{
			if (shoppingConfig == null)
				return null;
			for (int i = 0; i < shoppingConfig.Products.Length; i++)
			{
				var productConfig = shoppingConfig.Products[i];
				if (impl.GetPlatformId(productConfig) == platformId)
					return productConfig;
			}
			return null;
		}

		private static void ProcessProducts(
			JsonArray productsJson,
			ProcessingContexts context)
		{
			var touched = new List<Product>();
			
			for (int i = 0; i < productsJson.Count; i++)
			{
				var productJson = (JsonObject)productsJson[i];
				var platformId = (string)productJson["platformId"];

				Product product;
				// A known product is reused. Its productId and isConsumable are fixed when it is
				// first created; only the text fields below are refreshed.
				if (!productsByPlatformId.TryGetValue(platformId, out product))
				{
					var productConfig = GetProductConfig(platformId);
					string productId;

					if (productConfig != null)
						productId = productConfig.ProductId;
					else
					{
						// An unconfigured product uses its platform id as its ProductId and is
						// treated as non-consumable.
						productId = platformId;

						Debug.LogWarning(
								"Shopping got product with platformId '" +
								platformId + "' that did not have " +
								"matching product configured.");
					}

					product = new Product
					{
						platformId = platformId,
						productId = productId,
						isConsumable = productConfig != null ? productConfig.IsConsumable : false
					};

					products.Add(product);
					productsByProductId.Add(productId, product);
					productsByPlatformId.Add(platformId, product);
				}
				else
					touched.Add(product);

				// Each field is overwritten only when its key is present, so partial updates keep
				// the earlier values.
				if (productJson.ContainsKey("name"))
					product.name = (string)productJson["name"];

				if (productJson.ContainsKey("description"))
					product.description =
							(string)productJson["description"];

				if (productJson.ContainsKey("localizedCost"))
					product.localizedCost = (string)productJson["localizedCost"];
			}
			
			// Here only Update raises the event; for Load, OnLoaded raises it instead.
			if (context == ProcessingContexts.Update &&
					ProductsUpdated != null)
				ProductsUpdated();
		}

		public static void UpdatePurchases()
		{
			impl.UpdatePurchases();
		}

		/// <summary>
		/// Any error is dropped without a state change or event; the fake implementation sends a
		/// null array alongside such errors.
		/// </summary>
		private static void OnPurchasesUpdated(
			ShoppingErrors err,
			JsonArray purchasesJson)
		{
			if (err != ShoppingErrors.None)
				return;

			ProcessPurchases(purchasesJson, ProcessingContexts.Update);
		}

		private static void ProcessPurchases(
			JsonArray purchasesJson,
			ProcessingContexts context)
		{
			// A product is added once for every touched purchase, so its PurchasesUpdated can fire
			// several times in one batch.
			var touchedProducts = new List<Product>();
			var consumedPurchases = new List<Purchase>();
			
			for (int i = 0; i < purchasesJson.Count; i++)
			{
				var purchaseJson = (JsonObject)purchasesJson[i];
				var platformId = (string)purchaseJson["platformId"];

				Purchase purchase;
				bool justCreated = false;
				bool touched = false;

				// A purchase is created only if it names a known product by productPlatformId;
				// otherwise it is logged and skipped. This is why products must be loaded first.
				if (!purchasesByPlatformId.TryGetValue(platformId, out purchase))
				{
					if (!purchaseJson.ContainsKey("productPlatformId"))
					{
						Debug.LogWarning(
								"Shopping got update for purchase '" +
								platformId + "' without information to " +
								"bind it to an appropriate product.");
						continue;
					}

					var productPlatformId = (string)purchaseJson["productPlatformId"];
					Product product;
					if (!productsByPlatformId.TryGetValue(productPlatformId, out product))
					{
						Debug.LogWarning(
								"Shopping got purchase '" + platformId + "' " +
								"for an unknown product '" + productPlatformId + "'.");
						continue;
					}

					purchase = new Purchase
					{
						platformId = platformId,
						product = product
					};

					justCreated = true;
					purchases.Add(purchase);
					purchasesByPlatformId.Add(platformId, purchase);
					product.purchases.Add(purchase);
					product.purchasesByPlatformId.Add(platformId, purchase);

					touched = true;
				}

				// Consumed is queued only for an existing purchase that changes from unconsumed to
				// consumed. A purchase created already consumed gets the flag without an event.
				// For example, the fake ConsumePurchase sends {platformId, isConsumed:true} for an
				// existing id, which lands here.
				if (purchaseJson.ContainsKey("isConsumed"))
				{
					// A direct cast, so the value must be a JSON bool, unlike canMakePayments.
					var isConsumed = (bool)purchaseJson["isConsumed"];

					if (!justCreated && isConsumed && !purchase.isConsumed)
						consumedPurchases.Add(purchase);

					purchase.isConsumed = isConsumed;
					touched = true;
				}

				// A purchase counts as touched when it is created or when isConsumed is present;
				// an entry with neither fires nothing.
				if (touched)
					touchedProducts.Add(purchase.Product);
			}

			// The event order is: the global PurchasesUpdated, then each touched product's event,
			// then for each consumed purchase its own Consumed followed by its product's
			// PurchaseConsumed.
			if (context == ProcessingContexts.Update)
			{
				if (PurchasesUpdated != null)
					PurchasesUpdated();

				for (int i = 0; i < touchedProducts.Count; i++)
					touchedProducts[i].OnPurchasesUpdated();

				for (int i = 0; i < consumedPurchases.Count; i++)
				{
					var purchase = consumedPurchases[i];
					purchase.OnConsumed();
					purchase.product.OnPurchaseConsumed(purchase);
				}
			}
		}

		/// <summary>
		/// The result arrives later through OnPurchasesUpdated, not as a return value.
		/// </summary>
		public static void InitiatePurchase(Product product)
		{
			impl.InitiatePurchase(product.platformId);
		}

		public static void ConsumePurchase(Purchase purchase)
		{
			impl.ConsumePurchase(purchase.platformId);
		}

		public static bool IsRestoreFeatureRequired
		{
			get { return impl.IsRestoreFeatureRequired; }
		}

		public static void RestorePurchases()
		{
			impl.RestorePurchases();
		}

		/// <summary>
		/// Load leaves event raising to OnLoaded; Update raises events directly from the Process
		/// methods.
		/// </summary>
		private enum ProcessingContexts
		{
			Load,
			Update
		}

		private interface IShoppingImpl
		{
			string GetPlatformId(ShoppingConfig.Product product);
			void Load();
			void UpdatePurchases();
			void InitiatePurchase(string /* platformId */ platformId);
			void ConsumePurchase(string /* platformId */ platformId);

			bool IsRestoreFeatureRequired { get; }
			void RestorePurchases();
		}

		/// <summary>
		/// The constructor builds one JSON object holding two response callbacks and the configured
		/// Google Play ids under "skus". It obtains a Java object from a static getShopping call
		/// and passes it that JSON, serialized, to init. The other members forward to Java methods
		/// by name.
		/// </summary>
		private class AndroidShoppingImpl : IDisposable, IShoppingImpl
		{
			private AndroidJavaObject javaInstance;

			public AndroidShoppingImpl()
			{
				var responses = new JsonObject();
				responses.Add("onLoaded", InteropUtils.CreateResponseCallback<ShoppingErrors, JsonObject>(
						OnLoaded, true));
				responses.Add("onPurchasesUpdated", InteropUtils.CreateResponseCallback<ShoppingErrors, JsonArray>(
						OnPurchasesUpdated, true));
				
				var productIds = new JsonArray();
				// Without a config, an empty skus array is sent.
				if (shoppingConfig != null)
				{
					for (int i = 0; i < shoppingConfig.Products.Length; i++)
						productIds.Add(GetPlatformId(
								shoppingConfig.Products[i]));
				}

				responses.Add("skus", productIds);
				
				var unityPlayerClass = new AndroidJavaClass(
						"com.alvelin.sjunity.GameActivity");
				javaInstance = unityPlayerClass.CallStatic<AndroidJavaObject>(
						"getShopping");

				javaInstance.Call("init", responses.ToString());
			}

			public void Dispose()
			{
				if (javaInstance != null)
				{
					javaInstance.Dispose();
					javaInstance = null;
				}
			}
			
			public string GetPlatformId(ShoppingConfig.Product product)
			{
				return product.GooglePlayId;
			}

			public void Load()
			{
				javaInstance.Call("load");
			}

			public void UpdatePurchases()
			{
				javaInstance.Call("updatePurchases");
			}

			public void InitiatePurchase(string /* platformId */ platformId)
			{
				javaInstance.Call("initiatePurchase", platformId);
			}

			public void ConsumePurchase(string /* platformId */ platformId)
			{
				javaInstance.Call("consumePurchase", platformId);
			}

			/// <summary>
			/// Restore is reported as not needed, so RestorePurchases only logs a warning.
			/// </summary>
			public bool IsRestoreFeatureRequired
			{
				get { return false; }
			}

			public void RestorePurchases()
			{
				Debug.LogWarning("Shopping attempt to restore purchases, when restoration is not necessary.");
			}
		}

		/// <summary>
		/// Uses ProductId as the platform id. Purchases are stored in PlayerPrefs as
		/// comma-separated "purchaseId:productPlatformId" entries, and a consumed purchase is
		/// removed from storage.
		/// </summary>
		private class FakeShoppingImpl : IShoppingImpl
		{
			public string GetPlatformId(ShoppingConfig.Product product)
			{
				return product.ProductId;
			}

			private const string KeyPrefix = "DORDETEC.Shopping.Fake.";
			private const string PurchasesKey = KeyPrefix + "Purchases";

			/// <summary>
			/// isLoaded is set by the first successful Load. A second Load reports InternalError,
			/// so the state goes to NotLoaded. Other calls made before a load report
			/// ConnectionError, which OnPurchasesUpdated ignores.
			/// </summary>
			private bool isLoaded;

			public void Load()
			{
				Loop.Delay(() =>
				{
					if (isLoaded)
					{
						OnLoaded(
								ShoppingErrors.InternalError,
								null);
						return;
					}

					var productsJson = new JsonArray();
					for (int i = 0; shoppingConfig != null && i < shoppingConfig.Products.Length; i++)
					{
						var productConfig = shoppingConfig.Products[i];

						var platformId = GetPlatformId(productConfig);
						productsJson.Add(new JsonObject
						{
							{ "platformId", platformId },
							{ "name", "Fake Name of " + platformId },
							{ "description", "This is the fake description " +
									"of '" + platformId + "', these are " +
									"usually provided localized by the " +
									"platform." },
							{ "localizedCost", "$12.34" }
						});
					}

					// Every stored purchase is reported as unconsumed, because consuming one
					// removes it from storage.
					var purchasesJson = CreatePurchasesJson();

					isLoaded = true;
					OnLoaded(
							ShoppingErrors.None, 
							new JsonObject
							{
								{ "canMakePayments", true },
								{ "products", productsJson },
								{ "purchases", purchasesJson }
							});
				}, FakeDelay);
			}

			private struct PurchaseData
			{
				public string PlatformId;
				public string ProductPlatformId;
			}

			/// <summary>
			/// RemoveEmptyEntries makes a missing or empty pref yield no entries. An entry without
			/// ':' is skipped, and the split limit of 2 keeps any further colons in the product id.
			/// For example, "g1:gem,g2:coin" gives two entries.
			/// </summary>
			private PurchaseData[] LoadPurchases()
			{
				var purchases = new List<PurchaseData>();

				var prefStr = PlayerPrefs.GetString(PurchasesKey);
				var parts = prefStr.Split(
						new char[] { ',' },
						StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < parts.Length; i++)
				{
					var subParts = parts[i].Split(
							new char[] { ':' },
							2);
					if (subParts.Length != 2)
						continue;

					purchases.Add(new PurchaseData
					{
						PlatformId = subParts[0],
						ProductPlatformId = subParts[1]
					});
				}

				return purchases.ToArray();
			}

			/// <summary>
			/// This is the inverse of LoadPurchases. Entries round-trip only if no id contains ','
			/// and the purchase id contains no ':'.
			/// </summary>
			private void SavePurchases(PurchaseData[] purchases)
			{
				var prefStr = new System.Text.StringBuilder();
				for (int i = 0; i < purchases.Length; i++)
				{
					if (i != 0)
						prefStr.Append(',');

					var purchase = purchases[i];
					prefStr.Append(purchase.PlatformId);
					prefStr.Append(':');
					prefStr.Append(purchase.ProductPlatformId);
				}

				PlayerPrefs.SetString(PurchasesKey, prefStr.ToString());
				PlayerPrefs.Save();
			}

			private JsonArray CreatePurchasesJson()
			{
				var purchasesJson = new JsonArray();
				var purchases = LoadPurchases();
				for (int i = 0; i < purchases.Length; i++)
				{
					var purchase = purchases[i];
					purchasesJson.Add(new JsonObject
					{
						{ "platformId", purchase.PlatformId },
						{ "productPlatformId", purchase.ProductPlatformId },
						{ "isConsumed", false }
					});
				}
				return purchasesJson;
			}

			public void UpdatePurchases()
			{
				Loop.Delay(() =>
				{
					if (!isLoaded)
					{
						OnPurchasesUpdated(
								ShoppingErrors.ConnectionError,
								null);
						return;
					}
					
					var purchasesJson = CreatePurchasesJson();
					
					OnPurchasesUpdated(
							ShoppingErrors.None,
							purchasesJson);
				}, FakeDelay);
			}

			public void InitiatePurchase(string /* platformId */ platformId)
			{
				Loop.Delay(() =>
				{
					if (!isLoaded)
					{
						Debug.LogError("Shopping purchase of " + platformId + " " +
								"failed because shopping was not loaded.");
						OnPurchasesUpdated(
								ShoppingErrors.ConnectionError,
								null);
						return;
					}

					// A new GUID becomes the purchase id and is appended to storage. Only this
					// purchase is reported, and ProcessPurchases creates it and binds it to the
					// product by productPlatformId.
					var newPlatformId = Guid.NewGuid().ToString();
					var purchases = new List<PurchaseData>(LoadPurchases());
					purchases.Add(new PurchaseData
					{
						PlatformId = newPlatformId,
						ProductPlatformId = platformId
					});
					SavePurchases(purchases.ToArray());

					OnPurchasesUpdated(
							ShoppingErrors.None,
							new JsonArray
							{
								new JsonObject
								{
									{ "platformId", newPlatformId },
									{ "productPlatformId", platformId },
									{ "isConsumed", false }
								}
							});
				}, FakeDelay);
			}

			public void ConsumePurchase(string /* platformId */ platformId)
			{
				Loop.Delay(() =>
				{
					if (!isLoaded)
					{
						Debug.LogWarning("Shopping failed to consume purchase " +
								platformId + " because shopping was not loaded.");
						OnPurchasesUpdated(
								ShoppingErrors.ConnectionError,
								null);
						return;
					}

					// The purchase is removed from storage and reported as consumed. Later loads
					// and updates no longer list it, while the in-memory Purchase stays with
					// isConsumed true.
					var purchases = new List<PurchaseData>(LoadPurchases());
					PurchaseData? purchase = null;
					for (int i = 0; i < purchases.Count; i++)
					{
						var curPurchase = purchases[i];
						if (curPurchase.PlatformId != platformId)
							continue;
						purchase = curPurchase;
						break;
					}
					if (purchase == null)
					{
						Debug.LogWarning("Shopping failed to consume purchase " +
								platformId + " because it was not found.");
						OnPurchasesUpdated(
								ShoppingErrors.NotFound,
								null);
						return;
					}
					// Struct equality removes the first entry whose two ids match.
					purchases.Remove(purchase.Value);
					SavePurchases(purchases.ToArray());
					
					OnPurchasesUpdated(
							ShoppingErrors.None,
							new JsonArray
							{
								new JsonObject
								{
									{ "platformId", platformId },
									{ "isConsumed", true }
								}
							});
				}, FakeDelay);
			}

			public bool IsRestoreFeatureRequired
			{
				get { return false; }
			}

			public void RestorePurchases()
			{
			}
		}
	}

	/// <summary>
	/// A public read-only view of a product. Shopping fills the internal fields and raises the
	/// events, and keeps the product's purchases both as a list and by purchase platform id.
	/// </summary>
	public class Product
	{
		public event Action PurchasesUpdated;
		public event Action<Purchase> PurchaseConsumed;

		public string ProductId { get { return productId; } }
		public string Name { get { return name; } }
		public string Description { get { return description; } }
		public string LocalizedCost { get { return localizedCost; } }
		public bool IsConsumable { get { return isConsumable; } }

		/// <summary>
		/// Returns a copy of the purchase list.
		/// </summary>
		public Purchase[] Purchases { get { return purchases.ToArray(); } }

		internal string platformId;
		internal string productId;
		internal string name;
		internal string description;
		internal string localizedCost;
		internal bool isConsumable;

		internal List<Purchase> purchases = new List<Purchase>();
		internal Dictionary<string, Purchase> purchasesByPlatformId = new Dictionary<string, Purchase>();

		internal void OnPurchasesUpdated()
		{
			if (PurchasesUpdated != null)
				PurchasesUpdated();
		}

		internal void OnPurchaseConsumed(Purchase purchase)
		{
			if (PurchaseConsumed != null)
				PurchaseConsumed(purchase);
		}
	}

	/// <summary>
	/// PurchaseId exposes the platform's purchase id. Shopping sets isConsumed and raises Consumed.
	/// </summary>
	public class Purchase
	{
		public event Action Consumed;

		public string PurchaseId { get { return platformId; } }
		public Product Product { get { return product; } }
		public bool IsConsumed { get { return isConsumed; } }

		internal string platformId;
		internal Product product;
		internal bool isConsumed;

		internal void OnConsumed()
		{
			if (Consumed != null)
				Consumed();
		}
	}
}
