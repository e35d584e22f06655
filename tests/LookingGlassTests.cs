/*
 * Covers the Looking Glass side: the render mode applied to a Quilt, the swinging rig that steers
 * the quilt's captures, plasma quads spread between clip planes, and the procedural motion track
 * on a timeline. Each test builds its objects by hand, runs a frame or evaluates the director, and
 * reads back transforms and component fields.
 */
using System.Collections.Generic;
using System.Linq;
using General;
using HoloPlay;
using Klak.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

public class LookingGlassTests : World
{
    [Fact]
    public void QuiltGetsTheRenderModeOfTheCommandLine()
    {
        // "Perspective" maps to 2D just as "2D" does.
        var modes = new Dictionary<string, Quilt.HLRenderMode> {
            { "2D", Quilt.HLRenderMode.Render2D }, { "Perspective", Quilt.HLRenderMode.Render2D },
            { "Quilt", Quilt.HLRenderMode.RenderQuilt }, { "Lenticular", Quilt.HLRenderMode.RenderLenticular }
        };
        foreach (var mode in modes)
        {
            Config.Load(new[] { "-render-mode", mode.Key });
            var quilt = Add<Quilt>();
            // An out-of-range sentinel, so a match proves QuiltRuntimeConfig wrote the mode.
            quilt.renderMode = (Quilt.HLRenderMode)(-1);
            quilt.gameObject.AddComponent<QuiltRuntimeConfig>();
            Logs(() => Player.Frame(), out _);
            Assert.Equal(mode.Value, quilt.renderMode);
        }
    }

    [Fact]
    public void RigSwingsAndAnglesTheCapturesWhileEnabled()
    {
        var quilt = Add<Quilt>("HoloPlay Capture");
        quilt.captures = new[] { Add<Capture>(), Add<Capture>() };
        var rig = Add<LookingGlassRig>("Rig");
        rig.LookingGlass = new GameObject("Looking Glass").transform;
        rig.Camera = Add<Camera>("Rig Camera");
        rig.RenderTexture = new RenderTexture(8, 8, 24);
        rig.InvertedAngle = true;
        // The sleep lets Time.time grow so sin(Time.time) is clear of zero, which the asserts
        // below check.
        System.Threading.Thread.Sleep(200);
        Player.Frame();
        Player.Frame();

        var angle = rig.LookingGlass.eulerAngles.y;
        // The glass swings up to ±22.5° following the sine of the elapsed time.
        SameAngle(System.Math.Sin(Time.time) * 22.5, angle);
        Assert.True(System.Math.Abs(System.Math.Sin(Time.time)) > 0.1);
        Assert.Same(quilt, rig.Quilt);
        Assert.True(rig.Camera.enabled);
        foreach (var capture in quilt.captures)
        {
            // With InvertedAngle set, each capture's horizontal angle is the negative of the glass
            // angle.
            SameAngle(-angle, capture.deltaHorizontalAngle);
            Assert.Equal(120, capture.Cam.fieldOfView);
            Assert.Same(rig.RenderTexture, capture.Cam.targetTexture);
        }

        rig.enabled = false;
        Assert.False(rig.Camera.enabled);
        // Disabling the rig turns its camera off and clears each capture's angle and target
        // texture.
        Assert.All(quilt.captures, c => Assert.Equal((0f, null), (c.deltaHorizontalAngle, c.Cam.targetTexture)));

        Player.Reset();
        rig = Add<LookingGlassRig>("Rig");
        rig.LookingGlass = new GameObject("Looking Glass").transform;
        rig.Camera = Add<Camera>("Rig Camera");
        string errors;
        Logs(() => Player.Frame(), out errors);
        // With no Quilt in the world, the rig logs an error instead of throwing.
        Assert.Contains("Could not find default Quilt", errors);
        Assert.DoesNotContain("Exception", errors);
    }

    [Fact]
    public void PlasmaQuadsSpreadBetweenTheClipFactors()
    {
        var capture = Add<Capture>();
        capture.nearClipFactor = 1;
        capture.farClipFactor = 4;
        var plasma = new GameObject("Plasma");
        for (var i = 0; i < 4; i++)
        {
            new GameObject("Quad").transform.parent = plasma.transform;
        }
        plasma.AddComponent<PlasmaQuadDistribute>().Capture = capture;
        Player.Frame();

        var z = Enumerable.Range(0, 4).Select(i => plasma.transform.GetChild(i).position.z).ToArray();
        // The four quads are spread evenly, 1.66 apart after rounding, from −0.99 to 3.99.
        Assert.Equal(new[] { -0.99f, 0.67f, 2.33f, 3.99f }, z.Select(v => (float)System.Math.Round(v, 2)));
    }

    /// <summary>
    /// Records the property names the track reports to GatherProperties.
    /// </summary>
    class Collector : IPropertyCollector
    {
        public readonly List<string> names = new List<string>();
        public void AddFromName<T>(GameObject obj, string propertyName) where T : Component { names.Add(propertyName); }
    }

    [Fact]
    public void ProceduralMotionClipsMoveTheBoundTransform()
    {
        var target = new GameObject("Glenz").transform;
        var timeline = new TimelineAsset();
        var track = timeline.CreateTrack<ProceduralMotionTrack>("Motion");
        var constant = ((ConstantMotion)track.CreateClip<ConstantMotion>().asset).template;
        constant.position = new Vector3(0, 1, 0);
        constant.rotation = new Vector3(0, 90, 0);
        ((CyclicMotion)track.CreateClip<CyclicMotion>().asset).template.frequency = 0.2f;
        track.CreateClip<JitterMotion>();
        track.CreateClip<BrownianMotion>();
        var director = Add<PlayableDirector>("Timeline");
        director.playableAsset = timeline;
        director.SetGenericBinding(track, target);

        (Vector3, Vector3) PoseAt(double time)
        {
            // A marker position, so each result shows the pose the track wrote and not one left
            // over from an earlier call.
            target.localPosition = new Vector3(7, 7, 7);
            director.time = time;
            director.Evaluate();
            return (target.localPosition, target.localEulerAngles);
        }

        Assert.Equal((new Vector3(0, 1, 0), 90f), (PoseAt(2).Item1, (float)System.Math.Round(PoseAt(2).Item2.y, 3)));
        Assert.Equal(0.1f, PoseAt(6.25).Item1.x, 5);
        Assert.Equal(new Vector3(0, 0, 0), PoseAt(30).Item1);
        foreach (var time in new[] { 12.0, 17.0 })
        {
            var pose = PoseAt(time);
            // The Jitter and Brownian clips move and turn the target and change it within half a
            // second, yet give the same pose when the same time is evaluated again.
            Assert.True(pose.Item1.magnitude > 0 && pose.Item2.magnitude > 0);
            Assert.NotEqual(PoseAt(time + 0.5), pose);
            Assert.Equal(pose, PoseAt(time));
        }

        var collector = new Collector();
        track.GatherProperties(director, collector);
        // Seven names are expected: the three position components and the four rotation components
        // the track drives.
        Assert.Equal(7, collector.names.Distinct().Count(n => n.StartsWith("m_LocalPosition.") || n.StartsWith("m_LocalRotation.")));
    }
}
