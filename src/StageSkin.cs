/*
 * Asset holding a stage's background texture and gradient, block prefabs and block sounds.
 */
using UnityEngine;

public class StageSkin : ScriptableObject
{
    public Texture2D backgroundTexture;
    public Gradient backgroundGradient;

    public GameObject Block2;
    public GameObject Block3;

    public AudioClip[] BlockSounds;
}
