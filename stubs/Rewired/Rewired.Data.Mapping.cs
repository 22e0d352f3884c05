// Stand-in for Rewired (Rewired.Data.Mapping): the joystick definition assets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    public partial class HardwareJoystickMap : ScriptableObject
    {
        public Guid Guid;
    }

    public partial class HardwareJoystickTemplateMap : ScriptableObject
    {
        public List<Guid> joystickGuids = new List<Guid>();

        public int[] GetJoystickIds()
        {
            var ids = new int[joystickGuids.Count];
            for (int i = 0; i < ids.Length; i++) ids[i] = i;
            return ids;
        }

        public Guid GetJoystickGuid(int joystickId) => joystickGuids[joystickId];
    }
}
