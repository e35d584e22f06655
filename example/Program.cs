// The start: stands in for the Unity player and the scenes it would load. Each scene is built in
// code with the objects its behaviours need and a "Timeline" director whose audio track holds
// one clip of the soundtrack; the boot object "Demo" then plays them in order.
using HoloPlay;
using Klak.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public static class Program
{
    /// <summary>
    /// Length of every scene's soundtrack clip. Timeline also offsets each scene's clip by its
    /// index times this length, so the scenes' clips follow one another through the soundtrack.
    /// </summary>
    const double SceneSeconds = 1.0;

    /// <summary>
    /// This array sets the play order handed to DemoBehavior and the index Timeline uses for clip
    /// offsets. "Glenz" is index 3, so its clip starts 3.0 seconds into the soundtrack. A name not
    /// in the array gets IndexOf -1, which gives a clipIn of -1.0.
    /// </summary>
    static readonly string[] Scenes = { "Tunneli", "VectorBalls", "Plasma", "Glenz", "Cornell" };

    public static void Main()
    {
        // Each builder is registered under the same name that DemoBehavior later passes to
        // SceneManager.LoadScene, so these names have to match the entries of Scenes.
        Player.AddScene("Tunneli", BuildTunneli);
        Player.AddScene("VectorBalls", BuildVectorBalls);
        Player.AddScene("Plasma", BuildPlasma);
        Player.AddScene("Glenz", BuildGlenz);
        Player.AddScene("Cornell", BuildCornell);

        // DemoBehavior's Awake fetches the keyboard, screenshot and statistics behaviours with
        // GetComponent on its own object, so all four go on this one object. SceneNames is
        // assigned before Player.Run, so it is already set when Awake builds its enumerator from
        // it.
        var demo = new GameObject("Demo");
        demo.AddComponent<KeyboardControlBehavior>();
        demo.AddComponent<StatisticsBehavior>();
        demo.AddComponent<ScreenshotBehavior>();
        demo.AddComponent<DemoBehavior>().SceneNames = Scenes;
        Player.Run();
    }

    /// <summary>
    /// The scene's "Timeline" director; its audio track plays the soundtrack from where the
    /// scenes before it end.
    /// </summary>
    static TimelineAsset Timeline(string scene)
    {
        // Each call adds one "Timeline" object with a director. BuildGlenz and DemoBehavior look
        // that director up with FindObjectOfType<PlayableDirector>, so each scene makes only one.
        // The asset is returned so a builder can add more tracks to it.
        var timeline = new TimelineAsset();
        var clip = timeline.CreateTrack<AudioTrack>("Soundtrack").CreateDefaultClip();
        clip.duration = SceneSeconds;
        // This is the clip's offset into the soundtrack. For "Plasma", index 2 gives clipIn 2 *
        // 1.0 = 2.0, so the clip plays seconds 2.0 to 3.0 of the soundtrack.
        clip.clipIn = System.Array.IndexOf(Scenes, scene) * SceneSeconds;
        new GameObject("Timeline").AddComponent<PlayableDirector>().playableAsset = timeline;
        return timeline;
    }

    static Camera MainCamera()
    {
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.transform.localPosition = new Vector3(0, 2, -10);
        camera.backgroundColor = new Color(0.1f, 0.1f, 0.2f);
        return camera;
    }

    /// <summary>
    /// A material asset made with its shader's properties set.
    /// </summary>
    static Material Material(string shader, params string[] floatProperties)
    {
        // Every named float property is written as 0, so the material starts with it set. With no
        // names given, the material comes back just as created from the shader that Shader.Find
        // returns.
        var material = new Material(Shader.Find(shader));
        foreach (var property in floatProperties)
        {
            material.SetFloat(property, 0);
        }
        return material;
    }

    static GameObject NewObject(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // This goes through the parent setter, which keeps the new object's world position and
        // rotation. With the default null parent, the object stays at the root.
        go.transform.parent = parent;
        return go;
    }

    static void BuildTunneli()
    {
        Timeline("Tunneli");
        MainCamera();
        var tunnel = NewObject("Tunnel");
        tunnel.AddComponent<ParticleSystem>();
        var behavior = tunnel.AddComponent<TunneliBehavior>();
        behavior.Frame = 300;
        behavior.Veke = 3000;
        behavior.DotScale = new Vector3(0.05f, 0.05f, 0.1f);
        behavior.FogStart = 0;
        behavior.FogEnd = 14;
    }

    static void BuildVectorBalls()
    {
        Timeline("VectorBalls");
        var camera = MainCamera();
        var ball = NewObject("Ball");
        ball.AddComponent<MeshRenderer>();
        ball.transform.localScale = Vector3.one * 0.3f;
        var balls = NewObject("VectorBalls").AddComponent<VectorBallBehavior>();
        // VectorBallBehavior gets only the transform of the "Ball" object. That object is itself
        // live in the scene, with a MeshRenderer and a scale of 0.3.
        balls.Prefab = ball.transform;
        balls.Frame = 600;
        balls.DotScale = Vector3.one * 0.0003f;

        var floor = NewObject("Floor");
        floor.AddComponent<MeshFilter>();
        // Both float properties start at 0 through Material, and the gradient map texture is then
        // set to null.
        var material = Material("Custom/GradientFloor", "_ControlledByBehavior", "_T");
        material.SetTexture("_GradientMap", null);
        floor.AddComponent<MeshRenderer>().sharedMaterial = material;
        var plane = floor.AddComponent<GeneratedPlaneMesh>();
        // The plane mesh is given the main camera that MainCamera just made for this scene.
        plane.Camera = camera;
        plane.RecursionDepth = 6;
        plane.Threshold = new Vector2(300, 300);
        plane.BottomLeft = new Vector2(-10, 0);
        plane.TopRight = new Vector2(10, 20);
        var gradient = floor.AddComponent<GradientShaderBehavior>();
        // The gradient has two keys: blue at time 0 and magenta at time 1.
        gradient.gradient = new Gradient {
            colorKeys = new[] { new GradientColorKey(new Color(0, 0, 1), 0), new GradientColorKey(new Color(1, 0, 1), 1) }
        };
    }

    static void BuildPlasma()
    {
        Timeline("Plasma");
        var holoPlay = NewObject("HoloPlay Capture");
        // The Capture is made on a child of the HoloPlay object and handed to the Quilt by hand
        // through its captures array. The same Capture also goes to PlasmaQuadDistribute below.
        var quilt = holoPlay.AddComponent<Quilt>();
        holoPlay.AddComponent<General.QuiltRuntimeConfig>();
        var capture = NewObject("Capture", holoPlay.transform).AddComponent<Capture>();
        capture.nearClipFactor = 1;
        capture.farClipFactor = 4;
        quilt.captures = new[] { capture };

        var plasma = NewObject("Plasma");
        // Each of the four quads, "Quad 0" to "Quad 3" under Plasma, gets its own material. The
        // setter is given this same array, so it reaches every quad's material.
        var materials = new Material[4];
        for (var i = 0; i < materials.Length; i++)
        {
            materials[i] = Material("Custom/Plasma", "_C1", "_C2", "_C3", "_C4");
            NewObject("Quad " + i, plasma.transform).AddComponent<MeshRenderer>().sharedMaterial = materials[i];
        }
        plasma.AddComponent<PlasmaQuadDistribute>().Capture = capture;
        var setter = plasma.AddComponent<PlasmaMaterialMultiSetter>();
        setter.Materials = materials;
        setter.C1 = 0.5f;
        setter.C2 = 1.5f;
        setter.C3 = 2.5f;
        setter.C4 = 3.5f;

        var rigCamera = NewObject("Rig Camera");
        rigCamera.AddComponent<AudioListener>();
        // The rig links three things: the HoloPlay object, a camera on "Rig Camera" (which also
        // holds this scene's AudioListener), and a 320 by 180 render texture with a 24-bit depth
        // buffer.
        var rig = NewObject("Rig").AddComponent<LookingGlassRig>();
        rig.LookingGlass = holoPlay.transform;
        rig.Camera = rigCamera.AddComponent<Camera>();
        rig.RenderTexture = new RenderTexture(320, 180, 24);
    }

    static void BuildGlenz()
    {
        var timeline = Timeline("Glenz");
        var camera = MainCamera();
        // The palette behaviour goes on the main camera's own object, with five colours: black,
        // red, yellow, cyan and white.
        var palette = camera.gameObject.AddComponent<PlasmaPalettePostprocessor>();
        palette.C0 = new Color(0, 0, 0);
        palette.C1 = new Color(1, 0, 0);
        palette.C2 = new Color(1, 1, 0);
        palette.C3 = new Color(0, 1, 1);
        palette.C4 = new Color(1, 1, 1);

        var glenz = NewObject("Glenz");
        // The mesh is an octahedron, with one vertex at unit distance along each axis direction.
        // Its eight triangles are split so that four meet at the top vertex 0 and four at the
        // bottom vertex 5.
        glenz.AddComponent<MeshFilter>().sharedMesh = new Mesh {
            vertices = new[] {
                new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1),
                new Vector3(-1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, -1, 0)
            },
            triangles = new[] { 0, 2, 1, 0, 3, 2, 0, 4, 3, 0, 1, 4, 5, 1, 2, 5, 2, 3, 5, 3, 4, 5, 4, 1 }
        };
        glenz.AddComponent<GlenzMeshDeformer>();

        var track = timeline.CreateTrack<ProceduralMotionTrack>("Motion");
        // Four motion clips share the scene, so each lasts 1.0 / 4 = 0.25 seconds.
        var step = SceneSeconds / 4;
        ((ConstantMotion)track.CreateClip<ConstantMotion>().asset).template.position = new Vector3(0, 0.5f, 0);
        track.CreateClip<CyclicMotion>();
        track.CreateClip<JitterMotion>();
        track.CreateClip<BrownianMotion>();
        var start = 0.0;
        // The clips are laid end to end in the order GetClips gives them. They start at 0, 0.25,
        // 0.5 and 0.75, and the last ends at 1.0, the same as SceneSeconds.
        foreach (var clip in track.GetClips())
        {
            clip.start = start;
            clip.duration = step;
            start += step;
        }
        // This binds the Motion track to the Glenz transform, on the first live PlayableDirector
        // that FindObjectOfType returns.
        Object.FindObjectOfType<PlayableDirector>().SetGenericBinding(track, glenz.transform);
    }

    static void BuildCornell()
    {
        Timeline("Cornell");
        MainCamera();
        var sphere = NewObject("Sphere");
        sphere.AddComponent<CornellSphereRotator>().rotSpeed = 90;
    }
}
