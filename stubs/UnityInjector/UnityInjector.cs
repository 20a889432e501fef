// Stand-in for the loader (UnityInjector.dll): the plug-in base class and its attributes.
// Only the members the plug-in calls; not the loader's code.
using System;
using UnityEngine;

namespace UnityInjector
{
    public abstract class PluginBase : MonoBehaviour { }
}

namespace UnityInjector.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginFilterAttribute : Attribute
    {
        public PluginFilterAttribute(string exeName) { ExeName = exeName; }
        public string ExeName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        public PluginNameAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginVersionAttribute : Attribute
    {
        public PluginVersionAttribute(string version) { Version = version; }
        public string Version { get; private set; }
    }
}
