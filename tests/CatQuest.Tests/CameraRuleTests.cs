using System.Reflection;
using UnityEngine;
using Xunit;

// A camera that renders into a texture takes the texture's aspect, width over height.
public class CameraRuleTests
{
    [Fact]
    public void ARenderTextureCameraTakesTheTexturesAspect()
    {
        var cam = new GameObject("rt camera").AddComponent<Camera>();
        cam.targetTexture = new RenderTexture(200, 100, 0);
        var fix = cam.gameObject.AddComponent<RTCameraFix>();
        // Start is private. 200 / 100 gives an aspect of 2.
        typeof(RTCameraFix).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fix, null);
        Assert.Equal(2f, cam.aspect);
    }
}
