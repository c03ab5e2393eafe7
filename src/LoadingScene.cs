/*
 * Sends a "loading" screen event, waits one frame, then loads the "Game" scene asynchronously from
 * the Start coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{
    private void Awake()
    {
    }

    IEnumerator Start()
    {
        AnalyticsManager.Instance.ScreenEvent("loading");

        yield return null;

        yield return SceneManager.LoadSceneAsync("Game");
    }
}
