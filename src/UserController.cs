/// <summary>
/// Static wrappers that send requests to the backend service through NetworkManager. IAP serializes
/// the purchase data to JSON and posts it to the iap endpoint, and Version sends a GET to the
/// version endpoint, both handing the response or error to the caller's callbacks.
/// </summary>
public class UserController
{
    private const string BASE_URL = "https://api.game-backend.example";

    public static void IAP(pIAP param, NetworkManager.RequestSuccessDelegate successDel, NetworkManager.RequestFailDelegate failDel)
    {
        string data = UnityEngine.JsonUtility.ToJson(param);
        NetworkManager.Instance.SendPostRequest(string.Format("{0}/iap", BASE_URL), data, delegate (string response) {
            successDel.Invoke(response);
        }, delegate (string error) {
            failDel.Invoke(error);
        });
    }

    public static void Version(NetworkManager.RequestSuccessDelegate successDel, NetworkManager.RequestFailDelegate failDel)
    {
        NetworkManager.Instance.SendGetRequest(string.Format("{0}/version", BASE_URL), successDel, failDel);
    }
}
