// Stands in for the camera maker's engine plug-in (namespace Leap.Unity): the service provider behaviour, frame
// post-processing, the capsule hand's colours and the small helpers the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Leap.Unity
{
    public enum Chirality
    {
        Left,
        Right
    }

    public class LeapServiceProvider : MonoBehaviour
    {
        public enum TrackingOptimizationMode
        {
            Desktop,
            ScreenTop,
            HMD
        }

        private Controller _controller;
        private string _specificSerialNumber;
        private long _framesSeen;

        public List<Device> Devices => GetLeapController().Devices;
        public Device CurrentDevice => GetLeapController().OpenDevice;

        public string SpecificSerialNumber
        {
            get => _specificSerialNumber;
            set
            {
                _specificSerialNumber = value;
                GetLeapController().Open(value);
            }
        }

        public Controller GetLeapController() => _controller ??= new Controller();

        public bool IsConnected() => GetLeapController().IsConnected;

        public TrackingOptimizationMode GetTrackingMode()
        {
            var policies = GetLeapController().Policies;
            if ((policies & LeapInternal.Connection.FlagForPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_SCREENTOP)) != 0)
                return TrackingOptimizationMode.ScreenTop;
            if ((policies & LeapInternal.Connection.FlagForPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_HMD)) != 0)
                return TrackingOptimizationMode.HMD;
            return TrackingOptimizationMode.Desktop;
        }

        public void ChangeTrackingMode(TrackingOptimizationMode mode) =>
            GetLeapController().SetMode(mode == TrackingOptimizationMode.HMD ? "hmd" : mode == TrackingOptimizationMode.ScreenTop ? "screentop" : "desktop");

        private void Update()
        {
            var controller = GetLeapController();
            controller.Dispatch();
            if (controller.FrameCount == _framesSeen)
                return;
            _framesSeen = controller.FrameCount;
            var frame = controller.Frame();
            PostProcessProvider.Enabled.RemoveAll(p => p == null);
            foreach (var p in PostProcessProvider.Enabled.Where(p => p.enabled && p.gameObject.activeInHierarchy).ToList())
                p.ProcessFrame(ref frame);
        }

        private void OnDestroy() => _controller?.Dispose();
    }

    public abstract class PostProcessProvider : MonoBehaviour
    {
        internal static readonly List<PostProcessProvider> Enabled = new List<PostProcessProvider>();

        protected virtual void OnEnable()
        {
            if (!Enabled.Contains(this))
                Enabled.Add(this);
        }

        public abstract void ProcessFrame(ref Frame inputFrame);
    }

    public static class Hands
    {
        public static void Transform(Frame frame, Vector3 position, Quaternion rotation)
        {
            foreach (var hand in frame.Hands)
            {
                hand.PalmPosition = rotation * hand.PalmPosition + position;
                hand.Rotation = rotation * hand.Rotation;
            }
        }
    }

    /// <summary>
    /// Only stores the two colours and draws nothing, unlike the Leap plug-in's capsule hand, which
    /// renders its spheres and cylinders in them.
    /// </summary>
    public class CapsuleHand : MonoBehaviour
    {
        public Color SphereColour { get; private set; } = Color.white;
        public Color CylinderColour { get; private set; } = Color.white;

        public void SetCustomColours(Color sphereColour, Color cylinderColour)
        {
            SphereColour = sphereColour;
            CylinderColour = cylinderColour;
        }
    }

    public class SmoothedFloat
    {
        public float value;
        public float delay;

        public SmoothedFloat(float value = 0f, float delay = 0f)
        {
            this.value = value;
            this.delay = delay;
        }

        public void Update(float input, float deltaTime)
        {
            var keep = delay > 0f && deltaTime > 0f ? (float)Math.Exp(-deltaTime / delay) : 0f;
            value = input + (value - input) * keep;
        }
    }
}
