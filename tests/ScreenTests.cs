using UnityEngine;

using Xunit;

public class ScreenTests : StandInTest
{
    [Fact]
    public void TheUISetThePixelTextureAndTheWindowViewFollowTheMainCamera()
    {
        Camera walking = UiKit.MainCamera();
        MechCamera driving = UiKit.MainCamera(false).gameObject.AddComponent<MechCamera>();
        driving.transform.SetPositionAndRotation(new Vector3(5, 0, 10), Quaternion.LookRotation(Vector3.left));
        GameObject hud = UiKit.Make("HUD"), mechHud = UiKit.Make("Mech HUD");
        mechHud.SetActive(false);
        UiKit.Make<CameraUIManager>("_defaultUI", hud,
            "_cameraUISets", UiKit.Nested<CameraUIManager>("CameraCorrespondance", new object[] { "Cam", driving.GetComponent<Camera>(), "UI", mechHud }));
        RenderTexture pixels = new(1, 1, 0), texture = new(64, 32, 0);
        UiKit.Make("Pixel Screen", null, g => g.Add<PixelResolution>("_pixelEffect", pixels, "_resolutionDivisor", 4f), 1921f, 1080f);
        Material glass = new();
        Camera view = UiKit.Make("Window Camera", new GameObject("Window Rig").transform, g => g.AddComponent<Camera>()).GetComponent<Camera>();
        MechWindow window = UiKit.Make<MechWindow>("_windowMat", glass, "_windowRenderTex", texture, "_windowCam", view, "_windowNormal", Vector3.back, "_windowRadius", 1f);
        window.transform.position = Vector3.forward * 10;
        MeshRenderer pane = window.gameObject.AddComponent<MeshRenderer>();

        Engine.Frame();
        Assert.Equal((true, false, 481, 270, 1921f / 1080f), (hud.activeSelf, mechHud.activeSelf, pixels.width, pixels.height, view.aspect));
        Assert.Equal((new Vector3(0, 0, -10), 10f), (view.transform.localPosition, view.nearClipPlane));
        Assert.Equal((false, false, true), (glass == pane.sharedMaterial, texture == view.targetTexture, view.targetTexture == pane.sharedMaterial.mainTexture));
        driving.Bind();
        Engine.Frame();
        Assert.Equal((false, true, new Vector3(5, 0, 0), driving.transform.rotation, 4f),
            (hud.activeSelf, mechHud.activeSelf, view.transform.localPosition, view.transform.localRotation, Mathf.Round(view.nearClipPlane)));
        walking.gameObject.SetActive(true);
        Engine.Frame();
        Assert.Equal((true, false), (hud.activeSelf, mechHud.activeSelf));
    }
}
