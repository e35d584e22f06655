using System;
using System.IO;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world and the default settings, and builds what a scene holds.
/// </summary>
public abstract class World
{
    protected World()
    {
        Player.Reset();
        Config.Load(new string[0]);
    }

    protected static T Add<T>(string name = "Object") where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// A scene as the example builds one: a "Main Camera" unless told otherwise, and a "Timeline"
    /// director whose audio track holds one soundtrack clip.
    /// </summary>
    protected static void AddScene(string name, double seconds, double clipIn = 0, Action build = null, bool mainCamera = true)
    {
        Player.AddScene(name, () => {
            if (mainCamera) Add<Camera>("Main Camera").backgroundColor = new Color(0, 0, 1);
            var timeline = new TimelineAsset();
            var clip = timeline.CreateTrack<AudioTrack>("Soundtrack").CreateDefaultClip();
            clip.duration = seconds;
            clip.clipIn = clipIn;
            Add<PlayableDirector>("Timeline").playableAsset = timeline;
            if (build != null) build();
        });
    }

    /// <summary>
    /// The boot object, as the example makes it.
    /// </summary>
    protected static DemoBehavior Boot(params string[] scenes)
    {
        var demo = new GameObject("Demo");
        demo.AddComponent<KeyboardControlBehavior>();
        demo.AddComponent<StatisticsBehavior>();
        demo.AddComponent<ScreenshotBehavior>();
        var behavior = demo.AddComponent<DemoBehavior>();
        behavior.SceneNames = scenes;
        return behavior;
    }

    /// <summary>
    /// Runs frames until the player quits; fails when it does not within maxFrames.
    /// </summary>
    protected static void RunToQuit(int maxFrames = 5000)
    {
        var frames = 0;
        while (Player.Frame())
        {
            Assert.True(++frames < maxFrames, "the player did not quit");
            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>
    /// What action logs to Debug.Log, and in errors what it logs as warnings and errors.
    /// </summary>
    protected static string Logs(Action action, out string errors)
    {
        var (stdout, stderr) = (Console.Out, Console.Error);
        var (log, err) = (new StringWriter(), new StringWriter());
        Console.SetOut(log);
        Console.SetError(err);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
        errors = err.ToString();
        return log.ToString();
    }

    /// <summary>
    /// Angles in degrees that are the same turn.
    /// </summary>
    protected static void SameAngle(double expected, double actual)
    {
        Assert.Equal(0, ((actual - expected) % 360 + 540) % 360 - 180, 3);
    }
}
