/*
 * Plays the recorder's captured frames as a looping animation on a RawImage while enabled, and
 * blanks the image when disabled.
 */
using System.Collections;
using System.Collections.Generic;
using AppAdvisory.VSGIF;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class GifPreview : MonoBehaviour
{
    RawImage image;
    GIFElement gifElement;

    /// <summary>
    /// Uses the first GIFElement in the scene; if it or the RawImage is missing, the component
    /// destroys itself.
    /// </summary>
    private void Awake()
    {
        gifElement = FindObjectOfType<GIFElement>();
        if (gifElement == null)
        {
            Destroy(this);
        }

        image = GetComponent<RawImage>();
        if (image == null)
        {
            Destroy(this);
        }
    }

    private void OnEnable()
    {
        StartCoroutine(AnimTextures());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        image.texture = null;
    }

    /// <summary>
    /// Each pass shows every frame for 1 / framePerSecond seconds; the yield after the list keeps
    /// an empty frame list from looping forever within one frame.
    /// </summary>
    IEnumerator AnimTextures()
    {
        while (true)
        {
            for (int i = 0; i < gifElement.m_listText.Count; i++)
            {
                Texture2D t = gifElement.m_listText[i];
                image.texture = t;

                float waitTime = 1 / gifElement.gifSettings.framePerSecond;
                yield return new WaitForSeconds(waitTime);
            }

            yield return null;
        }

    }

}
