// Stand-in for the Unity engine: the few types the plug-in and the host call, with no renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public string name { get; set; } = "";

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object? a, Object? b) => ReferenceEquals(a?.Alive(), b?.Alive());
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
        private Object? Alive() => destroyed ? null : this;

        /// <summary>
        /// Acts at once, whereas Unity defers destruction to the end of the frame; the components
        /// are not marked destroyed, so only the GameObject itself then compares equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                foreach (Transform child in gameObject.transform.children.ToList())
                {
                    Destroy(child.gameObject);
                }

                foreach (Behaviour behaviour in gameObject.components.OfType<Behaviour>())
                {
                    behaviour.GetType().GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => GetComponent<Transform>()!;
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only sets the flag, unlike Unity, where deactivating hides the whole hierarchy and calls
        /// OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T? GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>Runs the new component's Awake, as the engine does; a RectTransform replaces the Transform.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                components.RemoveAll(c => c is Transform);
            }

            var component = new T { gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;

        public T? GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        public Transform? parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Ignores worldPositionStays, and moving a parent here does not move its children, unlike
        /// Unity.
        /// </summary>
        public void SetParent(Transform? newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public readonly record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;
    }

    public readonly record struct Vector3(float x, float y, float z)
    {
        public override string ToString() => FormattableString.Invariant($"({x}, {y}, {z})");
    }

    public readonly record struct Quaternion(float x, float y, float z, float w);

    public readonly record struct Rect(float x, float y, float width, float height);

    public enum TextureFormat
    {
        RGBA32
    }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; set; }
        public int height { get; set; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; } = null!;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new() { texture = texture };
    }

    /// <summary>
    /// Settable here; Unity's Time.time is read-only and advanced by the engine.
    /// </summary>
    public static class Time
    {
        /// <summary>Seconds of game time; the host advances it.</summary>
        public static float time { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke() => listeners.ToList().ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public sealed class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick { get; } = new();
    }
}
