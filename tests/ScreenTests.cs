using UnityEngine;

using Xunit;

public class ScreenTests : StandInTest
{
    private static MechWindow Window(Vector3 position, Material material, RenderTexture texture, out Camera windowCamera)
    {
        Transform rig = new GameObject("Window Rig").transform;
        rig.localScale = Vector3.one * 0.5f;
        Camera camera = windowCamera = new GameObject("Window Camera").AddComponent<Camera>();
        camera.transform.SetParent(rig, false);
        return Engine.Build("Window", g =>
        {
            g.transform.position = position;
            g.AddComponent<MeshRenderer>();
            g.Add<MechWindow>("_windowMat", material, "_windowRenderTex", texture, "_windowCam", camera, "_windowNormal", Vector3.back, "_windowRadius", 1f);
        }).GetComponent<MechWindow>();
    }

    [Fact]
    public void TheUISetAndTheWindowViewFollowTheMainCamera()
    {
        Camera walking = UiKit.MainCamera(Vector3.zero, Quaternion.identity);
        MechCamera driving = UiKit.Station(new Vector3(5, 0, 10)), overview = UiKit.Station(new Vector3(0, 50, 0));
        driving.transform.rotation = Quaternion.LookRotation(Vector3.left);
        GameObject hud = UiKit.Make("HUD"), mechHud = UiKit.Make("Mech HUD");
        hud.SetActive(false);
        mechHud.SetActive(false);
        object set = UiKit.Data(UiKit.Nested<CameraUIManager>("CameraCorrespondance"), "Cam", driving.GetComponent<Camera>(), "UI", mechHud);
        Engine.Build("UI Manager", g => g.Add<CameraUIManager>("_cameraUISets", UiKit.Array(set.GetType(), set), "_defaultUI", hud));
        Material glass = new Material { name = "Glass" };
        MechWindow window = Window(new Vector3(0, 0, 10), glass, new RenderTexture(64, 32, 0), out Camera view);

        Engine.Frame();
        Assert.True(hud.activeSelf);
        Assert.False(mechHud.activeSelf);
        Assert.Equal(new Vector3(0, 0, -10), view.transform.localPosition);
        Assert.Equal(5f, view.nearClipPlane, 4);
        Assert.Equal(16f / 9f, view.aspect, 4);

        driving.Bind();
        Engine.Frame();
        Assert.False(hud.activeSelf);
        Assert.True(mechHud.activeSelf);
        Assert.False(walking.gameObject.activeSelf);
        Assert.Equal(new Vector3(5, 0, 0), view.transform.localPosition);
        Assert.Equal(1f, Quaternion.Dot(driving.transform.rotation, view.transform.localRotation), 4);
        Assert.Equal(2f, view.nearClipPlane, 4);

        overview.Bind();
        Engine.Frame();
        Assert.True(hud.activeSelf);
        Assert.False(mechHud.activeSelf);
    }

    [Fact]
    public void EachWindowGetsItsOwnMaterialAndRenderTexture()
    {
        UiKit.MainCamera(new Vector3(0, 0, 20), Quaternion.identity);
        Material glass = new Material { name = "Glass" };
        RenderTexture view = new RenderTexture(64, 32, 0);
        MechWindow left = Window(new Vector3(-1, 0, 10), glass, view, out Camera leftCamera), right = Window(new Vector3(1, 0, 10), glass, view, out Camera rightCamera);

        Engine.Frame();
        Material leftGlass = left.GetComponent<MeshRenderer>().sharedMaterial, rightGlass = right.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.NotSame(leftGlass, rightGlass);
        Assert.NotSame(glass, leftGlass);
        Assert.Same(leftCamera.targetTexture, leftGlass.mainTexture);
        Assert.Same(rightCamera.targetTexture, rightGlass.mainTexture);
        Assert.NotSame(leftCamera.targetTexture, rightCamera.targetTexture);
        Assert.Equal((64, 32), (leftCamera.targetTexture.width, leftCamera.targetTexture.height));
        Assert.Equal(0.01f, leftCamera.nearClipPlane);
    }

    [Theory]
    [InlineData(1920f, 1080f, 4f, 480, 270)]
    [InlineData(1921f, 1080f, 4f, 481, 270)]
    public void ThePixelTextureIsTheScreenOverTheDivisorRoundedUpAndShrinksWhenDisabled(float width, float height, float divisor, int pixelsWide, int pixelsHigh)
    {
        Camera main = UiKit.MainCamera(Vector3.zero, Quaternion.identity);
        RenderTexture pixels = new RenderTexture(1, 1, 0);
        PixelResolution effect = UiKit.Make("Pixel Screen", null, g => g.Add<PixelResolution>("_pixelEffect", pixels, "_resolutionDivisor", divisor), width, height).GetComponent<PixelResolution>();

        Engine.Frame();
        Assert.Equal((pixelsWide, pixelsHigh), (pixels.width, pixels.height));
        Assert.Equal(width / height, main.aspect, 5);

        effect.enabled = false;
        Assert.Equal((1, 1), (pixels.width, pixels.height));
    }
}
