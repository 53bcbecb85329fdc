/*
 * Tags a property or field with a group name, kept exactly as given in Name.
 */
using System;

namespace SwarmKit.WaveEditor.Models;

/// <summary>Names the group that a mod option belongs to.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
internal sealed class ModOptionGroupAttribute : Attribute
{
    public string Name { get; }

    public ModOptionGroupAttribute(string name) => Name = name;
}
