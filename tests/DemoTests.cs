/*
 * Boots the demo over scenes built by the tests and checks scene order, keyboard navigation, the
 * reported time and the statistics recorder. The constructor records each loaded scene name so
 * tests can compare the sequence.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Xunit;

public class DemoTests : World
{
    readonly List<string> loaded = new List<string>();

    public DemoTests()
    {
        // Collects scene names in the order SceneManager loads them.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
    }

    [Fact]
    public void ScenesPlayInOrderUntilTheirTimelineEndsThenStatisticsAreWritten()
    {
        var summary = Path.GetTempFileName();
        var csv = Path.GetTempFileName();
        Config.Load(new[] { "-statistics", "-statistics-summary", summary, "-statistics-csv", csv });
        var loadTimes = new List<float>();
        SceneManager.sceneLoaded += (scene, mode) => loadTimes.Add(Time.time);
        AddScene("A", 0.05);
        AddScene("B", 0.05);
        AddScene("C", 0.05);
        Boot("A", "B", "C");
        Logs(() => RunToQuit(), out _);

        Assert.Equal(new[] { "A", "B", "C" }, loaded);
        // A and B each last 0.05 s, so C cannot load until about 0.1 s after A; the 0.09 limit
        // leaves slack for frame timing.
        Assert.True(loadTimes[2] - loadTimes[0] >= 0.09);
        var text = File.ReadAllText(summary);
        Assert.Equal(3, new[] { "A", "B", "C" }.Count(s => text.Contains("Scene " + s + ": ")));
        // After the header, the fourth-from-last column holds the scene name, and its distinct
        // values in order show each scene was measured in turn.
        var rows = File.ReadAllLines(csv).Skip(1).Where(l => l.Length > 0).Select(l => l.Split(',')[^4]).Distinct();
        Assert.Equal(new[] { "A", "B", "C" }, rows);
        File.Delete(summary);
        File.Delete(csv);
    }

    [Fact]
    public void KeysSwitchScenesAndQuit()
    {
        AddScene("A", 100);
        AddScene("B", 100);
        Boot("A", "B");
        // Two frames let the first scene load before any key is pressed.
        Player.Frame();
        Player.Frame();

        Player.PressKey(KeyCode.LeftArrow);
        Player.Frame();
        Player.Frame();
        // Left arrow on the first scene loads nothing.
        Assert.Equal(new[] { "A" }, loaded);
        Player.PressKey(KeyCode.RightArrow);
        Player.Frame();
        Player.Frame();
        Player.PressKey(KeyCode.LeftArrow);
        Player.Frame();
        Player.Frame();
        Assert.Equal(new[] { "A", "B", "A" }, loaded);
        Player.PressKey(KeyCode.Escape);
        // Escape makes the next frame report that the player quit.
        Assert.False(Player.Frame());
    }

    [Fact]
    public void TimeIsTheDirectorTimePlusTheSyncClipStart()
    {
        AddScene("A", 100, 3);
        var demo = Boot("A");
        Player.Frame();
        Player.Frame();
        var clip = Object.FindObjectOfType<PlayableDirector>().GetSyncClip();
        clip.start = 0.5;
        // The sleep lets the director time move past zero.
        Thread.Sleep(20);
        Player.Frame();

        var director = Object.FindObjectOfType<PlayableDirector>();
        Assert.True(director.time > 0);
        // With a clip-in of 3 and a sync clip start of 0.5, the expected offset over director time
        // is 3 − 0.5 = 2.5.
        Assert.Equal(director.time + 2.5, ((ScreenshotBehavior.ITimeController)demo).Time);
    }

    [Fact]
    public void StatisticsMeasureNothingBeforeASceneIsAnnounced()
    {
        var statistics = Add<StatisticsBehavior>();
        for (var i = 0; i < 3; i++)
        {
            Thread.Sleep(5);
            Player.Frame();
        }
        Assert.Empty(statistics.Frames);

        statistics.AnnounceCurrentScene("A");
        for (var i = 0; i < 3; i++)
        {
            Thread.Sleep(5);
            Player.Frame();
        }
        // Three frames after the announcement give two records, both tagged with the announced
        // scene.
        Assert.Equal(new[] { "A", "A" }, statistics.Frames.Select(f => f.sceneName));
    }
}
