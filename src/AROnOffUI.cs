/*
 * Drives an AR toggle panel: it shows only when the device reports AR as available, slides between
 * an up and a down spot, and its knob position and color stand for on or off. A click flips AR
 * through ARManager, but the knob visuals change only when ShowUIOn or ShowUIOff is called.
 */
using UnityEngine;
using UnityEngine.UI;


public class AROnOffUI : BaseUI
{
    public RectTransform thisRT;

    public RectTransform ToggleRT;
    public Image ToggleImage;

    public Vector2 OnPosition = new Vector2(120f, 0f);
    public Vector2 OffPosition = new Vector2(-120f, 0f);
    public Vector2 UpPosition;
    public Vector2 DownPosition;

    public Color OffColor = new Color(128f / 255f, 128f / 255f, 128f / 255f, 1f);
    public Color OnColor = new Color(15f / 255f, 240f / 255f, 15f / 255f, 1f);

    /// <summary>
    /// Below zero means no curve move is running; while running, Update advances it by the frame
    /// time.
    /// </summary>
    private float animTime = -1f;
    public AnimationCurve MoveAnimCurve;
    private Vector2 startPosition = Vector2.zero;
    private Vector2 endPosition = Vector2.zero;

    void Update()
    {
        if (animTime >= 0f)
        {
            animTime += Time.deltaTime;

            // The curve's last key time is the move's length, so the curve needs at least one key
            // or this index throws. The curve value blends the two ends: 0 gives startPosition, 1
            // gives endPosition, and 0.25 gives three quarters start plus one quarter end. Once
            // the time passes the end, the panel snaps to endPosition and goes idle.
            float maxTime = MoveAnimCurve.keys[MoveAnimCurve.keys.Length - 1].time;
            if (animTime >= maxTime)
            {
                animTime = -1f;
                thisRT.anchoredPosition = endPosition;
            }
            else
            {
                float value = MoveAnimCurve.Evaluate(animTime);
                Vector2 pos = value * endPosition + (1f - value) * startPosition;
                thisRT.anchoredPosition = pos;
            }
        }
    }

    public override void ShowAnim()
    {
        // Without AR support the call does nothing, so the panel keeps whatever state it had.
        if (ARManager.Instance.IsDeviceARAvailable)
        {   
            base.ShowAnim();
        }
    }

    public override void ShowImmediatly()
    {
        if (ARManager.Instance.IsDeviceARAvailable)
        {
            base.ShowImmediatly();
        }
    }

    public void SetPositionUp()
    {
        SetPosition(UpPosition);
    }
    
    public void SetPositionDown()
    {
        SetPosition(DownPosition);
    }

    private void SetPosition(Vector2 position)
    {
        // A hidden panel jumps straight to the spot, while a shown one tweens there over 0.2
        // seconds, and only if it isn't already there.
        if (!IsShow)
        {
            thisRT.anchoredPosition = position;
        }
        else if (thisRT.anchoredPosition != position)
        {
            TweenMove(position, 0.2f);
        }
    }

    public void TweenMove(Vector2 target, float time)
    {
        // iTween calls MovePosition by name on each step, so renaming that method stops the tween
        // from moving the panel.
        iTween.ValueTo(gameObject, iTween.Hash("from", thisRT.anchoredPosition, "to", target, "time", time,
            "onupdatetarget", gameObject, "onupdate", "MovePosition"));
    }

    public void MovePosition(Vector2 position)
    {
        thisRT.anchoredPosition = position;
    }

    public void ShowUIOn()
    {
        ToggleRT.anchoredPosition = OnPosition;
        ToggleImage.color = OnColor;
    }

    public void ShowUIOff()
    {
        ToggleRT.anchoredPosition = OffPosition;
        ToggleImage.color = OffColor;
    }

    private void Init()
    {
        if (ARManager.Instance.IsOnAR)
        {
            ShowUIOn();
        }
        else
        {
            ShowUIOff();
        }
    }

    private void TurnOff()
    {
        ARManager.Instance.TurnOff();
    }

    private void TurnOn()
    {
        ARManager.Instance.TurnOn();
    }

    public void OnClickedButton()
    {
        if (ARManager.Instance.IsOnAR)
        {
            TurnOff();
        }
        else
        {
            TurnOn();
        }
    }
}
