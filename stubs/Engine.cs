// Stand-in for UnityEngine, so that Brivatia builds and runs outside Unity. It is not Unity: it
// holds only the types and members that src/, the example and the tests call. GameObject.AddComponent
// and SendMessage do the engine's part in starting components; the host calls the rest (Start,
// Update, LateUpdate, ...) through SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 zero = default;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// Prints the full float values, where Unity rounds each component to a few decimals.
        /// </summary>
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Matrix4x4
    {
        internal float4x4 value;
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sqrt(float f) => MathF.Sqrt(f);
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    }

    public struct RaycastHit
    {
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteAlways : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public class Object
    {
        public string name { get; set; }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// The getters hand back the stored array itself, so writing into it changes this mesh;
        /// Unity's vertices and triangles getters return a new copy on each call.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        /// <summary>Adds the component, then calls its Awake and OnEnable, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Invoke(component, "Awake", null);
            Invoke(component, "OnEnable", null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>T on this object and on all its descendants, depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>(GetComponents<T>());
            foreach (Transform child in transform)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        /// <summary>Calls the method of that name, public or private, on each component of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A component without the method is passed over silently, even when no component has
            // it, whereas Unity's SendMessage by default logs an error when nothing receives the
            // message.
            foreach (var component in components.ToArray())
            {
                Invoke(component, methodName, value);
            }
        }

        private static void Invoke(Component component, string methodName, object value)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                if (method != null)
                {
                    method.Invoke(component, method.GetParameters().Length == 1 ? new[] { value } : null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Position, rotation and scale relative to the parent; enumerating it gives its direct children.</summary>
    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform m_Parent;
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = new Vector3(1, 1, 1);

        /// <summary>Starts true, and every change sets it, here and on every transform below.</summary>
        public bool hasChanged { get; set; } = true;

        private void MarkChanged()
        {
            hasChanged = true;
            children.ForEach(child => child.MarkChanged());
        }

        /// <summary>The stand-in keeps the local values when the parent changes.</summary>
        public Transform parent
        {
            get => m_Parent;
            set
            {
                // Unity's setter keeps the world position and adjusts the local values to match.
                m_Parent?.children.Remove(this);
                m_Parent = value;
                m_Parent?.children.Add(this);
                MarkChanged();
            }
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set { m_LocalPosition = value; MarkChanged(); }
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = value; MarkChanged(); }
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set { m_LocalScale = value; MarkChanged(); }
        }

        public Vector3 position
        {
            get => localToWorld.c3.xyz;
            set => localPosition = m_Parent == null ? value : (Vector3)math.transform(math.inverse(m_Parent.localToWorld), value);
        }

        public Matrix4x4 localToWorldMatrix => new Matrix4x4 { value = localToWorld };

        private float4x4 localToWorld
        {
            get
            {
                float4x4 local = float4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : math.mul(m_Parent.localToWorld, local);
            }
        }

        public Vector3 TransformPoint(Vector3 position) => math.transform(localToWorld, position);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}

namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public struct TransformAccess
    {
        private readonly Transform m_Transform;
        internal TransformAccess(Transform transform) { m_Transform = transform; }
        public Vector3 position => m_Transform.position;
    }

    public struct TransformAccessArray : IDisposable
    {
        private Transform[] m_Transforms;
        public TransformAccessArray(Transform[] transforms) { m_Transforms = (Transform[])transforms.Clone(); }
        public int length => m_Transforms.Length;
        internal Transform this[int index] => m_Transforms[index];
        public void Dispose() { m_Transforms = null; }
    }

    public static class IJobParallelForTransformExtensions
    {
        public static Unity.Jobs.JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, Unity.Jobs.JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
        {
            // Each transform's Execute runs on the calling thread in array order before Schedule
            // returns, where Unity runs them on worker threads.
            for (int i = 0; i < transforms.length; i++)
            {
                jobData.Execute(i, new TransformAccess(transforms[i]));
            }
            return dependsOn;
        }
    }
}
