// Part of the plain Unity engine stand-in for this project's host: the Standard Assets cinematic
// ambient occlusion effect. It renders nothing; only its enabled flag (from Behaviour) is read.
namespace UnityStandardAssets.CinematicEffects
{
    public class AmbientOcclusion : UnityEngine.MonoBehaviour
    {
    }
}
