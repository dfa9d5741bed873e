// Stand-in for the Play store's billing (a service, not the real store): it connects on the next
// frame and answers unpaid: a purchase is CANCELLED and a restore finds nothing owned. Only a test's
// own call to Pay makes it pay.
using System;
using UnityEngine;

namespace Umbrella.Billing
{
    public class PlayStoreAdaptor : IBillingAdaptor
    {
        static bool pays;

        internal static void Pay() { pays = true; }

        public bool editorSupported { get { return false; } }
        public bool requiresPrices { get { return false; } }
        public bool requiresDescriptions { get { return false; } }
        public BillingStore store { get { return BillingStore.GooglePlay; } }

        public void Initialize(Action<bool> initialized) { EngineHost.Later(() => initialized(true)); }

        public void Purchase(BillingProduct product, Action<PurchaseResult> handler)
        {
            Debug.Log("[store] purchase " + product.id + ": " + (pays ? "paid" : "not paid"));
            handler(pays ? PurchaseResult.SUCCESSFUL : PurchaseResult.CANCELLED);
        }

        public void RestorePurchases(Action<RestoreResult> handler) { handler(RestoreResult.SUCCESSFUL); }

        public void onUserClickedExit(Action<bool> handler) { handler(false); }
    }
}
