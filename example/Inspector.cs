using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Fills a component's public references as a scene author would in the inspector: a reference
/// to a scene's shared component points at it; any other empty one gets a new child object of
/// its own (under a holder object, so that parent and parent.parent are the owner's), with a
/// collider so that it can be tapped.
/// </summary>
public static class Inspector
{
    public static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
    public const int DefaultArraySize = 2;

    public static T Share<T>(T c) where T : Component
    {
        shared[typeof(T)] = c;
        return c;
    }

    public static GameObject Object(string name, Transform parent)
    {
        GameObject g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent);
        return g;
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return (T)Add(typeof(T), name, parent);
    }

    public static Component Add(Type t, string name, Transform parent)
    {
        GameObject g = Object(name, parent);
        // LangItem reads the label on its own object.
        if (t == typeof(LangItem)) g.AddComponent<UILabel>();
        Component c = t == typeof(Transform) ? g.transform : g.AddComponent(t);
        if (c.GetComponent<Collider>() == null) g.AddComponent<BoxCollider>();
        Fill(c);
        return c;
    }

    static int depth;

    public static void Fill(Component c)
    {
        if (depth > 8) return;
        depth++;
        try
        {
            FillFields(c);
        }
        finally
        {
            depth--;
        }
    }

    static void FillFields(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type t = f.FieldType;
            if (t.IsArray && IsRef(t.GetElementType()))
            {
                Array a = (Array)f.GetValue(c) ?? Array.CreateInstance(t.GetElementType(), DefaultArraySize);
                for (int i = 0; i < a.Length; i++)
                    if (a.GetValue(i) == null) a.SetValue(Make(t.GetElementType(), f.Name + "_" + i, c), i);
                f.SetValue(c, a);
            }
            else if (IsRef(t) && (UnityEngine.Object)f.GetValue(c) == null)
            {
                f.SetValue(c, Make(t, f.Name, c));
            }
        }
    }

    // The game's own parts that a screen holds; its managers are placed by the scene, never made here.
    static readonly Type[] parts = { typeof(LangItem), typeof(mItem_PlayerEntry), typeof(mItem_Modes), typeof(ElementGameOver),
        typeof(ViewGroupButton), typeof(SoundPanelFx), typeof(ColorManager), typeof(Fx_FadeSprite), typeof(Fx_PanelAlpha),
        typeof(ScrollManager), typeof(MenuSettings) };

    static bool IsRef(Type t)
    {
        return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)
            && (t.Assembly != typeof(MenuManager).Assembly || Array.IndexOf(parts, t) >= 0 || shared.ContainsKey(t));
    }

    static object Make(Type t, string name, Component owner)
    {
        if (shared.TryGetValue(t, out Component s)) return s;
        Transform holder = Object(name + "_holder", owner.transform).transform;
        if (t == typeof(GameObject))
        {
            GameObject g = Object(name, holder);
            g.AddComponent<BoxCollider>();
            return g;
        }
        return Add(t, name, holder);
    }
}
