// Stand-in for the engine's scene objects (UnityEngine): game objects with their components, the
// transform hierarchy, a line renderer that only keeps its points and colours, axis-aligned box
// colliders for the raycast, and the clock and quit that the host drives. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject
    {
        readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeSelf) { return null; }
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component)) { return component; }
            }
            foreach (Transform child in transform.children)
            {
                Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) { return found; }
            }
            return null;
        }
    }

    public class Transform : Component
    {
        Transform parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// A null parent throws here, whereas Unity detaches the transform. The transform is also
        /// not removed from a former parent's children list.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Vector3 keptPosition = position;
            Quaternion keptRotation = rotation;
            parent = newParent;
            newParent.children.Add(this);
            position = keptPosition;
            rotation = keptRotation;
        }

        public Transform GetChild(int index) => children[index];

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public class LineRenderer : Component
    {
        readonly Vector3[] positions = new Vector3[2];
        public Color startColor;
        public Color endColor;

        public void SetPosition(int index, Vector3 point) => positions[index] = point;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class BoxCollider : Component
    {
        internal static readonly List<BoxCollider> all = new List<BoxCollider>();
        public Vector3 center;
        public Vector3 size;

        public BoxCollider()
        {
            all.Add(this);
        }
    }

    public struct RaycastHit
    {
        public Vector3 normal;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>
        /// The boxes here ignore their transform's rotation and scale, unlike Unity colliders, and
        /// only box colliders are tested.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit { distance = float.PositiveInfinity };
            direction = (1f / Mathf.Sqrt(Vector3.Dot(direction, direction))) * direction;
            foreach (BoxCollider box in BoxCollider.all)
            {
                if (!box.gameObject.activeSelf) { continue; }
                Vector3 middle = box.transform.position + box.center;
                float near = float.NegativeInfinity;
                float far = float.PositiveInfinity;
                Vector3 normal = Vector3.up;
                for (int axis = 0; axis < 3; axis++)
                {
                    float low = middle[axis] - box.size[axis] / 2 - origin[axis];
                    float high = middle[axis] + box.size[axis] / 2 - origin[axis];
                    if (direction[axis] == 0)
                    {
                        if (0 < low || high < 0) { far = float.NegativeInfinity; }
                        continue;
                    }
                    float enter = Math.Min(low / direction[axis], high / direction[axis]);
                    far = Math.Min(far, Math.Max(low / direction[axis], high / direction[axis]));
                    if (near < enter)
                    {
                        near = enter;
                        float side = direction[axis] < 0 ? 1 : -1;
                        normal = new Vector3(axis == 0 ? side : 0, axis == 1 ? side : 0, axis == 2 ? side : 0);
                    }
                }
                if (0 <= near && near <= far && near <= maxDistance && near < hit.distance)
                {
                    hit = new RaycastHit { normal = normal, distance = near };
                }
            }
            return hit.distance <= maxDistance;
        }
    }

    /// <summary>
    /// These are plain writable fields that the host sets and advances, whereas Unity's Time values
    /// are read-only and set by the engine.
    /// </summary>
    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>
        /// This only raises quitting and returns, so code after the call keeps running. Unity's
        /// player raises the event and then exits, and its editor ignores the call.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }
}
