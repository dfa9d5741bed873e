/*
 * Keeps the products a caller passes in and opens the Google Play adaptor, reporting the outcome
 * to a callback. A purchase looks up the product by id and runs its onPurchased only on success.
 * The Button action lets the UI buy a product by id.
 */
namespace Umbrella.Billing {
	using System;
	using System.Collections.Generic;

	using UnityEngine;



	public enum BillingStore {
		GooglePlay,
	}

	public class BillingProduct {
		public string id;
		public string name;
		public bool consumable;
		public Action<BillingProduct> onPurchased;

		public BillingProduct(string id, string name, bool consumable, Action<BillingProduct> onPurchased) {
			this.id = id;
			this.name = name;
			this.consumable = consumable;
			this.onPurchased = onPurchased;
		}
	}



	/// <summary>
	/// Sells the game's products through the store adaptor; a product's onPurchased runs only on a
	/// SUCCESSFUL purchase.
	/// </summary>
	public static class BillingManager {
		static IBillingAdaptor adaptor;
		static Dictionary<string, BillingProduct> products;
		static bool initializing;

		public static void Initialize(string key, Dictionary<string, BillingProduct> products, Action<InitResult> done) {
			// A second call while the first is still waiting is refused with ALREADY_INITIALIZING;
			// once the first finishes, a new call starts over with a new adaptor.
			if (initializing) {
				done(InitResult.ALREADY_INITIALIZING);
				return;
			}

			initializing = true;
			BillingManager.products = products;
			adaptor = new PlayStoreAdaptor();
			adaptor.Initialize((bool success) => {
				initializing = false;
				done(success ? InitResult.SUCCESS : InitResult.FAILED);
			});
		}

		public static void Purchase(string productId) {
			// An id missing from the products dictionary throws KeyNotFoundException.
			BillingProduct product = products[productId];
			adaptor.Purchase(product, (PurchaseResult result) => {
				Debug.Log("Purchase " + productId + " : " + result);
				if (result == PurchaseResult.SUCCESSFUL) {
					product.onPurchased(product);
				}
			});
		}

		[Spine.Button.Action]
		public static void Purchase(Spine.Button button, string parameter) {
			Purchase(parameter);
		}
	}
}
