/*
 * Sets up iTween on start, then shrinks the object to half size over half a second.
 */
using UnityEngine;

public class iTweenTest : MonoBehaviour
{
    void Start()
    {
        iTween.Init(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * 0.5f, "time", 0.5f));
    }

    void Update()
    {
    }
}
