// Stand-in for the UnityEngine engine: objects, components, vectors, random and time, with no scene or rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = new(source.name);
            copy.transform.position = position;
            foreach (Component component in source.components)
            {
                // Clones are shallow copies and get no Awake call, whereas Unity runs Awake on
                // instantiated components.
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy as T ?? copy.components.OfType<T>().First();
        }

        public static void Destroy(Object obj)
        {
            GameObject gameObject = (GameObject)obj;
            // Destruction is immediate here, OnDestroy included; Unity defers it to the end of the
            // frame.
            foreach (Component component in gameObject.components) GameObject.Call(component, "OnDestroy");
            GameObject.all.Remove(gameObject);
        }

        public static T[] FindObjectsOfType<T>() where T : Object => GameObject.all.SelectMany(gameObject => gameObject.components).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        public Transform transform { get; } = new();

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new() { gameObject = this };
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal static void Call(Component component, string method) =>
            component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
        public static Vector2 operator *(Vector2 vector, float factor) => new(vector.x * factor, vector.y * factor);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new();
    }

    public static class Random
    {
        private static readonly System.Random random = new();

        /// <summary>
        /// A point in a 1 × 1 square around zero, not inside Unity's unit-radius circle.
        /// </summary>
        public static Vector2 insideUnitCircle => new(random.NextSingle() - 0.5f, random.NextSingle() - 0.5f);
    }

    public static class Mathf
    {
        public static int Abs(int value) => Math.Abs(value);
        public static int FloorToInt(float value) => (int)Math.Floor(value);
    }

    public class Sprite { }

    public static class Time
    {
        public static float time { get; set; }
    }
}
