/*
 * Wraps the Android ad SDK's Java purchase object, passing each property read and each resolution
 * report straight through to its Java methods.
 */
using GoogleMobileAds.Api;
using UnityEngine;

namespace GoogleMobileAds.Android
{
    internal class CustomInAppPurchase : ICustomInAppPurchase
    {
        private AndroidJavaObject purchase;

        public CustomInAppPurchase(AndroidJavaObject purchase)
        {
            this.purchase = purchase;
        }

        // Returns the product ID of the purchase.
        public string ProductId
        {
            get
            {
                return purchase.Call<string>("getProductId");
            }
        }

        // Records the resolution of the purchase
        public void RecordResolution(PurchaseResolutionType resolution)
        {
            // The resolution crosses to Java as its integer value, such as 2 for Cancelled.
            purchase.Call("recordResolution", (int)resolution);
        }
    }
}
