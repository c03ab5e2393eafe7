using System;

// The store's receipt JSON (read with JsonUtility in StoreListenerIOS.ProcessPurchase).
[Serializable]
public class PurchaseReceipt
{
    public string Payload;
}
