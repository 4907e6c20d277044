// Stand-in for the BepInEx plug-in loader: the types that the plug-in and its host call.
using System;
using System.Collections.Generic;

namespace BepInEx
{
    public class BaseUnityPlugin:UnityEngine.MonoBehaviour{}
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID,string Name,string Version):Attribute
    {
        public string GUID=GUID,Name=Name;public Version Version=new(Version);
    }
    public class PluginInfo{public BepInPlugin Metadata;}
    public static class Paths{public static string ConfigPath=>System.IO.Path.GetTempPath();}
}
namespace BepInEx.Bootstrap{public static class Chainloader{public static Dictionary<string,PluginInfo> PluginInfos=new();}}
