// Stand-in for Unity's engine types that the plug-in calls. No engine loop runs: the host calls each Awake itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object{public string name;public static implicit operator bool(Object o)=>o!=null;}
public class Component:Object{public GameObject gameObject;}
public class MonoBehaviour:Component{}
public class GameObject:Object
{
    readonly List<Component> components=new();
    public GameObject(string name)=>this.name=name;
    public Component AddComponent(Type type){var c=(Component)Activator.CreateInstance(type);c.name=name;c.gameObject=this;components.Add(c);return c;}
    public T AddComponent<T>() where T:Component=>(T)AddComponent(typeof(T));
    public T GetComponent<T>()=>components.OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive)=>components.OfType<T>().ToArray();
}
