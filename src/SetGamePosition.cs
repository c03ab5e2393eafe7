/*
 * Guides the player to place the game on a detected AR surface and confirms the placement. Each
 * frame, Update finds a plane height, from a screen raycast or else the first tracked plane. It
 * then puts a preview cube and shadow along the camera's view, at a distance derived from that
 * height and the view tilt. The cube is white when its size is in range and red otherwise, and a
 * matching prompt is shown. The play button, wired in Init, is visible only while the placement is
 * valid; pressing it moves, rotates and scales the game to the preview, anchors it and hands
 * control back through End.
 */
using GoogleARCore;
using GoogleARCore.Examples.ObjectManipulation;
using UnityEngine;
using UnityEngine.UI;

public class SetGamePosition : MonoBehaviour {
    /// <summary>
    /// viewWidthFactor is recomputed from the screen aspect in Awake, so these starting values only
    /// matter before that.
    /// </summary>
    private static float viewWidthFactor = 0.5f, viewWidthWeight = 1f;
    private static readonly float scaleMin = 0.1f, scaleMax = 1f;

    public Canvas canvas;
    public GamePlayer game;
    public GameObject shadowObj;

    bool valid;

    public GameObject SampleCube;
    public MeshRenderer cubeRenderer;

    float planeY;
    bool hasPlane;
    Trackable trackableNow;

    float scaleNow = .1f;

    public void Awake()
    {
        CalculateStaticValues();
    }

    public void Init()
    {
        ARManager.Instance.PlayButton.gameObject.SetActive(true);
        ARManager.Instance.PlayButton.SetDel(OnClickedPlayButton);
        // Clearing the plane here makes the next frames search afresh instead of reusing a height
        // from an earlier session.
        hasPlane = false;
        trackableNow = null;
    }

    public void End()
    {
        ARManager.Instance.PlayButton.HideImmediatly();
        ARManager.Instance.PlayButton.gameObject.SetActive(false);
        ARManager.Instance.deviceAnimObj.SetActive(false);
        ARManager.Instance.descTextObj.SetActive(false);
        ARManager.Instance.AROnOffRT.gameObject.SetActive(false);
        canvas.enabled = true;
        ARManager.Instance.DisablePlaneVisualizers();
        ARManager.Instance.state = ARManager.State.On;

        // gif recording (in-game)
        if (game.IsPlay && GifManager.IsOn)
        {
            GifManager.Instance.StartRecord(false, game.StageInfo.GetTitleStr());
        }
    }

    public void TurnOff()
    {
        ARManager.Instance.PlayButton.HideImmediatly();
        ARManager.Instance.PlayButton.gameObject.SetActive(false);
        ARManager.Instance.deviceAnimObj.SetActive(false);
        ARManager.Instance.descTextObj.SetActive(false);
        ARManager.Instance.AROnOffRT.gameObject.SetActive(false);
        canvas.enabled = true;
        // Unlike End, this leaves without placing the game: the object is deactivated and the game
        // is shown where it already is.
        gameObject.SetActive(false);
        ARManager.Instance.DisablePlaneVisualizers();

        game.ShowGame();
    }

    // Update is called once per frame
    public void Update () {
        CalculateProperPosition();
    }

    void CalculateStaticValues()
    {
        float fov = 60;
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        float angle = .7f;

        // With a 1080 by 1920 portrait screen the aspect is 0.5625, so the factor is 2 × tan 30° ×
        // 0.5625 × 0.7 ≈ 0.455.
        viewWidthFactor = 2 * Mathf.Tan(Mathf.Deg2Rad * fov / 2) * aspectRatio * angle;
        viewWidthWeight = 1;
    }

    public void SetPlane(Trackable plane)
    {
        if (plane == null)
        {
            return;
        }

        trackableNow = plane;
        hasPlane = true;
        planeY = (plane as TrackedPlane).CenterPose.position.y;
    }

    void CalculateProperPosition()
    {
        TrackableHitFlags raycastFilter = TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds;
        TrackableHit hit;
        // Casts from the horizontal centre at two thirds of the screen height; a hit updates the
        // plane height and trackable every frame it succeeds.
        if (Frame.Raycast(Screen.width / 2, Screen.height * 2 / 3, raycastFilter, out hit))
        {
            planeY = hit.Pose.position.y;
            hasPlane = true;
            trackableNow = hit.Trackable;
        }
        // Only when no plane has been found yet, take the first plane in ARManager that is
        // currently tracking; after that hasPlane stays true and the last known height is kept.
        if (!hasPlane)
        {
            for (int i = 0; i < ARManager.Instance.m_AllPlanes.Count; i++)
            {
                TrackedPlane detectedPlane = ARManager.Instance.m_AllPlanes[i];
                if (detectedPlane.TrackingState == TrackingState.Tracking)
                {
                    planeY = detectedPlane.CenterPose.position.y;
                    trackableNow = detectedPlane;
                    hasPlane = true;
                    break;
                }
            }
        }

        if (hasPlane)
        {
            float y1 = Camera.main.transform.position.y - planeY;

            Vector3 dir = Camera.main.transform.forward;
            float theta = -dir.y;
            
            // Camera height above the plane divided by viewWidthFactor plus the downward tilt
            // gives the distance along the forward ray; with a factor of 0.455, a camera 1.2 above
            // the plane and forward.y of -0.5, dist = 1.2 / 0.955 ≈ 1.26 and scaleNow ≈ 0.57,
            // which is valid.
            float dist = y1 / (viewWidthFactor * viewWidthWeight + theta);

            scaleNow = viewWidthFactor * dist;

            Vector3 dir2 = dir;
            dir2.y = 0;

            Vector3 newPos = Camera.main.transform.position + dir * dist;

            SampleCube.transform.position = newPos;
            // Only the displayed size is clamped; scaleNow keeps the unclamped value, which
            // decides validity and scales the game on confirm.
            SampleCube.transform.localScale = game.Size.ToVec3() * GamePlayer.BlockScale * Mathf.Clamp(scaleNow, scaleMin, scaleMax);
            // Yaw follows the camera's horizontal heading plus a further 45 degrees about the
            // vertical axis, so the cube is never tilted.
            SampleCube.transform.rotation = Quaternion.AngleAxis(45, Vector3.up) * Quaternion.LookRotation(dir2, Vector3.up);

            Vector3 newPos2 = SampleCube.transform.position;
            // The shadow sits at the cube's x and z but just 0.002 above the plane height, sized
            // from the cube's x and z and turned 90 degrees about the cube's X axis.
            newPos2.y = planeY + .002f;
            shadowObj.transform.position = newPos2;
            shadowObj.transform.localScale = new Vector3(SampleCube.transform.localScale.x, SampleCube.transform.localScale.z, 1);
            shadowObj.transform.rotation = SampleCube.transform.rotation * Quaternion.Euler(90, 0, 0);

            //setValid
            if (dist > 0 && scaleMin < scaleNow && scaleNow < scaleMax) //success
            {
                valid = true;
                ARManager.Instance.descText.text = LanguageManager.Instance.GetText("AR_START_GAME");
                ARManager.Instance.deviceAnimObj.SetActive(false);
            }
            else //mostly fail
            {
                valid = false;
                // dist is zero or negative when the camera is at or below the plane height, or
                // when it looks up far enough to make the denominator negative.
                if (0 >= dist) // try find plane
                {
                    ARManager.Instance.descText.text = LanguageManager.Instance.GetText("AR_SURFACE_DETECTION");
                    ARManager.Instance.deviceAnimObj.SetActive(true);
                }
                else if (scaleMin >= scaleNow) // look far away = too small
                {
                    ARManager.Instance.descText.text = LanguageManager.Instance.GetText("AR_START_GAME_ERROR1");
                    ARManager.Instance.deviceAnimObj.SetActive(false);
                }
                else // close = too big
                {
                    ARManager.Instance.descText.text = LanguageManager.Instance.GetText("AR_START_GAME_ERROR2");
                    ARManager.Instance.deviceAnimObj.SetActive(false);
                }
            }

            if(valid)
            {
                cubeRenderer.material.color = Color.white;
            }
            else
            {
                cubeRenderer.material.color = Color.red;
            }

            SampleCube.gameObject.SetActive(true);
            shadowObj.gameObject.SetActive(true);
        }
        else
        {
            ARManager.Instance.descText.text = LanguageManager.Instance.GetText("AR_SURFACE_DETECTION");
            ARManager.Instance.deviceAnimObj.SetActive(true);
            valid = false;
            SampleCube.gameObject.SetActive(false);
            shadowObj.SetActive(false);
        }

        // button
        ButtonUI btn = ARManager.Instance.PlayButton;
        // Checking IsShow means the button is hidden or animated in only when validity changes,
        // not every frame.
        if (btn.IsShow && !valid)
        {
            btn.HideImmediatly();
        }
        else if (valid && !btn.IsShow)
        {
            btn.ShowAnim();
        }
    }

    public void OnClickedPlayButton()
    {
        if(!valid)
        {
            return;
        }
        End();

        game.transform.position = SampleCube.transform.position;
        game.SetRotation(SampleCube.transform.rotation);
        // The button only acts when valid, so scaleNow here lies strictly between scaleMin and
        // scaleMax.
        game.transform.localScale = Vector3.one * scaleNow;
        game.ShowGame();

        // rotate camera a little for anchored cube, mostly for first time player.
        ARManager.Instance.cc.ResetRotation(false);
        AnalyticsManager.Instance.ARInitPositionEvent();


        GameObject plane = ARManager.Instance.PlaneObj;
        // The ground plane object is placed under the cube, at the detected plane height.
        plane.transform.position = new Vector3(SampleCube.transform.position.x, planeY, SampleCube.transform.position.z);
        plane.SetActive(true);
        gameObject.SetActive(false);

        if (trackableNow != null)
        {
            // Anchors the game's pose to the trackable the plane height came from.
            Anchor anchor = trackableNow.CreateAnchor(new Pose(SampleCube.transform.position, SampleCube.transform.rotation));
            ARManager.Instance.SetAnchor(anchor);
        }

        if (!GameIAPManager.IsAdFree) {
            SoldeFen.AdMob.Instance.ShowBanner();
        }
    }
}
