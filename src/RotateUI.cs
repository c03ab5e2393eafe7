/*
 * Spins its RectTransform about Z by angleVelocity degrees per second, scaled by frame time.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotateUI : MonoBehaviour {
    private RectTransform rt;

    public float angleVelocity = 120f;
    
    void Start() {
        rt = GetComponent<RectTransform>();
    }

    void Update() {
        if(rt) {
            rt.Rotate(new Vector3(0, 0, angleVelocity * Time.deltaTime));
        }
    }
}
