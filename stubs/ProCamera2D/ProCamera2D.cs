// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): follows its targets each LateUpdate; shakes keep values.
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
            MoveCameraInstantlyToPosition(sum / n + new Vector3(OverallOffset.x, OverallOffset.y, 0f));
        }
    }

    public partial class ProCamera2DShake : MonoBehaviour
    {
        static ProCamera2DShake _instance;
        public bool IsShaking;
        public Vector2 LastStrength;

        public static ProCamera2DShake Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<ProCamera2DShake>();
                if (_instance == null) _instance = new GameObject("ProCamera2DShake").AddComponent<ProCamera2DShake>();
                return _instance;
            }
        }

        public void Shake(int presetIndex) { IsShaking = true; }

        public void Shake(float duration, Vector2 strength, int vibrato)
        {
            IsShaking = true;
            LastStrength = strength;
        }

        public void StopShaking() { IsShaking = false; }
        public void ConstantShake(int presetIndex) { }
        public void StopConstantShaking(float duration) { }
    }
}
