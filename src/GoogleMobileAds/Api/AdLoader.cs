/*
 * Declares the purchase outcomes and the interface by which game code reads a purchase's product
 * and reports its result back to the ad SDK.
 */
using System;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
    // The type of purchase resolved in the handler callback.
    // Consumed in an ICustomInAppPurchase object.
    public enum PurchaseResolutionType
    {
        /// <summary>
        /// Values are fixed because they cross to Java as integers, so renumbering them changes
        /// what is reported.
        /// </summary>
        Failure = 0,
        Success = 1,
        Cancelled = 2,
        InvalidProduct = 3,
    }

    /// <summary>
    /// Protocol providing custom in-app purchase capabilities.
    /// </summary>
    public interface ICustomInAppPurchase
    {
        /// <summary>
        /// String that can indicate different purchase offerings.
        /// </summary>
        string ProductId { get; }

        /// <summary>
        /// Resolve the purchase with the Google Mobile Ads SDK.
        /// </summary>
        /// <param name="resolution">Resolution type.</param>
        void RecordResolution(PurchaseResolutionType resolution);
    }
}
