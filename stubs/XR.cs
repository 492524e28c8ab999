// Stand-in for the headset and its controllers (UnityEngine.XR): each device reports what the host
// put in InputDevices.state for it; a device starts at rest (nothing pressed, sticks centred, at the
// origin, not rotated). There is no tracking and no hardware.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftHand,
        RightHand,
        Head
    }

    public struct InputFeatureUsage<T>
    {
        public string name;

        public InputFeatureUsage(string name)
        {
            this.name = name;
        }
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("trigger");
        public static readonly InputFeatureUsage<float> grip = new InputFeatureUsage<float>("grip");
        public static readonly InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("primary2DAxis");
        public static readonly InputFeatureUsage<Vector2> secondary2DAxis = new InputFeatureUsage<Vector2>("secondary2DAxis");
        public static readonly InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("devicePosition");
        public static readonly InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("deviceRotation");
    }

    public static class InputDevices
    {
        public static readonly Dictionary<(XRNode, string), object> state = new Dictionary<(XRNode, string), object>();

        public static InputDevice GetDeviceAtXRNode(XRNode node) => new InputDevice(node);
    }

    public struct InputDevice
    {
        readonly XRNode node;

        internal InputDevice(XRNode node)
        {
            this.node = node;
        }

        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) => Get(usage, default, out value);
        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) => Get(usage, default, out value);
        public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value) => Get(usage, default, out value);
        public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value) => Get(usage, Quaternion.identity, out value);

        /// <summary>
        /// This always returns true and gives a rest value for an unset usage. Unity's
        /// TryGetFeatureValue returns false when the device is missing or lacks the feature.
        /// </summary>
        bool Get<T>(InputFeatureUsage<T> usage, T rest, out T value)
        {
            value = InputDevices.state.TryGetValue((node, usage.name), out object set) ? (T)set : rest;
            return true;
        }
    }
}
