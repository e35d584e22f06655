/*
 * Builds single effect components in an empty world, runs a frame, and compares their output with
 * values computed directly. The tunnel and vector-ball checks replay the same frame through
 * TunneliImpl and VectorBallsImpl. The mesh checks read back generated or deformed vertices. The
 * shader checks read material properties, a baked texture and a rendered pixel, and the sphere
 * check sums frame times.
 */
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class EffectTests : World
{
    [Fact]
    public void TunnelParticlesHoldTheDotsOfTheFrame()
    {
        var tunnel = Add<ParticleSystem>("Tunnel");
        var behavior = tunnel.gameObject.AddComponent<TunneliBehavior>();
        behavior.Frame = 300;
        behavior.Veke = 3000;
        behavior.DotScale = new Vector3(2, 3, 4);
        behavior.FogEnd = 1000;
        Player.Frame();

        // An independent impl advanced to the same frame yields the dots the particles must match,
        // index by index.
        var impl = new TunneliImpl { frames = 300, veke = 3000 };
        impl.init_effect();
        impl.update();
        var dots = impl.dots().ToArray();
        var particles = new ParticleSystem.Particle[TunneliImpl.MAXDOTS];
        Assert.Equal(TunneliImpl.MAXDOTS, tunnel.GetParticles(particles));
        // This guards against a frame where every dot is dark, which would let the alpha check
        // pass trivially.
        Assert.Contains(dots, d => d.c == 255);
        for (var i = 0; i < dots.Length; i++)
        {
            Assert.Equal((float)dots[i].x * 2, particles[i].position.x, 4);
            Assert.Equal((float)dots[i].y * 3, particles[i].position.y, 4);
            Assert.Equal(dots[i].z * 4, particles[i].position.z);
            // Alpha fades with scaled depth toward FogEnd. A dot with c 255 at z 50 sits at 200
            // after scaling by 4, so its alpha is 255 × (1 − 200/1000) = 204. The delta of 1.0
            // absorbs rounding.
            Assert.Equal(dots[i].c * (1 - dots[i].z * 4 / 1000.0), particles[i].startColor.a, 1.0);
        }
    }

    [Fact]
    public void VectorBallsArePlacedFromTheImplAndTurnedByRot()
    {
        var prefab = new GameObject("Ball").transform;
        prefab.localScale = Vector3.one * 0.4f;
        var balls = Add<VectorBallBehavior>("Balls");
        balls.Prefab = prefab;
        balls.Frame = 1950;
        balls.RotScale = 2;
        Player.Frame();

        var impl = new VectorBallsImpl { _frame = 1950 };
        impl.setup_dots();
        impl.update_dots();
        // Half the diagonal of the 0.4 scale is about 0.346.
        var radius = prefab.localScale.magnitude / 2;
        Assert.Equal(VectorBallsImpl.MAXDOTS, balls.transform.childCount);
        for (var i = 0; i < VectorBallsImpl.MAXDOTS; i++)
        {
            var p = balls.transform.GetChild(i).localPosition;
            Assert.Equal(impl.dot[i].x, p.x);
            // Heights are flipped about BOTTOM and raised by that radius, so a dot with y equal to
            // BOTTOM lands at about 0.346.
            Assert.Equal(VectorBallsImpl.BOTTOM - impl.dot[i].y + radius, p.y, 2);
            Assert.Equal(impl.dot[i].z, p.z);
        }
        // The group turns about Y by the impl's rot times RotScale.
        SameAngle(impl.rot * 2, balls.transform.localEulerAngles.y);
    }

    [Fact]
    public void PlaneIsSplitWhileLargerThanTheThresholdOnScreen()
    {
        // Each call resets the world, so both thresholds are measured on identical scenes.
        int Triangles(float threshold)
        {
            Player.Reset();
            var camera = Add<Camera>("Camera");
            camera.transform.localPosition = new Vector3(0, 5, -10);
            var plane = Add<MeshFilter>("Plane").gameObject.AddComponent<GeneratedPlaneMesh>();
            plane.Camera = camera;
            plane.RecursionDepth = 4;
            plane.Threshold = new Vector2(threshold, threshold);
            plane.BottomLeft = new Vector2(-5, 0);
            plane.TopRight = new Vector2(5, 10);
            Player.Frame();
            return plane.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3;
        }

        // A small threshold lets the plane split, while a huge one keeps it as a single quad of
        // two triangles.
        Assert.Equal(16, Triangles(10));
        Assert.Equal(2, Triangles(100000));
    }

    [Fact]
    public void GlenzVerticesBelowTheFloorComeUpAndDisablingRestoresThem()
    {
        var original = new[] { new Vector3(0, -1, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 1) };
        var normals = new[] { new Vector3(0, 1, 0), new Vector3(0, 1, 0), new Vector3(0, 1, 0) };
        var mesh = new Mesh { vertices = original, normals = normals, triangles = new[] { 0, 1, 2 } };
        var glenz = Add<MeshFilter>("Glenz");
        glenz.sharedMesh = mesh;
        // Lifting the object by 0.5 puts the first vertex at world y −0.5, below the floor.
        glenz.transform.localPosition = new Vector3(0, 0.5f, 0);
        var deformer = glenz.gameObject.AddComponent<GlenzMeshDeformer>();
        Player.Frame();

        // That vertex is raised to local −0.5, which is world 0, while the vertex already above
        // the floor stays at 1.
        Assert.Equal(-0.5f, mesh.vertices[0].y, 5);
        Assert.Equal(1f, mesh.vertices[1].y, 5);
        deformer.enabled = false;
        Assert.Equal(original, mesh.vertices);
        Assert.Equal(normals, mesh.normals);
    }

    [Fact]
    public void GradientIsBakedIntoTheMaterial()
    {
        var material = new Material(Shader.Find("Gradient"));
        // The map and flag are cleared first, so the asserts can only pass if the behavior sets
        // them.
        material.SetTexture("_GradientMap", null);
        material.SetFloat("_ControlledByBehavior", 0);
        var renderer = Add<MeshRenderer>();
        renderer.sharedMaterial = material;
        var behavior = renderer.gameObject.AddComponent<GradientShaderBehavior>();
        behavior.gradient = new Gradient {
            colorKeys = new[] { new GradientColorKey(new Color(1, 0, 0), 0), new GradientColorKey(new Color(0, 0, 1), 1) }
        };
        Player.Frame();

        Assert.Same(behavior.texture, material.GetTexture("_GradientMap"));
        Assert.Equal(1, material.GetFloat("_ControlledByBehavior"));
        // Column 0 holds the first key's red on row 31 too, and column 128 holds the blend that is
        // half blue.
        Assert.Equal(new Color(1, 0, 0), behavior.texture.GetPixel(0, 31));
        Assert.Equal(0.5f, behavior.texture.GetPixel(128, 0).b, 5);
    }

    [Fact]
    public void GradientWithoutMapPropertyWarnsAndLeavesNoTexture()
    {
        var renderer = Add<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Plain"));
        GradientShaderBehavior behavior = null;
        string errors;
        Logs(() => {
            behavior = renderer.gameObject.AddComponent<GradientShaderBehavior>();
            behavior.gradient = new Gradient();
            Player.Frame();
        }, out errors);

        // A shader without _GradientMap makes the behavior log the problem and bake nothing.
        Assert.Contains("property _GradientMap does not exist", errors);
        Assert.Null(behavior.texture);
    }

    [Fact]
    public void PlasmaConstantsReachEveryMaterial()
    {
        // The null slot sits between two real materials, and only those two are read back.
        var materials = new[] { new Material(Shader.Find("Plasma")), null, new Material(Shader.Find("Plasma")) };
        var setter = Add<PlasmaMaterialMultiSetter>();
        setter.Materials = materials;
        setter.C1 = 1;
        setter.C2 = 2;
        setter.C3 = 3;
        setter.C4 = 4;
        Player.Frame();

        foreach (var material in new[] { materials[0], materials[2] })
        {
            Assert.Equal(new float[] { 1, 2, 3, 4 }, new[] { "_C1", "_C2", "_C3", "_C4" }.Select(material.GetFloat));
        }
    }

    [Fact]
    public void PaletteReachesItsMaterialAndTheCameraRendersThroughIt()
    {
        var camera = Add<Camera>("Main Camera");
        camera.backgroundColor = new Color(0.2f, 0.4f, 0.6f);
        camera.targetTexture = new RenderTexture(4, 2, 24);
        var palette = camera.gameObject.AddComponent<PlasmaPalettePostprocessor>();
        palette.C3 = new Color(1, 0.5f, 0);
        Player.Frame();
        camera.Render();

        // The palette material is a private field, read by reflection to confirm C3 reached it.
        var material = (Material)typeof(PlasmaPalettePostprocessor).GetField("_material",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(palette);
        Assert.Equal(palette.C3, material.GetColor("_C3"));
        var result = new Texture2D(4, 2);
        // ReadPixels reads from the active render texture, so the camera's target is made active
        // first.
        RenderTexture.active = camera.targetTexture;
        result.ReadPixels(new Rect(0, 0, 4, 2), 0, 0);
        Assert.Equal(camera.backgroundColor, result.GetPixel(3, 1));
    }

    [Fact]
    public void CornellSphereTurnsByRotSpeedDegreesASecondAboutY()
    {
        var sphere = Add<CornellSphereRotator>("Sphere");
        sphere.rotSpeed = 90;
        var seconds = 0f;
        for (var i = 0; i < 3; i++)
        {
            Thread.Sleep(20);
            Player.Frame();
            // Summing deltaTime gives the elapsed time the rotation should match, however long
            // each sleep really took.
            seconds += Time.deltaTime;
        }

        SameAngle(90 * seconds, sphere.transform.localEulerAngles.y);
        Assert.Equal(0, sphere.transform.localEulerAngles.x, 3);
    }
}
