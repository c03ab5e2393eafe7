/*
 * Shrinks a full-screen RectTransform to leave room for a bottom ad banner, using an estimated
 * banner height converted to canvas units.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ScreenSizeByBanner : MonoBehaviour {
    private RectTransform rt;
    private RectTransform canvasRT;

    private void Start() {
        rt = GetComponent<RectTransform>();
        if(rt == null) {
            Destroy(this);
            return;
        }

        canvasRT = rt.parent.GetComponent<RectTransform>();
        if(canvasRT == null) {
            Destroy(this);
            return;
        }

        // The banner margin applies unless the ad-free flag is set.
        SetSize(!GameIAPManager.IsAdFree);
    }

    public void SetSize(bool hasBanner) {
        // On devices the helper flags, the anchors are first inset top and bottom by fixed
        // fractions of the parent's height.
        if(RushHourHelper.IsIphoneX()) {
            float ah = 102f / 2436f;
            float bh = 132f / 2436f;
            rt.anchorMin = new Vector2(0, ah);
            rt.anchorMax = new Vector2(1, 1 - bh);
        }

        if(hasBanner) {
            // Banner가 있으면
            float bannerHeight = CalculateBannerHeight();
            // 2. 자신의 offsetMin의 y를 Banner 길이만큼 키워준다.
            rt.offsetMax = new Vector2(0.0f, 0.0f);
            rt.offsetMin = new Vector2(0.0f, bannerHeight);
        }
        else {
            // Banner가 없으면
            // offset값 0,0
            rt.offsetMax = new Vector2(0.0f, 0.0f);
            rt.offsetMin = new Vector2(0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Converts a 50-dp banner to pixels at dpi/160, then to canvas units: at 320 dpi that is 100
    /// px, and with a 1920-unit canvas on a 2560-px screen it becomes 75.
    /// </summary>
    private float CalculateBannerHeight() {// SmartBanner 높이 계산하기
        float dpi = Screen.dpi;
        if(SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6") {
            dpi = 458f;// 아이폰 X일 경우 화면 DPI을 하드코딩 한다.
        }

        float bannerHeight = (dpi / 160f * 50f);    // SmartBanner 높이 계산 (픽셀 단위)

        bannerHeight = bannerHeight * canvasRT.rect.height / Screen.height;

        return bannerHeight;
    }
}
