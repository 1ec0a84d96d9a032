// Stand-in for Unity's object model (UnityEngine): game objects, their components and transforms.
// Not Unity: only the members the plug-in and its host call, doing plainly what Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum HideFlags
{
    None = 0,
    HideAndDontSave = 61,
}

public class Object
{
    public string name { get; set; }
    public HideFlags hideFlags { get; set; }

    /// <summary>
    /// Copies a game object with its components. As in Unity, a component's public fields are
    /// copied, except [NonSerialized] ones, and those that point at the original or its
    /// components point at the copy's own. Awake then runs on each copied component.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copy = new GameObject(original.name + "(Clone)") { layer = original.layer, hideFlags = original.hideFlags };
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        copy.transform.localScale = original.transform.localScale;
        var map = new Dictionary<object, object> { [original] = copy, [original.transform] = copy.transform };
        foreach (var component in original.Components)
        {
            map[component] = copy.Add((Component)Activator.CreateInstance(component.GetType()), false);
        }
        foreach (var component in original.Components)
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized)
                    {
                        continue;
                    }
                    var value = field.GetValue(component);
                    field.SetValue(map[component], value != null && map.TryGetValue(value, out var own) ? own : value);
                }
            }
        }
        foreach (var component in copy.Components)
        {
            GameObject.Call(component, "Awake");
        }
        return copy;
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
    }

    public int layer { get; set; }
    public Transform transform { get; }

    /// <summary>Constructs the component, joins it to this object and calls its Awake.</summary>
    public T AddComponent<T>() where T : Component, new()
    {
        return (T)Add(new T(), true);
    }

    public T GetComponent<T>() where T : Component
    {
        return Components.OfType<T>().FirstOrDefault();
    }

    /// <summary>Calls the named method, private or not, on every component that has one.</summary>
    public void SendMessage(string methodName)
    {
        foreach (var component in Components.ToArray())
        {
            Call(component, methodName);
        }
    }

    internal Component Add(Component component, bool awake)
    {
        component.gameObject = this;
        Components.Add(component);
        if (awake)
        {
            Call(component, "Awake");
        }
        return component;
    }

    internal static void Call(Component component, string methodName)
    {
        for (var type = component.GetType(); type != null; type = type.BaseType)
        {
            var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component
    {
        return gameObject.GetComponent<T>();
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new()
    {
        return new T();
    }
}

/// <summary>Position, rotation and scale, local to the parent. World values compose the parents'
/// positions and rotations; scale is left out of them.</summary>
public sealed class Transform : Component
{
    private readonly List<Transform> _children = new();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Transform parent { get; private set; }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;

    /// <summary>Keeps the local pose under the new parent; the plug-in only asks for that
    /// (worldPositionStays false).</summary>
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        parent?._children.Remove(this);
        parent = newParent;
        newParent?._children.Add(this);
    }

    /// <summary>The descendant at a path of names such as "Model/Jaw", or null.</summary>
    public Transform Find(string path)
    {
        var found = this;
        foreach (var name in path.Split('/'))
        {
            found = found?._children.FirstOrDefault(child => child.gameObject.name == name);
        }
        return found;
    }
}
