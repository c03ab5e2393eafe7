/*
 * Runs the AR mode as a state machine that is either Off or one of three AR states. Awake
 * registers the instance, asks ARCore asynchronously whether AR is installed and supported, and
 * hides the session and every AR object. TurnOn enters SurfaceDetection and enables the session.
 * From then on, Update refreshes the tracked-plane list each frame. SetAnchor parents the board to
 * an anchor so it stays there. TurnOff unparents the board, destroys the anchor, and restores the
 * normal quality, board rotation, camera and banner.
 */
using System.Collections.Generic;
using GoogleARCore;
using TMPro;
using UnityEngine;

// Turns the AR mode on and off. On: the ARCore session runs, SurfaceDetection waits for a plane,
// SetGamePosition lets the player place the board on it, and the board then stays anchored there.
public class ARManager : MonoBehaviour
{
    public enum State
    {
        Off,
        SurfaceDetection,
        SetPosition,
        On,
    }

    private static ARManager instance;

    // The Game scene's ARManager. Before it wakes (the Loading scene's analytics read IsOnAR), an
    // idle one on an inactive object answers: it never wakes or updates, so AR is off.
    public static ARManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject idle = new GameObject("ARManager");
                idle.SetActive(false);
                instance = idle.AddComponent<ARManager>();
            }
            return instance;
        }
    }

    public ARCoreSession session;
    public SurfaceDetection surfaceDetection;
    public SetGamePosition setGamePosition;
    public GamePlayer game;
    public CameraController cc;

    public ButtonUI PlayButton;
    public TextMeshProUGUI descText;
    public GameObject descTextObj;
    public GameObject deviceAnimObj;
    public RectTransform AROnOffRT;
    public GameObject PlaneObj;
    public GameObject PlaneVisualizer;

    public State state = State.Off;
    public List<TrackedPlane> m_AllPlanes = new List<TrackedPlane>();

    private bool isDeviceARAvailable;
    private Anchor anchor;

    public bool IsOnAR
    {
        get { return state != State.Off; }
    }

    public bool IsDeviceARAvailable
    {
        get { return isDeviceARAvailable; }
    }

    public int PlaneCount
    {
        get { return m_AllPlanes.Count; }
    }

    void Awake()
    {
        // Replaces any idle instance that the Instance getter created earlier; that idle object
        // itself is left in the scene.
        instance = this;

        // The answer arrives in a callback, so IsDeviceARAvailable reads false until it does.
        Session.CheckApkAvailability().ThenAction((status) =>
        {
            isDeviceARAvailable = status == ApkAvailabilityStatus.SupportedInstalled;
        });

        // The game always starts in normal mode: state is Off, the session is disabled and all AR
        // visuals are hidden.
        session.enabled = false;
        surfaceDetection.gameObject.SetActive(false);
        setGamePosition.gameObject.SetActive(false);
        PlayButton.gameObject.SetActive(false);
        descTextObj.SetActive(false);
        deviceAnimObj.SetActive(false);
        AROnOffRT.gameObject.SetActive(false);
        PlaneObj.SetActive(false);
        PlaneVisualizer.SetActive(false);
    }

    void Update()
    {
        if (state == State.Off)
        {
            return;
        }

        // The list is refilled in place each frame, so PlaneCount always reflects the latest
        // query; with TrackableQueryFilter.All it holds every known plane, not only new ones.
        Session.GetTrackables<TrackedPlane>(m_AllPlanes, TrackableQueryFilter.All);
        if (state == State.SurfaceDetection || state == State.SetPosition)
        {
            // In the On state the visualizer is left as it is.
            PlaneVisualizer.SetActive(PlaneCount > 0);
        }
    }

    public void TurnOn()
    {
        state = State.SurfaceDetection;
        session.enabled = true;

        QualityManager.SetQualityAR(true);
        game.InitRotationAR();
        game.ResetTransform();
        cc.ResetRotation();

        // The detector is reset before it is activated, so no plane or state from an earlier AR
        // run carries over.
        surfaceDetection.Reset();
        surfaceDetection.pointCloudVisualizer.SetActive(true);
        surfaceDetection.gameObject.SetActive(true);

        MainUI.Instance.AROnOffUI.ShowUIOn();
        LanguageManager.Instance.ARChanged();
        AnalyticsManager.Instance.AROnEvent();
    }

    public void TurnOff()
    {
        state = State.Off;
        session.enabled = false;
        // Update stops refreshing the list once the state is Off, so it is cleared here to make
        // PlaneCount read zero.
        m_AllPlanes.Clear();

        surfaceDetection.TurnOff();
        surfaceDetection.gameObject.SetActive(false);
        setGamePosition.TurnOff();
        PlaneObj.SetActive(false);

        // Unity's bool check is also false for an anchor that is already destroyed.
        if (anchor)
        {
            // Unparenting first, keeping the world pose, stops the board from being destroyed
            // along with its anchor's object.
            game.transform.SetParent(null, true);
            Destroy(anchor.gameObject);
            anchor = null;
        }

        QualityManager.SetQualityAR(false);
        game.InitRotation();
        game.ResetTransform();
        cc.ResetRotation();
        cc.CalculateTransform();

        // The banner comes back only for players without ad removal.
        if (!GameIAPManager.IsAdFree)
        {
            SoldeFen.AdMob.Instance.ShowBanner();
        }

        MainUI.Instance.AROnOffUI.ShowUIOff();
        LanguageManager.Instance.ARChanged();
        AnalyticsManager.Instance.AROffEvent();
    }

    public void SetAnchor(Anchor anchor)
    {
        if (this.anchor)
        {
            Destroy(this.anchor.gameObject);
        }
        this.anchor = anchor;
        // Passing true keeps the board where it is in the world; after that it follows the anchor.
        game.transform.SetParent(anchor.transform, true);
    }

    public void DisablePlaneVisualizers()
    {
        PlaneVisualizer.SetActive(false);
    }
}
