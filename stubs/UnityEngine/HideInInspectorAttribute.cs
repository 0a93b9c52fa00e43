// Plain stand-in for the Unity engine (UnityEngine.HideInInspectorAttribute): an Inspector hint, no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspectorAttribute : Attribute
    {
    }
}
