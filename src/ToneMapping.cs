/*
 * Draws each finished camera frame to the output through the assigned material.
 */
using UnityEngine;

public class ToneMapping : MonoBehaviour
{
    public Material material;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);
    }
}
