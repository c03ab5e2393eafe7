/*
 * Keeps an offset between the device clock and the server time read from an HTTP response's Date
 * header, and watches it every frame. A sync coroutine fetches timeURL, accepts the server time
 * only if it is within 24 hours of the local clock, and stores the difference so that
 * SynchronizedTime can add it to the local clock. While synced, Update runs queued callbacks once,
 * resyncs when the local clock jumps, and flags a daily reset when the synced weekday changes,
 * running that reset once MainUI allows it. Resuming the app also forces a resync.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    private static TimeManager instance;
    /// <summary>
    /// Created on first access as a GameObject that persists across scene loads, so it doesn't need
    /// to be placed in a scene.
    /// </summary>
    public static TimeManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("TimeManager");
                instance = go.AddComponent<TimeManager>();
                DontDestroyOnLoad(go);
            }
            
            return instance;
        }
    }

    private System.DateTime prevFrameTime;
    private System.DateTime prevFrameSyncTime;
    private System.TimeSpan DiffTime;
    private static readonly float syncOverSeconds = 180f;
    private static readonly float serverAndSystemDiffMaxHour = 24f;
    public static string timeURL = "https://www.google.com/robots.txt";

    public bool IsSync { get; private set; }
    private bool SyncNow { get; set; }

    private bool needReset;

    private void Start()
    {
        prevFrameTime = System.DateTime.Now;
    }

    public void Init()
    {
        IsSync = false;
        Sync(() =>
        {
        }, 
        (time) =>
        {
            // Seeding the previous synced time here stops Update from comparing against a default
            // DateTime, whose weekday would often differ and set needReset on the first frame.
            prevFrameSyncTime = SynchronizedTime;
        });
    }

    public System.DateTime SynchronizedTime
    {
        get
        {
            // Before a successful sync, or after the sync is cleared, this is just the local
            // clock.
            if (IsSync) return System.DateTime.Now + DiffTime;
            else return System.DateTime.Now;
        }
    }
    
    public delegate void GetServerTimeFailDelegate();

    public delegate void GetServerTimeSuccessDelegate(System.DateTime time);

    /// <summary>
    /// Callbacks wait here until the next Update that finds the clock synced; each then runs once
    /// with the synced time, and the list is emptied.
    /// </summary>
    private List<GetServerTimeSuccessDelegate> SyncAfterDelegate = new List<GetServerTimeSuccessDelegate>();
    
    public void AddSyncAfterDelegate(GetServerTimeSuccessDelegate del)
    {
        SyncAfterDelegate.Add(del);
    }

    public bool NeedReset
    {
        set { needReset = value; }
        get { return needReset; }
    }

    private void Update()
    {
        var now = System.DateTime.Now;

        if (IsSync)
        {
            if (SyncAfterDelegate.Count > 0)
            {
                for (int i = 0; i < SyncAfterDelegate.Count; ++i)
                {
                    SyncAfterDelegate[i](SynchronizedTime);
                }
                
                SyncAfterDelegate.Clear();
            }
            
            if (!SyncNow)
            {
                var timeDiff = now - prevFrameTime;
                // A negative gap means the clock went back, and more than 180 seconds between
                // frames counts as a jump or a long stall; either one clears the sync and starts a
                // new one, and the day check below then uses the plain local clock.
                if (timeDiff.TotalSeconds < 0 || timeDiff.TotalSeconds > syncOverSeconds)
                {
                    IsSync = false;
                    Sync(() =>
                    {
                    },
                    (time) =>
                    {
                    });
                }

                // A change of weekday between two frames marks a day rollover, for example from
                // Monday 23:59:59 to Tuesday 00:00:00.
                if (SynchronizedTime.DayOfWeek != prevFrameSyncTime.DayOfWeek)
                {
                    needReset = true;
                }

                prevFrameSyncTime = SynchronizedTime;
            }

            // The flag stays set until MainUI allows the reset, so a rollover that happens during
            // play is handled later rather than lost.
            if (needReset && MainUI.Instance.IsPossibleResetDaily())
            {
                DailyPuzzleManager.Reset();
                needReset = false;
            }

        }

        prevFrameTime = System.DateTime.Now;
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            IsSync = false;
            // SyncNow keeps a second fetch from starting while one is still running.
            if (!SyncNow)
            {
                Sync(() =>
                {
                },
                (time) =>
                {
                });
            }
        }
    }

    public void Sync(GetServerTimeFailDelegate failDel, GetServerTimeSuccessDelegate successDel)
    {
        StartCoroutine(GetServerTime(failDel, successDel));
    }

    IEnumerator GetServerTime(GetServerTimeFailDelegate failDel, GetServerTimeSuccessDelegate successDel)
    {
        SyncNow = true;

        string url = timeURL;
        using WWW www = new WWW(url);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("get time www error");
            SyncNow = false;
            failDel();
            yield break;
        }
        if (!www.responseHeaders.ContainsKey("DATE"))
        {
            Debug.Log("get time can't find date error");
            SyncNow = false;
            failDel();
            yield break;
        }
        string dateStr = www.responseHeaders["DATE"];
        System.DateTime serverTime;

        if (System.DateTime.TryParse(dateStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out serverTime))
        {
            SyncNow = false;
            // For example, a local clock two days ahead differs by 48 hours, which is over the
            // 24-hour limit, so the fail callback runs and IsSync is not set.
            if (Mathf.Abs( (float)(System.DateTime.Now - serverTime).TotalHours) < serverAndSystemDiffMaxHour)
            {
                IsSync = true;
                DiffTime = serverTime - System.DateTime.Now;
                successDel(serverTime);

                if (UserData.Instance != null)
                {
                    UserData.Instance.TimeSync();
                }
            }
            else
            {
                failDel();
                Debug.Log("Time Sync Failed. Check System Time");
            }
        }
        else
        {
            Debug.Log("get time parse error");
            SyncNow = false;
            failDel();
            yield break;
        }
    }
}
