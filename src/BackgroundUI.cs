/*
 * Each frame samples the scene's Background colors at the top, middle and bottom and feeds them
 * into two stacked gradients that meet at the middle color; a Background must exist when Awake
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundUI : MonoBehaviour
{
    private Background background;

    public UiEffect.GradientColor Up;
    public UiEffect.GradientColor Down;

    void Awake()
    {
        background = FindObjectOfType<Background>();
    }

    void Update()
    {
        Color c1 = background.Evaluate(0f);
        Color c2 = background.Evaluate(0.5f);
        Color c3 = background.Evaluate(1.0f);

        Up.colorTop = c1;
        Up.colorBottom = c2;

        Down.colorTop = c2;
        Down.colorBottom = c3;
    }
}
