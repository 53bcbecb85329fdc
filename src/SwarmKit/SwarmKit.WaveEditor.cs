/*
 * Holds the release version as a compile-time constant in BuildStamp.Version.
 */
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.Injection;
using MelonLoader;
using UnityEngine;

namespace SwarmKit;

/// <summary>Which release this DLL was built from.</summary>
internal static class BuildStamp
{
    public const string Version = "1.0.0";
}
