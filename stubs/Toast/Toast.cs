// Stand-ins for the NHN Toast SDKs, written from how the game calls them. Toast.IAP answers unpaid:
// the item and purchase lists come back empty and every purchase request fails with a result code
// that is not 104 (104 is the user's own cancel). Toast.Analytics prints each traced event;
// initializeSdk returns 0 (success).
using UnityEngine;

namespace Toast.IAP
{
    public class Result
    {
        public Result(bool isSuccessful, int resultCode, string resultString)
        {
            IsSuccessful = isSuccessful;
            ResultCode = resultCode;
            ResultString = resultString;
        }

        public bool IsSuccessful { get; }
        public int ResultCode { get; }
        public string ResultString { get; }
    }

    public delegate void ResultDelegate(Result result, object data);

    public static class InAppPurchase
    {
        private const int StoreUnavailableCode = 1;

        public static void Init() { }

        public static void SetDebugMode(bool debug) { }

        public static void RegisterUserId(string userId) { }

        public static void AsyncQueryItems(ResultDelegate callback) { callback(new Result(true, 0, "SUCCESS"), "[]"); }

        public static void AsyncQueryPurchases(ResultDelegate callback) { callback(new Result(true, 0, "SUCCESS"), "[]"); }

        public static void AsyncRequestPurchase(int itemSeq, ResultDelegate callback)
        {
            Debug.Log("[store] Toast purchase of item " + itemSeq + ": store unavailable (unpaid)");
            callback(new Result(false, StoreUnavailableCode, "STORE UNAVAILABLE"), null);
        }
    }
}

namespace Toast.Analytics
{
    public static class GameAnalytics
    {
        public static void setDebugMode(bool debug) { }

        public static int initializeSdk(string appKey, string companyId, string appVersion, bool useLoggingUserId) { return 0; }

        public static void setUserId(string userId, bool useCampaignOrPromotion) { }

        public static void traceActivation() { Debug.Log("[analytics] toast activation"); }

        public static void traceDeactivation() { Debug.Log("[analytics] toast deactivation"); }

        public static void tracePurchase(string itemCode, float payment, float unitCost, string currency, long level)
        {
            Debug.Log("[analytics] toast purchase " + itemCode + " " + payment + " " + currency);
        }

        public static void traceEvent(string eventType, string eventCode, string param1, string param2, double value, long level)
        {
            Debug.Log("[analytics] toast " + eventType + " " + eventCode + " " + param1 + " " + param2 + " " + value);
        }
    }
}
