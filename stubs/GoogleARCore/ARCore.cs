// Stand-in for the Google ARCore SDK (GoogleARCore), written from how the game calls it, and for
// ProgressIndicatorManager, the AR surface-scan indicator. The device offers AR; while an
// ARCoreSession component is enabled the session runs: the point cloud grows with game time and,
// after one second, one horizontal plane at y=0 is tracked. Frame.Raycast hits that plane under
// the screen point. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public enum TrackingState { Tracking }

    public enum ApkAvailabilityStatus { SupportedInstalled }

    public enum TrackableQueryFilter { All }

    [Flags]
    public enum TrackableHitFlags { PlaneWithinPolygon = 1, PlaneWithinBounds = 2 }

    public class AsyncTask<T>
    {
        public AsyncTask(T result) { Result = result; }

        public T Result { get; }

        public AsyncTask<T> ThenAction(Action<T> action)
        {
            action(Result);
            return this;
        }
    }

    public abstract class Trackable
    {
        /// <summary>
        /// Always Tracking in this stub, unlike ARCore, where a trackable can also report Paused or
        /// Stopped.
        /// </summary>
        public TrackingState TrackingState { get { return TrackingState.Tracking; } }

        public Anchor CreateAnchor(Pose pose)
        {
            GameObject go = new GameObject("Anchor");
            go.transform.position = pose.position;
            go.transform.rotation = pose.rotation;
            return go.AddComponent<Anchor>();
        }
    }

    public class TrackedPlane : Trackable
    {
        public Pose CenterPose { get { return new Pose(Vector3.zero, Quaternion.identity); } }
    }

    public struct TrackableHit
    {
        public Pose Pose;
        public Trackable Trackable;
    }

    public class Anchor : MonoBehaviour { }

    public class ARCoreBackgroundRenderer : MonoBehaviour
    {
        public Material BackgroundMaterial;
    }

    public class ARCoreSession : MonoBehaviour
    {
        private void OnEnable() { Session.Start(); }

        private void OnDisable() { Session.Stop(); }
    }

    public static class Session
    {
        private static bool running;
        private static float startTime;
        private static readonly TrackedPlane plane = new TrackedPlane();


        internal static float RunTime { get { return running ? Time.time - startTime : 0f; } }

        internal static TrackedPlane Plane { get { return RunTime >= 1f ? plane : null; } }

        internal static void Start()
        {
            running = true;
            startTime = Time.time;
        }

        internal static void Stop() { running = false; }

        public static AsyncTask<ApkAvailabilityStatus> CheckApkAvailability()
        {
            return new AsyncTask<ApkAvailabilityStatus>(ApkAvailabilityStatus.SupportedInstalled);
        }

        /// <summary>
        /// The filter is ignored here, whereas ARCore's New and Updated filters narrow the list to
        /// trackables that are new or changed this frame.
        /// </summary>
        public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter = TrackableQueryFilter.All) where T : Trackable
        {
            trackables.Clear();
            if (Plane is T found)
            {
                trackables.Add(found);
            }
        }
    }

    public static class Frame
    {
        public static class PointCloud
        {
            public static int PointCount { get { return (int)(Session.RunTime * 30f); } }
        }

        public static class CameraImage
        {
            public static Matrix4x4 GetCameraProjectionMatrix(float nearClipping, float farClipping)
            {
                // Both clipping distances are ignored here and the main camera's own matrix comes
                // back, unlike ARCore, which builds the matrix from the device camera with the
                // near and far planes given.
                return Camera.main.projectionMatrix;
            }
        }

        /// <summary>
        /// The flags are ignored here, so any downward ray hits the unbounded y=0 plane, unlike
        /// ARCore, which limits hits to the kinds asked for, such as inside the plane's polygon.
        /// </summary>
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            hitResult = new TrackableHit();
            TrackedPlane plane = Session.Plane;
            if (plane == null)
            {
                return false;
            }
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(x, y, 0f));
            if (ray.direction.y >= 0f || ray.origin.y <= 0f)
            {
                return false;
            }
            Vector3 point = ray.origin + ray.direction * (-ray.origin.y / ray.direction.y);
            hitResult.Pose = new Pose(point, Quaternion.identity);
            hitResult.Trackable = plane;
            return true;
        }
    }
}

public class ProgressIndicatorManager : MonoBehaviour
{
    public event Action AnimationFinishedEvent;

    public void Reset() { }

    public void SetParticleCount(int count) { }

    public void SetSurfaceDetected()
    {
        if (AnimationFinishedEvent != null)
        {
            AnimationFinishedEvent();
        }
    }
}
