// Stand-ins for the GameAnalytics Unity SDK (GameAnalyticsSDK), Firebase Analytics and Google
// Analytics for Unity v4, written from how the game calls them: each event is printed, nothing is
// sent.
using System.Text;
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// This stub has only Start and Complete; the GameAnalytics enum also has Undefined and Fail.
    /// </summary>
    public enum GAProgressionStatus { Start = 1, Complete = 2 }

    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName) { Debug.Log("[analytics] design " + eventName); }

        public static void NewDesignEvent(string eventName, float eventValue) { Debug.Log("[analytics] design " + eventName + " " + eventValue); }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, int score)
        {
            Debug.Log("[analytics] progression " + status + " " + progression01 + " " + progression02 + " " + score);
        }
    }
}

namespace Firebase.Analytics
{
    /// <summary>
    /// This stub takes only string and long values, while Firebase's Parameter also has a double
    /// constructor.
    /// </summary>
    public class Parameter
    {
        private readonly string text;

        public Parameter(string name, string value) { text = name + "=" + value; }

        public Parameter(string name, long value) { text = name + "=" + value; }


        public override string ToString() { return text; }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) { Debug.Log("[analytics] firebase " + name); }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Debug.Log("[analytics] firebase " + name + " " + string.Join<Parameter>(" ", parameters));
        }

        public static void SetCurrentScreen(string screenName, string screenClass) { Debug.Log("[analytics] firebase screen " + screenName + " " + screenClass); }

        public static void SetUserProperty(string name, string property) { Debug.Log("[analytics] firebase property " + name + "=" + property); }
    }
}

public abstract class HitBuilder<T> where T : HitBuilder<T>
{
    protected readonly StringBuilder text = new StringBuilder();

    protected T Add(string name, object value)
    {
        text.Append(' ').Append(name).Append('=').Append(value);
        return (T)this;
    }

    public T SetCustomDimension(int index, string value) { return Add("cd" + index, value); }

    public T SetCustomMetric(int index, float value) { return Add("cm" + index, value); }

    public override string ToString() { return text.ToString(); }
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
    public AppViewHitBuilder SetScreenName(string screenName) { return Add("screen", screenName); }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    public EventHitBuilder SetEventCategory(string eventCategory) { return Add("category", eventCategory); }

    public EventHitBuilder SetEventAction(string eventAction) { return Add("action", eventAction); }

    public EventHitBuilder SetEventLabel(string eventLabel) { return Add("label", eventLabel); }

    public EventHitBuilder SetEventValue(long eventValue) { return Add("value", eventValue); }
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
    public ItemHitBuilder SetTransactionID(string transactionID) { return Add("transaction", transactionID); }

    public ItemHitBuilder SetName(string name) { return Add("name", name); }

    public ItemHitBuilder SetSKU(string sku) { return Add("sku", sku); }

    public ItemHitBuilder SetCategory(string category) { return Add("category", category); }

    public ItemHitBuilder SetPrice(double price) { return Add("price", price); }

    public ItemHitBuilder SetQuantity(long quantity) { return Add("quantity", quantity); }

    public ItemHitBuilder SetCurrencyCode(string currencyCode) { return Add("currency", currencyCode); }
}

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public void StartSession() { Debug.Log("[analytics] google session start"); }

    public void LogScreen(AppViewHitBuilder builder) { Debug.Log("[analytics] google screen" + builder); }

    public void LogEvent(EventHitBuilder builder) { Debug.Log("[analytics] google event" + builder); }

    public void LogItem(ItemHitBuilder builder) { Debug.Log("[analytics] google item" + builder); }
}
