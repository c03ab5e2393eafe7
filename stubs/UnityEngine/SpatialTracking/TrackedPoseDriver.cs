// Part of the plain Unity engine stand-in for this project's host: UnityEngine.SpatialTracking.
// It renders and tracks nothing; the game only imports this namespace.
namespace UnityEngine.SpatialTracking
{
    public class TrackedPoseDriver : MonoBehaviour
    {
    }
}
