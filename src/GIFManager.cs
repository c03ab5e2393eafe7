/*
 * Records short GIF clips of the game view through a dedicated camera and canvas, then saves,
 * shares and prunes them through a GIFElement. StartRecord sets up the capture camera either for
 * the AR camera feed or for the plain scene. It also picks the daily or basic overlay and starts
 * the recorder. EndRecord, PauseRecord and StopRecord hide the capture objects and pause the
 * recorder, and StopRecord also frees the recorder's memory. For daily puzzles, SaveRecord first
 * renders a percent and rank watermark into a shared static texture; on start, daily GIF files
 * dated before the synchronized day are deleted.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SpatialTracking;
using UnityEngine.UI;
using UnityEngine.XR;
using AppAdvisory.VSGIF;

public class GifManager : MonoBehaviour
{
    public Camera CameraForGIF;
    public Canvas CanvasForGIF;
    public TextMeshProUGUI DailyTimeText;
    public TextMeshProUGUI BasicStagenameText;
    public GIFElement gifElement;

    public Canvas CanvasForWatermark;
    public Camera CameraForWatermark;
    public TextMeshProUGUI percentText;
    public TextMeshProUGUI rankText;

    public GameObject DailyGIFUI;
    public GameObject BasicARGIFUI;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed; a later instance replaces an earlier one.
    /// </summary>
    public static GifManager Instance { get; private set; }

    /// <summary>
    /// Shared by all instances and created lazily by MakeWatermarkTexture at the GIF size read on
    /// first use; later calls reuse it without resizing.
    /// </summary>
    public static RenderTexture waterMarkRT;
    public static Texture2D waterMarkTexture;

    public static readonly bool IsOn = true;

    #region Unity
    /// <summary>
    /// Created only for AR recordings so the camera feed's material is drawn behind the GIF camera;
    /// EndRecord and StopRecord detach and drop it, PauseRecord leaves it attached.
    /// </summary>
    private UnityEngine.XR.ARBackgroundRenderer m_BackgroundRenderer;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
       
        // Deletes outdated daily GIFs now, or once the clock has been synchronized.
        RemovePastGifs();
    }

    #endregion
    public void setDailyTimeText(string text)
    {
        DailyTimeText.text = text;
    }

    /// <summary>
    /// WaitForSeconds uses scaled game time, so a changed timeScale stretches or shortens the delay
    /// before EndRecord runs.
    /// </summary>
    IEnumerator PauseAfterSecond(float delay)
    {
        yield return new WaitForSeconds(delay);
        EndRecord();
    }

    public void StartRecord(bool isDaily, string stageName)
    {
        CanvasForGIF.gameObject.SetActive(true);
        
        if (isDaily)
        {
            DailyGIFUI.SetActive(true);
            BasicARGIFUI.SetActive(false);
        }
        else
        {
            DailyGIFUI.SetActive(false);
            BasicARGIFUI.SetActive(true);
            BasicStagenameText.text = stageName;
            
        }

        // The projection matrix comes from ARCore's camera image so the GIF lines up with the
        // feed; the field of view is recovered from m11 = 1/tan(fov/2), e.g. m11 = 1 gives
        // 2*atan(1) = 90 degrees; the canvas sits at 0.1, just beyond the 0.01 near plane.
        if(ARManager.Instance.IsOnAR == true)
        {
            CameraForGIF.nearClipPlane = 0.01f;
            CameraForGIF.projectionMatrix = GoogleARCore.Frame.CameraImage.GetCameraProjectionMatrix(CameraForGIF.nearClipPlane, CameraForGIF.farClipPlane);
            CameraForGIF.fieldOfView = Mathf.Rad2Deg * 2 * Mathf.Atan(1 / CameraForGIF.projectionMatrix.m11);
            CanvasForGIF.planeDistance = 0.1f;
        }
        else
        {
            CameraForGIF.nearClipPlane = 0.3f;
            // Resetting the projection matrix is needed so the fieldOfView set next takes effect
            // again after an AR recording replaced the matrix.
            CameraForGIF.ResetProjectionMatrix();
            CameraForGIF.fieldOfView = 5f;
            CanvasForGIF.planeDistance = 20f;
        }

        // The target is allocated once at twice the GIF width and height with a 16-bit depth
        // buffer, e.g. a 320 by 240 GIF renders into 640 by 480, and is reused by later
        // recordings.
        if(CameraForGIF.targetTexture == null)
        {
            RenderTexture temp = new RenderTexture(gifElement.gifSettings.width * 2,
                gifElement.m_Height * 2, 16, RenderTextureFormat.ARGB32);
            temp.Create();

            CameraForGIF.targetTexture = temp;
        }

        // The main camera's angle is scaled by the GIF height over the height the GIF width spans
        // at the screen aspect; for width 320, aspect 0.5 and height 480 that is 480/640 = 0.75.
        // This replaces the field of view chosen above.
        if(RushHourHelper.IsIphoneX())
        {
            
            CameraForGIF.fieldOfView = Camera.main.fieldOfView * (gifElement.m_Height / (gifElement.gifSettings.width / Camera.main.aspect));
            
        }
        if (ARManager.Instance.IsOnAR == true)
        {
            m_BackgroundRenderer = new UnityEngine.XR.ARBackgroundRenderer();
            m_BackgroundRenderer.backgroundMaterial = Camera.main.GetComponent<GoogleARCore.ARCoreBackgroundRenderer>().BackgroundMaterial;
            m_BackgroundRenderer.camera = CameraForGIF;
            m_BackgroundRenderer.mode = UnityEngine.XR.ARRenderMode.MaterialAsBackground;
        }
        
        // The camera is turned on only after its target texture and background are ready, and old
        // frames are cleared before recording starts.
        CameraForGIF.gameObject.SetActive(true);

        gifElement.ClearFrames();
        gifElement.Record();
    }

    public void EndRecord(float delay)
    {
        StartCoroutine(PauseAfterSecond(delay));
    }

    /// <summary>
    /// Unlike StopRecord, this does not call FlushMemory on the recorder.
    /// </summary>
    public void EndRecord()
    {
        CanvasForGIF.gameObject.SetActive(false);
        CameraForGIF.gameObject.SetActive(false);
        
        gifElement.Pause();

        if (m_BackgroundRenderer != null)
        {
            m_BackgroundRenderer.camera = null;
            m_BackgroundRenderer = null;
        }        
    }

    /// <summary>
    /// Same steps as EndRecord, followed by FlushMemory on the recorder.
    /// </summary>
    public void StopRecord()
    {
        CanvasForGIF.gameObject.SetActive(false);
        CameraForGIF.gameObject.SetActive(false);

        gifElement.Pause();

        if (m_BackgroundRenderer != null)
        {
            m_BackgroundRenderer.camera = null;
            m_BackgroundRenderer = null;
        }

        gifElement.FlushMemory();
    }

    /// <summary>
    /// Hides the capture objects and pauses without detaching m_BackgroundRenderer.
    /// </summary>
    public void PauseRecord()
    {
        CanvasForGIF.gameObject.SetActive(false);
        CameraForGIF.gameObject.SetActive(false);

        gifElement.Pause();
    }

    /// <summary>
    /// Runs as a coroutine; lazy is handed to GIFElement.Save unchanged.
    /// </summary>
    public void SaveRecord(string filename, bool isDaily, bool lazy = true)
    {        
        StartCoroutine(DoSaveRecord(filename, isDaily, lazy));
    }

    IEnumerator DoSaveRecord(string filename,bool isDaily, bool lazy)
    {
        // Daily saves render the watermark first and wait one more frame so waterMarkTexture is
        // filled before Save runs.
        if(isDaily)
        {
            yield return StartCoroutine(this.MakeWatermarkTexture());
            yield return new WaitForEndOfFrame();
        }
        gifElement.Save(filename, isDaily, lazy);
    }

    /// <summary>
    /// Always uses the native share sheet; del, if given, is passed through to GIFElement.
    /// </summary>
    public void ShareGIF(string filename, string shareText, AppAdvisory.VSGIF.GIFElement.loadGifFinishDel del = null)
    {
        gifElement.ShareGIF(ShareType.Native, filename, shareText, del);
    }

    IEnumerator MakeWatermarkTexture()
    {
        percentText.text = DailyPuzzleManager.PercentText;
        // A rank of zero or below is shown as "-".
        rankText.text = DailyPuzzleManager.Rank > 0 ? DailyPuzzleManager.Rank.ToString() : "-";

        int currentHeight = Screen.height;
        if (waterMarkRT == null)
        {
            waterMarkRT = new RenderTexture(gifElement.gifSettings.width, gifElement.m_Height, 0, RenderTextureFormat.ARGB32);
            waterMarkRT.wrapMode = TextureWrapMode.Clamp;
            waterMarkRT.filterMode = FilterMode.Bilinear;
            waterMarkRT.anisoLevel = 0;

            CameraForWatermark.targetTexture = waterMarkRT;            
        }

        if(waterMarkTexture == null)
        {
            waterMarkTexture = new Texture2D(gifElement.gifSettings.width, gifElement.m_Height, TextureFormat.RGB24, true);
            waterMarkTexture.hideFlags = HideFlags.HideAndDontSave;
            waterMarkTexture.wrapMode = TextureWrapMode.Clamp;
            waterMarkTexture.filterMode = FilterMode.Bilinear;
            waterMarkTexture.anisoLevel = 0;
        }

        // The watermark canvas and camera are on only around the capture; waiting for end of frame
        // lets the new text lay out before the manual Render.
        CanvasForWatermark.gameObject.SetActive(true);
        CameraForWatermark.gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();

        CameraForWatermark.Render();

        // ReadPixels copies from the active render texture, so waterMarkRT is made active for the
        // copy and cleared afterwards; Apply uploads the pixels and, since the texture has
        // mipmaps, its mip levels.
        RenderTexture.active = waterMarkRT;
        waterMarkTexture.ReadPixels(new Rect(0, 0, waterMarkRT.width, waterMarkRT.height), 0, 0);
        waterMarkTexture.Apply();
        RenderTexture.active = null; 
        
        yield return new WaitForEndOfFrame();

        CanvasForWatermark.gameObject.SetActive(false);
        CameraForWatermark.gameObject.SetActive(false);
    }

    private void RemovePastGifs()
    {
        // If time is already synced it prunes at once; otherwise the method is handed to
        // TimeManager to run with the synchronized time.
        if (TimeManager.Instance.IsSync)
        {
            RemovePastGifsTime(TimeManager.Instance.SynchronizedTime);
        }
        else
        {
            TimeManager.Instance.AddSyncAfterDelegate(RemovePastGifsTime);
        }
    }

    private void RemovePastGifsTime(System.DateTime time)
    {
        string gifFolderPath = GIFElement.appDataPath;
        var files = Directory.GetFiles(gifFolderPath);

        // Only DAILY_ followed by exactly eight digits and gif match; those digits start at index
        // 6, right after the six-character prefix.
        string pattern = @"^DAILY_[0-9]{8,8}.gif$";
        var reg = new Regex(pattern);

        // Encodes the day as Year*10000 + Month*100 + Day so integer order matches calendar order;
        // files whose eight digits are smaller are from an earlier day and get deleted, while
        // today's file is kept.
        int currentDateValue = time.Year * 10000 + time.Month * 100 + time.Day;
        for (int i = 0; i < files.Length; ++i)
        {
            var fileName = Path.GetFileName(files[i]);
            var match = reg.Match(fileName);
            if(match.Success)
            {
                string dateStr = fileName.Substring(6, 8);
                int dateValue;
                if (int.TryParse(dateStr, out dateValue))
                {
                    if (dateValue < currentDateValue)
                    {
                        File.Delete(files[i]);
                    }
                }
            }
        }
    }
}
