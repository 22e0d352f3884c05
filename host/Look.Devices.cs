// `look`: the devices and the platform: the pad plugged in, the button glyphs shown, what the Razer keyboard plays, the
// title menu's page.
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public static partial class Look
{
    static void Devices()
    {
        foreach (var pad in ReInput.players.GetPlayer(0).controllers.Joysticks) Console.WriteLine("pad: " + pad.name);
        var glyphs = new List<string>();
        foreach (var go in Objects())
            if (go.activeInHierarchy && go.GetComponent<GamepadButton>() != null && go.GetComponent<Image>() is Image icon && icon.enabled && icon.sprite != null && !Hidden(go.transform))
                glyphs.Add(go.transform.parent.name + " " + icon.sprite.name);
        if (glyphs.Count > 0) Console.WriteLine("glyphs: " + string.Join(", ", glyphs));
        if (ChromaSDK.UnityNativeChromaSDK.Playing != null) Console.WriteLine("keyboard: " + ChromaSDK.UnityNativeChromaSDK.Playing);
        if (UnityEngine.Object.FindObjectOfType<TitleMenuBase>() is TitleMenuBase menu && menu.PageIndex == 1) Console.WriteLine("title: Mew page");
    }
}
