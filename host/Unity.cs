// What the Unity editor keeps for a scene or prefab: objects, their components and the inspector's references.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Unity
{
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // The concrete component an inspector reference of an abstract type gets.
    static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
    {
        { typeof(TMP_Text), typeof(TextMeshProUGUI) }, { typeof(Graphic), typeof(Image) },
        { typeof(MaskableGraphic), typeof(Image) }, { typeof(Collider2D), typeof(CircleCollider2D) },
        { typeof(Renderer), typeof(SpriteRenderer) }, { typeof(Selectable), typeof(Button) },
    };

    // References to the game's systems, never parts of a prefab, and the title menus, which the scene wires.
    static readonly Type[] NotParts = { typeof(Game), typeof(Player), typeof(Spirit), typeof(Enemy), typeof(CameraController), typeof(GuiSystem), typeof(PanelSystem), typeof(Title),
        typeof(Title_Menu_Console), typeof(Title_Menu_Mobile) };

    // A prefab template (in no scene, never awake): components are added after it is made.
    public static GameObject Prefab(string name, params Type[] components)
    {
        var go = GameObject.CreatePrefab(name);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    // A child object; a child of a UI object is a UI object.
    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.layer = parent.layer;
        if (parent.transform is RectTransform) go.AddComponent<RectTransform>();
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    // A trigger circle on a child object in that layer (a hit box, a range, a sensor).
    public static CircleCollider2D Area(GameObject parent, string name, string layer, float radius)
    {
        var c = Child(parent, name, typeof(CircleCollider2D)).GetComponent<CircleCollider2D>();
        c.gameObject.layer = LayerMask.NameToLayer(layer);
        c.isTrigger = true;
        c.radius = radius;
        return c;
    }

    // A serialized field set as the inspector does, private or inherited.
    public static void Wire(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, Flags);
            if (f == null) continue;
            f.SetValue(target, value);
            return;
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    // A child with that component; a button's child also has its image, an icon button's its image and Button.
    public static GameObject Widget(GameObject parent, string name, Type type) =>
        typeof(Selectable).IsAssignableFrom(type) ? Child(parent, name, typeof(Image), type) :
        typeof(IconButton).IsAssignableFrom(type) ? Child(parent, name, typeof(Image), typeof(Button), type) : Child(parent, name, type);

    // Each unset serialized reference of the game's components to a component or object gets a child object
    // named after the field holding that component.
    public static void Fill(GameObject go, int depth = 0)
    {
        if (depth > 8) return;
        foreach (var c in go.GetComponents<MonoBehaviour>())
        {
            if (c.GetType().Assembly != typeof(Game).Assembly) continue;
            for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    var type = f.FieldType;
                    if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || !f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsNotSerialized ||
                        (UnityEngine.Object)f.GetValue(c) != null || f.Name.ToLowerInvariant().Contains("prefab") || Array.IndexOf(NotParts, type) >= 0) continue;
                    if (Concrete.TryGetValue(type, out var concrete)) type = concrete;
                    if (type == typeof(GameObject))
                        f.SetValue(c, Child(go, f.Name));
                    else if (typeof(Transform).IsAssignableFrom(type))
                        f.SetValue(c, Child(go, f.Name, typeof(RectTransform)).transform);
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                        f.SetValue(c, Widget(go, f.Name, type).GetComponent(type));
                }
        }
        foreach (Transform child in go.transform) Fill(child.gameObject, depth + 1);
    }

    // Parts the filler made (children named after their fields) moved into the group that holds them in the prefab.
    public static void Into(GameObject go, string group, params string[] parts)
    {
        foreach (var part in parts) go.transform.Find(part).SetParent(go.transform.Find(group), false);
    }
}
