/*
 * Runs HTTP GET and JSON POST requests as coroutines on a singleton that is created on first use,
 * reporting either the response text or the error string through delegates passed in by the
 * caller. The first access to Instance creates a GameObject that persists across scene loads and
 * attaches the component to it. Each request uses WWW, waits for it to complete, then calls
 * exactly one of the two delegates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class NetworkManager : MonoBehaviour {

    public delegate void RequestSuccessDelegate(string response);
    public delegate void RequestFailDelegate(string error);

    
    private static NetworkManager instance;
    public static NetworkManager Instance
    {
        get
        {
            if(instance == null)
            {
                GameObject manager = new GameObject("NetworkManager");
                instance = manager.AddComponent<NetworkManager>();
                // Kept across scene loads so coroutines that are still running survive scene
                // changes.
                DontDestroyOnLoad(manager);
            }

            return instance;
        }
    }

    public void SendGetRequest(string url, RequestSuccessDelegate successDel, RequestFailDelegate failDel)
    {
        StartCoroutine(SendGetRequestEnum(url, successDel, failDel));
    }

    public void SendPostRequest(string url, string postJson, RequestSuccessDelegate successDel, RequestFailDelegate failDel)
    {
        StartCoroutine(SendPostRequestEnum(url, postJson, successDel, failDel));
    }


    private IEnumerator SendGetRequestEnum(string url, RequestSuccessDelegate successDel, RequestFailDelegate failDel)
    {
        using WWW www = new WWW(url);
        yield return www;

        // A non-empty error string selects the fail delegate; otherwise the success delegate gets
        // the body text, even if it is empty.
        if (!string.IsNullOrEmpty(www.error))
        {
            failDel(www.error);
        }
        else
        {
            successDel(www.text);
        }
    }

    private IEnumerator SendPostRequestEnum(string url, string postJson, RequestSuccessDelegate successDel, RequestFailDelegate failDel)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        // The JSON string is sent as UTF-8 bytes with this content type.
        postHeader.Add("Content-Type", "application/json");

        using WWW www = new WWW(url, encoding.GetBytes(postJson), postHeader);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            failDel(www.error);
        }
        else
        {
            successDel(www.text);
        }
    }
}
