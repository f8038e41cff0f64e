// Stand-in for the Unity engine (UnityEngine): not the engine, only the members that the scripts and the
// start call. Plain positions with no rotation or scale, no rendering and no physics.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static float Distance(Vector3 a, Vector3 b)
		{
			Vector3 d = a - b;
			return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
		}
		// equal within the engine's tolerance
		public static bool operator ==(Vector3 a, Vector3 b) => Distance(a, b) < 1e-5f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	}

	public struct Quaternion
	{
		public static Quaternion identity => new Quaternion();
	}

	public class Object
	{
		static List<GameObject> destroyed = new List<GameObject>();

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
		{
			// the prefabs here are plain named objects: the clone takes their name and tag
			GameObject clone = new GameObject(original.name + "(Clone)");
			clone.tag = original.tag;
			clone.transform.parent = parent;
			clone.transform.position = position;
			return clone;
		}

		// as in the engine, the object leaves at the end of the frame
		public static void Destroy(GameObject obj) { destroyed.Add(obj); }

		internal static void End_frame()
		{
			// Destroyed objects only leave their parent here; in Unity they are gone and compare
			// equal to null.
			foreach (GameObject obj in destroyed)
			{
				obj.transform.parent = null;
			}
			destroyed.Clear();
		}
	}

	public class GameObject : Object
	{
		public string name;
		public string tag = "Untagged";
		public readonly Transform transform;
		List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component => components.Find(c => c is T) as T;

		// calls the method of that name on every component, as the engine calls Start()
		public void SendMessage(string method_name)
		{
			foreach (Component c in components)
			{
				c.GetType().GetMethod(method_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component { }

	public class Transform : Component
	{
		public Vector3 localPosition;
		Transform parent_transform;
		List<Transform> children = new List<Transform>();

		public Vector3 position
		{
			get => parent_transform == null ? localPosition : parent_transform.position + localPosition;
			set => localPosition = parent_transform == null ? value : value - parent_transform.position;
		}

		// keeps the world position, as the engine does
		public Transform parent
		{
			get => parent_transform;
			set
			{
				Vector3 world = position;
				parent_transform?.children.Remove(this);
				parent_transform = value;
				parent_transform?.children.Add(this);
				position = world;
			}
		}

		/// <summary>
		/// These ignore rotation, which the stub lacks; in Unity forward, right and
		/// TransformDirection turn with the object.
		/// </summary>
		public Vector3 forward => new Vector3(0f, 0f, 1f);
		public Vector3 right => new Vector3(1f, 0f, 0f);
		public Vector3 TransformDirection(Vector3 direction) => direction;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Transform Find(string name) => children.Find(c => c.gameObject.name == name);
	}

	public class CharacterController : Component
	{
		public Vector3 center;
		/// <summary>
		/// Moves the full motion with no collision, unlike Unity's controller.
		/// </summary>
		public void Move(Vector3 motion) { transform.position += motion; }
	}

	public static class Random
	{
		static readonly System.Random generator = new System.Random();
		// max left out
		public static int Range(int min, int max) => generator.Next(min, max);
		// both ends included
		public static float Range(float min, float max) => min + (max - min) * (float)(generator.Next() / (double)(int.MaxValue - 1));
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public enum KeyCode { Space = 32, A = 97, D = 100, S = 115, W = 119 }

	public static class Input
	{
		// the keys that the host holds
		public static HashSet<KeyCode> held = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) => held.Contains(key);
	}
}
