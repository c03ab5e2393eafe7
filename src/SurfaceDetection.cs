/*
 * Runs the first AR step, waiting for a surface to be found before placement starts. Reset hides
 * the game and shows the detection prompts. While the object is enabled, a coroutine ticks every
 * frame, feeding the point-cloud size to the progress indicator and alternating the prompt text if
 * the search takes long. Once ARManager reports a plane the indicator is told, and when its
 * animation finishes, OnSurfaceDetected enables SetGamePosition and switches ARManager to the
 * positioning state.
 */
using GoogleARCore;
using UnityEngine;
using System.Collections;
using UnityEngine.Purchasing;
using GoogleARCore.Examples.ObjectManipulation;

public class SurfaceDetection : MonoBehaviour
{
    private static readonly string descStringKeyDefault = "AR_SURFACE_DETECTION";
    private static readonly string descStringKeyTooLong = "AR_SURFACE_DETECTION_TOOLONG";

    public Canvas canvas;
    public GamePlayer game;
    public ProgressIndicatorManager progressIndicatorManager;
    public SetGamePosition setGamePosition;
    public GameObject pointCloudVisualizer;

    private bool isPlaneDetected, isPlaneVisible, isPlaneFound;

    private enum TextState { Begin, Show1, Show2 }
    private TextState state;
    private float stateTime;


    void Awake()
    {
        // Subscribed once here rather than in OnEnable, so repeated enabling does not add
        // duplicate handlers.
        this.progressIndicatorManager.AnimationFinishedEvent += OnSurfaceDetected;
    }

    public void Reset()
    {
        isPlaneDetected = false;
        this.isPlaneVisible = false;
        this.isPlaneFound = false;

        progressIndicatorManager.Reset();
        this.canvas.enabled = false;
        ARManager.Instance.deviceAnimObj.SetActive(true);
        ARManager.Instance.descTextObj.SetActive(true);
        ARManager.Instance.AROnOffRT.gameObject.SetActive(true);
        
        
        // show Text
        ARManager.Instance.descText.text = LanguageManager.Instance.GetText(descStringKeyDefault);

        // Hide Game
        this.game.HideGame();

        if (!GameIAPManager.IsAdFree) {
            SoldeFen.AdMob.Instance.HideBanner();
        }

        // Restarts the prompt timer so the long-search text appears 15 seconds after this reset.
        state = TextState.Begin;
        stateTime = 0;
    }

    public void TurnOff()
    {
        ARManager.Instance.deviceAnimObj.SetActive(false);
        ARManager.Instance.AROnOffRT.gameObject.SetActive(false);
        ARManager.Instance.descTextObj.SetActive(false);

        this.pointCloudVisualizer.SetActive(false);
        this.canvas.enabled = true;
        this.game.ShowGame();
    }

    public void OnSurfaceDetected()
    {
        ARManager.Instance.deviceAnimObj.SetActive(false);
        this.pointCloudVisualizer.SetActive(false);
        this.setGamePosition.gameObject.SetActive(true);
        this.setGamePosition.Init();
        AnalyticsManager.Instance.ARInitSurfaceEvent();
        ARManager.Instance.state = ARManager.State.SetPosition;
    }

    void OnEnable()
    {
        // The tick loop runs only while the object is enabled; OnDisable stops this same
        // coroutine.
        this.tickCoroutine = StartCoroutine(this.BeginTick());
    }

    void OnDisable()
    {
        StopCoroutine(this.tickCoroutine);
    }

    private IEnumerator BeginTick()
    {
        while (true)
        {
            this.Tick();
            yield return null;
        }
    }

    private Coroutine tickCoroutine;
    void Tick()
    {
        if (!isPlaneDetected)
        {
            var pointCount = GoogleARCore.Frame.PointCloud.PointCount;
            progressIndicatorManager.SetParticleCount(pointCount);

            // update text draw
            if (state == TextState.Begin)
            {
                stateTime += Time.deltaTime;
                // After 15 seconds without a plane the prompt switches to the long-search text,
                // then Show1 and Show2 swap it back and forth every 3 seconds.
                if (stateTime >= 15)
                {
                    state = TextState.Show1;
                    stateTime = 0;
                    ARManager.Instance.descText.text = LanguageManager.Instance.GetText(descStringKeyTooLong);
                }
            }
            else if (state == TextState.Show1)
            {
                stateTime += Time.deltaTime;
                if (stateTime >= 3)
                {
                    stateTime = 0;
                    state = TextState.Show2;
                    ARManager.Instance.descText.text = LanguageManager.Instance.GetText(descStringKeyDefault);
                }
            }
            else if(state == TextState.Show2)
            {
                stateTime += Time.deltaTime;
                if (stateTime >= 3)
                {
                    stateTime = 0;
                    state = TextState.Show1;
                    ARManager.Instance.descText.text = LanguageManager.Instance.GetText(descStringKeyTooLong);
                }
            }
            
            // Setting isPlaneDetected stops all further ticking work, so the indicator is told
            // only once; the hand-off waits for its animation event.
            if (ARManager.Instance.PlaneCount > 0)
            {
                progressIndicatorManager.SetSurfaceDetected();
                isPlaneDetected = true;
            }
        }
    }
}
