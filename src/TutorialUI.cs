using UnityEngine;
using TMPro;

// The tutorial's hints: "drag a block" on the first tutorial stage and "turn the board" on the
// second, shown until the board has been turned.
public class TutorialUI : MonoBehaviour
{
    private static readonly string StepDragStrKey = "TUTORIAL_DRAG";
    private static readonly string StepCameraStrKey = "TUTORIAL_CAMERA";

    public TextMeshProUGUI StepDragText;
    public TextMeshProUGUI StepCameraText;

    private bool isStepCamera;

    public bool IsStepCamera
    {
        get { return isStepCamera; }
    }

    void Awake()
    {
        HideAll();
    }

    public void ShowStepDrag()
    {
        StepDragText.text = LanguageManager.Instance.GetText(StepDragStrKey);
        StepDragText.gameObject.SetActive(true);
    }

    public void ShowStepCamera()
    {
        StepCameraText.text = LanguageManager.Instance.GetText(StepCameraStrKey);
        StepCameraText.gameObject.SetActive(true);
        isStepCamera = true;
    }

    public void HideStepCamera()
    {
        StepCameraText.gameObject.SetActive(false);
        isStepCamera = false;
    }

    public void HideAll()
    {
        StepDragText.gameObject.SetActive(false);
        HideStepCamera();
    }
}
