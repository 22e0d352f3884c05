using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class RTCameraFix : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        var cam = GetComponent<Camera>();
        // Only cameras that render into a texture get their aspect set from it.
        if (cam.targetTexture) {
            var v = cam.targetTexture.texelSize;
            // texelSize is (1/width, 1/height), so this gives width/height. A 1920×1080 texture
            // gives about 1.78.
            cam.aspect = (v.y / v.x);
        }
    }
}
