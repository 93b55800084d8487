// Stand-in for Unity's UnityEngine: the vectors, rects and immediate-mode GUI calls the mods make, no renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public record struct Vector2(float x, float y)
	{
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	}

	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;
	}

	public record struct Rect(float x, float y, float width, float height)
	{
		public float xMax => x + width;
		public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < y + height;
	}

	public enum TextAnchor { MiddleLeft }

	public class Texture2D
	{
	}

	public enum EventType { Repaint, MouseDown, Used }

	// The event being handled: a Repaint draws, a MouseDown is taken by the first control drawn under the mouse.
	public class Event
	{
		public static Event current = new Event();
		public EventType type;
		public Vector2 mousePosition;

		public void Use()
		{
			type = EventType.Used;
		}
	}

	public static class GUI
	{
		internal static Vector2 offset;
		private static readonly Stack<Vector2> groups = new Stack<Vector2>();

		/// <summary>
		/// Draws nothing, unlike Unity's, which draws the texture in the rect.
		/// </summary>
		public static void DrawTexture(Rect position, Texture2D image)
		{
		}

		/// <summary>
		/// Only shifts the offset that Mouse.IsOver and Widgets add. Unity's group also clips what
		/// is drawn inside it to its rect.
		/// </summary>
		public static void BeginGroup(Rect position)
		{
			groups.Push(offset);
			offset += new Vector2(position.x, position.y);
		}

		public static void EndGroup()
		{
			offset = groups.Pop();
		}
	}
}
