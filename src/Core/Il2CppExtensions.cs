/*
 * Bridges Il2Cpp collections and objects to managed code: a native list as an enumeration, a
 * native array as a managed one, and destroying a game object that may already be gone.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SwarmKit.Services;

/// <summary>Extension methods over Il2Cpp types.</summary>
public static class Il2CppExtensions
{
    /// <summary>The list's items in order; a null list gives none.</summary>
    public static IEnumerable<T> Enumerate<T>(this Il2CppSystem.Collections.Generic.List<T>? list)
    {
        for (var i = 0; list is not null && i < list.Count; i++)
        {
            yield return list[i];
        }
    }

    /// <summary>A managed copy of the array.</summary>
    public static T[] ToManaged<T>(this Il2CppArrayBase<T> array)
    {
        var items = new T[array.Length];
        for (var i = 0; i < items.Length; i++)
        {
            items[i] = array[i];
        }

        return items;
    }

    /// <summary>Destroys the object unless Unity already has.</summary>
    public static void SafeDestroy(this GameObject? gameObject)
    {
        if (gameObject != null)
        {
            Object.Destroy(gameObject);
        }
    }
}
