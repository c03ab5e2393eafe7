// Part of the plain Unity engine stand-in for this project's host: UnityEngine.XR.
// It renders nothing; the AR background renderer only holds its values.
namespace UnityEngine.XR
{
    public enum ARRenderMode { MaterialAsBackground }

    public class ARBackgroundRenderer
    {
        public Material backgroundMaterial { get; set; }
        public Camera camera { get; set; }
        public ARRenderMode mode { get; set; }
    }
}
