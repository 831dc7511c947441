using UnityEngine;
using System.Collections.Generic;

///<summary> A simple set of extensions. </summary>
public static class Extensions {
	/// <summary> Returns the absolute float value using Mathf.Abs. </summary>
	public static float Abs(this float value)
	{
		return Mathf.Abs(value);
	}

	/// <summary> Returns the sign using Mathf.Sign, or 0 if the value falls within a certain deadzone. </summary>
	public static float Sign(this float value, float deadZone = 0f)
	{
		// Mathf.Sign returns 1 for zero, so this inclusive check is what makes 0 return 0 with the
		// default deadzone of 0.
		if (Mathf.Abs(value) <= deadZone)
		{
			return 0f;
		}
		return Mathf.Sign(value);
	}

	/// <summary> Returns the sign using Mathf.Sign, or a default value if the value falls within a small deadzone. </summary>
	public static float SignWithDefault(this float value, float defaultValue = 0f)
	{
		// Fixed inclusive deadzone of 0.2. For example, -0.2 returns defaultValue while -0.21
		// returns -1.
		if (Mathf.Abs(value) <= 0.2f)
		{
			return defaultValue;
		}
		return Mathf.Sign(value);
	}

	/// <summary> Immediate plays particle systems. </summary>
	public static void Play(this ParticleSystem[] particleSystems)
	{
		foreach (ParticleSystem particle in particleSystems)
		{
			particle.Play();
		}
	}

	/// <summary> Stops particle systems. </summary>
	public static void Stop(this ParticleSystem[] particleSystems)
	{
		foreach (ParticleSystem particle in particleSystems)
		{
			particle.Stop();
		}
	}

	/// <summary> Sets parents of particle systems of parents of transforms. </summary>
	public static void MoveUpParentHierarchy(this ParticleSystem[] particleSystems)
	{
		foreach (ParticleSystem particle in particleSystems)
		{
			Transform transform = particle.transform;
			// Each system must have a parent or this throws. With no grandparent it moves to the
			// scene root. Assigning parent keeps the world position, and the scale is then reset
			// to one.
			transform.parent = transform.parent.parent;
			transform.localScale = Vector3.one;
		}
	}

	/// <summary> Toggles the active state of all GameObjects in an array. </summary>
	public static void SetActive(this GameObject[] objects, bool active)
	{
		foreach (GameObject gameObject in objects)
		{
			gameObject.SetActive(active);
		}
	}

	/// <summary> Begins the locking sequence on an array of locked doors. </summary>
	public static void LockAll(this LockedDoor[] lockedDoors)
	{
		foreach (LockedDoor lockedDoor in lockedDoors)
		{
			lockedDoor.BeginDoorLock();
		}
	}

	/// <summary> Begins the unlocking sequence on an array of locked doors. </summary>
	public static void UnlockAll(this LockedDoor[] lockedDoors)
	{
		foreach (LockedDoor lockedDoor in lockedDoors)
		{
			lockedDoor.BeginDoorUnlock(false);
		}
	}

	/// <summary> Ensures the value is looped around a single check. </summary>
	public static int AddLooped(this int value, int add, int loopBound)
	{
		// Adding loopBound first keeps the left side non-negative when add is no lower than
		// -loopBound, since C# % keeps the sign of the dividend. Example: value 0, add -1, bound 4
		// gives 3.
		return (value + add + loopBound) % loopBound;
	}

	/// <summary> Replaces each value in the list with a random value in a list. </summary>
	public static void Randomise<T>(this List<T> list)
	{
		// Fisher-Yates shuffle in place: each slot swaps with itself or a later slot, since the
		// int Random.Range excludes its maximum.
		for (int i = 0; i < list.Count; i++)
		{
			var val = list[i];
			int toSwap = UnityEngine.Random.Range(i, list.Count);
			list[i] = list[toSwap];
			list[toSwap] = val;
		}
	}

	/// <summary> Returns a random value from the list. </summary>
	public static T GetRandom<T>(this List<T> list)
	{
		// An empty list throws, because Range(0, 0) returns 0.
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary> Calls DestroyImmediate on all objects in a list, then clears the list. </summary>
	public static void DestroyAllImmediateAndClear(this List<GameObject> list)
	{
		foreach (GameObject item in list)
		{
			UnityEngine.Object.DestroyImmediate(item);
		}
		list.Clear();
	}

	/// <summary> Finds a child at any point in the hierarchy. </summary>
	public static Transform FindRecursive(this Transform transform, string name)
	{
		if (transform.childCount == 0)
		{
			return null;
		}
		// Direct children are checked first, then each child's subtree in order, and the first
		// match wins.
		Transform child = transform.Find(name);
		if (child)
		{
			return child;
		}
		else
		{
			foreach (Transform childOfChild in transform)
			{
				Transform childResult = childOfChild.FindRecursive(name);
				if (childResult)
				{
					return childResult;
				}
			}
		}
		return null;
	}

	/// <summary> Returns true if a position falls within a 2D AABB. </summary>
	public static bool IsInAABB(this Vector3 pos, BoxCollider2D box)
	{
		Vector3 position = box.transform.position;
		Vector2 size = box.size;
		// Bounds are exclusive. Example: a box at x 0 with size 4 contains x strictly between -2
		// and 2.
		return pos.x > position.x - size.x / 2f && pos.x < position.x + size.x / 2f && pos.y > position.y - size.y / 2f && pos.y < position.y + size.y / 2f;
	}

	/// <summary> Returns an int as a string with a set amount of 0s at the start. </summary>
	public static string ToZeroFilledString(this int input, int count)
	{
		string value = input.ToString();
		while (value.Length < count)
		{
			// Example: 7 with count 3 gives "007". Strings already count or longer are returned as
			// they are.
			value = "0" + value;
		}
		return value;
	}

	/// <summary> Returns a long cast to an int, clamping down if above the int range so no exception. </summary>
	public static int Int32SafeValue(this long input)
	{
		if (input > int.MaxValue)
		{
			return int.MaxValue;
		}
		return (int)input;
	}

	/// <summary> Toggles the active state of all MenuItems in an array. </summary>
	public static void SetActive(this MenuItem[] list, bool active)
	{
		foreach (MenuItem item in list)
		{
			item.gameObject.SetActive(active);
		}
	}

	/// <summary> Sets the volume of all audio sources in an array. </summary>
	public static void SetVolume(this AudioSource[] audioSources, float volume)
	{
		foreach (AudioSource audioSource in audioSources)
		{
			audioSource.volume = volume;
		}
	}

	/// <summary> Resets all items in a list. </summary>
	public static void Reset(this MenuItem[] items)
	{
		foreach (MenuItem item in items)
		{
			item.Deactivate();
		}
	}
}
