/*
 * Maps a joystick GUID and a controller element id to a UI sprite through one static scene
 * instance that Awake registers. The static GetGlyph picks the first configured controller whose
 * joystick map GUID matches, then that controller's first glyph entry with the element id. When
 * nothing matches, it falls back to entry 1 if a controller is connected, else entry 0.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using Rewired;
using Rewired.Data.Mapping;

public class ControllerGlyphs : MonoBehaviour
{
    #pragma warning disable 0649
    [SerializeField]
    HardwareJoystickMap switchHandheldMap;
    
    [SerializeField]
    HardwareJoystickMap DS4Map;

    [SerializeField]
    HardwareJoystickMap XboxMap;
    #pragma warning restore

    #region Nested class definition

    [Serializable]
    private class ControllerEntry
    {
        public string name;

        public HardwareJoystickMap joystick;

        public GlyphEntry[] glyphs;

        /// <summary>
        /// The first matching glyph entry decides the result, even if its sprite is null for the
        /// given range.
        /// </summary>
        public Sprite GetGlyph(int elementIdentifierId, AxisRange axisRange)
        {
            if (glyphs == null) return null;
            
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == null) continue;
                if (glyphs[i].elementIdentifierId != elementIdentifierId) continue;

                return glyphs[i].GetGlyph(axisRange);
            }

            // No entry matched, so the connection state picks a default: connected gives index 1,
            // otherwise index 0.
            var default_index = Game.instance.input.HasController.Value ? 1 : 0; //Gamepad
            return glyphs[default_index].GetGlyph(axisRange);
        }
    }

    [Serializable]
    private class GlyphEntry
    {
        public int elementIdentifierId;

        public Sprite glyph;

        /// <summary>
        /// Only AxisRange.Full yields the sprite; Positive and Negative fall through to null.
        /// </summary>
        public Sprite GetGlyph(AxisRange axisRange)
        {
            switch (axisRange)
            {
                case AxisRange.Full:
                    return glyph;

                case AxisRange.Positive:
                    break;

                case AxisRange.Negative:
                    break;
            }

            return null;
        }
    }
    #endregion

    static ControllerGlyphs Instance;

    private void Awake()
    {
        // A later Awake replaces the registered instance, and GetGlyph returns null until one has
        // run.
        Instance = this;
    }
    
    [SerializeField]
    ControllerEntry[] controllers;
    
    public static Sprite GetGlyph(Guid joystickGuid, int elementIdentifierId, AxisRange axisRange)
    {
        if (Instance == null)
            return null;

        if (Instance.controllers == null)
            return null;

        for (int i = 0; i < Instance.controllers.Length; i++)
        {
            if (Instance.controllers[i] == null) continue;
            if (Instance.controllers[i].joystick == null) continue;

            if (Instance.controllers[i].joystick.Guid != joystickGuid) continue;

            return Instance.controllers[i].GetGlyph(elementIdentifierId, axisRange);
        }

        // Same fallback rule as in ControllerEntry, applied to the controllers array when no GUID
        // matched.
        var default_index = Game.instance.input.HasController.Value ? 1 : 0; //Gamepad
        return Instance.controllers[default_index].GetGlyph(elementIdentifierId, axisRange);
    }
}
