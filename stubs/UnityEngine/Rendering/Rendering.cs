// Part of the plain Unity engine stand-in for this project's host: UnityEngine.Rendering settings.
// It renders nothing; these are only the values a renderer holds.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }

    public enum ReflectionProbeUsage { Off }
}
