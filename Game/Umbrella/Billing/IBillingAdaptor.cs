/*
 * Defines result codes and the interface a store-specific billing backend implements; initialize,
 * purchase, restore and exit requests all report their outcomes through callbacks.
 */
namespace Umbrella.Billing {
	using System;
	
	using UnityEngine;



	public enum InitResult {
		SUCCESS,
		FAILED,
		ALREADY_INITIALIZING,
	}

	public enum PurchaseResult {
		SUCCESSFUL,
		UNVERIFIED,
		FAILED,
		CANCELLED,
	}

	public enum RestoreResult {
		SUCCESSFUL,
		FAILED,
		UNSUPPORTED,
	}



	public interface IBillingAdaptor {
		bool editorSupported {
			get;
		}

		bool requiresPrices {
			get;
		}

		bool requiresDescriptions {
			get;
		}

		BillingStore store {
			get;
		}

		/// <summary>
		/// Reports completion as a plain bool, not through the InitResult codes above.
		/// </summary>
		void Initialize(System.Action<bool> initialized);
		
		void Purchase(BillingProduct product, Action<PurchaseResult> handler);
		
		void RestorePurchases(Action<RestoreResult> handler);

		void onUserClickedExit(Action<bool> handler);
	}
}
