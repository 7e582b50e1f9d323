/*
 * An inspector-edited product list, loaded by Shopping from Resources, mapping each ProductId to
 * per-store ids.
 */
using System;
using UnityEngine;

namespace DORDETEC
{
	[AddComponentMenu("")]
	public class ShoppingConfig : MonoBehaviour
	{
		public Product[] Products;

		[Serializable]
		public class Product
		{
			public string ProductId;
			public bool IsConsumable;
			public string IOSAppStoreId;
			public string GooglePlayId;
			public string WindowsPhoneId;
		}
	}
}
