// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): follows its targets each LateUpdate, moved by the shake's offset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public partial class ProCamera2D : MonoBehaviour
    {
        static ProCamera2D _instance;
        public List<Transform> CameraTargets = new List<Transform>();
        public Vector2 OverallOffset;
        public Action<float> PreMoveUpdate { get; set; }

        public static ProCamera2D Instance => _instance != null ? _instance : (_instance = FindObjectOfType<ProCamera2D>());
        public Camera GameCamera => GetComponent<Camera>();

        private void Awake() { _instance = this; }

        public void MoveCameraInstantlyToPosition(Vector3 cameraPos)
        {
            transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
        }

        private void LateUpdate()
        {
            PreMoveUpdate?.Invoke(Time.deltaTime);
            Vector3 sum = Vector3.zero;
            int n = 0;
            foreach (var t in CameraTargets)
                if (t != null) { sum += t.position; n++; }
            if (n == 0) return;
            var shake = GetComponent<ProCamera2DShake>();
            var offset = shake != null ? shake.Offset : Vector3.zero;
            // The camera jumps straight to the plain mean of the targets each LateUpdate, while
            // ProCamera2D eases toward its targets using its follow smoothness and weighs each
            // target by its influence.
            MoveCameraInstantlyToPosition(sum / n + new Vector3(OverallOffset.x, OverallOffset.y, 0f) + offset);
        }
    }

    public partial class ProCamera2DShake : MonoBehaviour
    {
        // A shake's settings, chosen by index (the inspector's lists, filled by the host).
        [Serializable]
        public class Preset
        {
            public float duration;
            public Vector2 strength;
            public int vibrato;
        }

        static ProCamera2DShake _instance;
        public List<Preset> shakePresets = new List<Preset>();
        public List<Preset> constantPresets = new List<Preset>();
        public bool IsShaking;
        public bool IsConstantShaking;
        public Vector2 LastStrength, LastConstantStrength;
        private Preset shake, constant;
        private float shakeLeft, stopTime, stopLeft;

        // Where the shakes put the camera off its follow point now: each swings with its vibrato (times a second),
        // a shake dying down over its duration, a constant shake at full strength until it is stopped, then dying down.
        public Vector3 Offset { get; private set; }

        public static ProCamera2DShake Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<ProCamera2DShake>();
                if (_instance == null) _instance = new GameObject("ProCamera2DShake").AddComponent<ProCamera2DShake>();
                return _instance;
            }
        }

        public void Shake(int presetIndex)
        {
            var p = shakePresets[presetIndex];
            Shake(p.duration, p.strength, p.vibrato);
        }

        public void Shake(float duration, Vector2 strength, int vibrato)
        {
            IsShaking = true;
            LastStrength = strength;
            shake = new Preset { duration = duration, strength = strength, vibrato = vibrato };
            shakeLeft = duration;
        }

        public void StopShaking() { IsShaking = false; }

        public void ConstantShake(int presetIndex)
        {
            IsConstantShaking = true;
            constant = constantPresets[presetIndex];
            LastConstantStrength = constant.strength;
            stopTime = stopLeft = 0f;
        }

        public void StopConstantShaking(float duration)
        {
            if (!IsConstantShaking || stopTime > 0f) return;
            stopTime = stopLeft = duration;
            if (duration <= 0f) IsConstantShaking = false;
        }

        private void Update()
        {
            float t = Time.time;
            var offset = Vector2.zero;
            if (IsShaking)
            {
                shakeLeft -= Time.deltaTime;
                if (shakeLeft <= 0f) IsShaking = false;
                else offset += Swing(shake, t, shakeLeft / shake.duration);
            }
            if (IsConstantShaking && stopTime > 0f)
            {
                stopLeft -= Time.deltaTime;
                if (stopLeft <= 0f) IsConstantShaking = false;
            }
            if (IsConstantShaking) offset += Swing(constant, t, stopTime > 0f ? stopLeft / stopTime : 1f);
            Offset = new Vector3(offset.x, offset.y, 0f);
        }

        private static Vector2 Swing(Preset p, float t, float scale)
        {
            // The shake is a fixed sine and cosine swing, while ProCamera2D's shake presets also
            // carry randomness and smoothness that change the motion.
            float a = 2f * Mathf.PI * p.vibrato * t;
            return new Vector2(p.strength.x * scale * Mathf.Sin(a), p.strength.y * scale * Mathf.Cos(a));
        }
    }
}
