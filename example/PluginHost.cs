// Does BepInEx's part: points the config folder at the one the host names, finds the class that
// carries [BepInPlugin] in the plug-in assembly and adds it to a GameObject, which wakes it up.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace SelviRex.Example
{
    public static class PluginHost
    {
        public const string PluginAssembly = "SelviRex";

        /// <summary>
        /// Loads the plug-in as BepInEx does and returns its component.
        /// </summary>
        public static MonoBehaviour Load(string configFolder)
        {
            Paths.ConfigPath = configFolder;
            Assembly assembly = Assembly.Load(new AssemblyName(PluginAssembly));
            Type pluginType = assembly.GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null && typeof(BaseUnityPlugin).IsAssignableFrom(type));
            GameObject manager = new GameObject("BepInEx_Manager");
            return (MonoBehaviour)manager.AddComponent(pluginType);
        }
    }
}
