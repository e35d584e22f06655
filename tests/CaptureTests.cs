/*
 * Runs the demo with capture on inside a throwaway working directory and checks what lands in the
 * screenshot folder. The constructor moves the current directory into a fresh temp folder and
 * seeds a stale file there. Dispose moves back out and deletes the folder. Capture plays a camera
 * scene with a blue background, then a quilt scene with a red background, at 32x18 and 10 fps, and
 * lists the files it wrote. Run starts the external ffmpeg tools that make and probe media.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BigGustave;
using HoloPlay;
using UnityEngine;
using Xunit;

public class CaptureTests : World, IDisposable
{
    readonly string directory = Directory.CreateTempSubdirectory().FullName;
    readonly string previous = Environment.CurrentDirectory;
    string Output { get { return Path.Combine(directory, "UnityHeadlessRenderingScreenshots"); } }

    public CaptureTests()
    {
        // Output is a relative folder, so switching the current directory keeps every run inside
        // the temp folder.
        Environment.CurrentDirectory = directory;
        Directory.CreateDirectory(Output);
        // A stale file lets tests check whether capturing clears earlier output.
        File.WriteAllText(Path.Combine(Output, "old.txt"), "");
    }

    public void Dispose()
    {
        // The old directory is restored first, so the process no longer sits in the folder being
        // deleted.
        Environment.CurrentDirectory = previous;
        Directory.Delete(directory, true);
    }

    /// <summary>
    /// A scene through its Main Camera, then one through the quilt, each 0.2 s of timeline.
    /// </summary>
    string[] Capture(params string[] args)
    {
        // Extra arguments follow the fixed ones, so a test can add a name, format or music option.
        Config.Load(new[] { "-capture", "-capture-res", "32x18", "-capture-fps", "10" }.Concat(args).ToArray());
        AddScene("Camera", 0.2);
        // A clip-in of 5 s starts this scene's soundtrack at 0:05, which shows in the PNG names.
        // With mainCamera false, the red capture camera is the only view.
        AddScene("Quilt", 0.2, 5, () => {
            var quilt = Add<Quilt>("HoloPlay Capture");
            quilt.captures = new[] { Add<Capture>("Capture") };
            quilt.captures[0].SetupCam();
            quilt.captures[0].Cam.backgroundColor = new Color(1, 0, 0);
        }, false);
        Boot("Camera", "Quilt");
        Logs(() => RunToQuit(), out _);
        return Directory.GetFiles(Output).Select(Path.GetFileName).OrderBy(f => f).ToArray();
    }

    static string Run(string program, string args)
    {
        var process = Process.Start(new ProcessStartInfo(program, args) { RedirectStandardOutput = true });
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void PngFramesAreNamedByFrameAndSoundtrackTime()
    {
        var files = Capture("-capture-name", "shot");

        Assert.DoesNotContain("old.txt", files);
        // At 10 fps, frame 1 falls 0.1 s into the soundtrack, which gives 00-00-100; the 0.2 s
        // scene yields frames 0 to 2.
        Assert.Equal(new[] { "shot00000-00-00-000.png", "shot00001-00-00-100.png", "shot00002-00-00-200.png" }, files.Take(3));
        Assert.Contains("shot00003-00-05-000.png", files);
        var first = Png.Open(File.ReadAllBytes(Path.Combine(Output, files[0])));
        var last = Png.Open(File.ReadAllBytes(Path.Combine(Output, files[^1])));
        Assert.Equal((32, 18), (first.Width, first.Height));
        Assert.Equal((0, 0, 255), (first.GetPixel(31, 17).R, first.GetPixel(31, 17).G, first.GetPixel(31, 17).B));
        Assert.Equal((255, 0, 0), (last.GetPixel(0, 0).R, last.GetPixel(0, 0).G, last.GetPixel(0, 0).B));

        Player.Reset();
        // With -capture-keep, the first run's files stay beside an equally long second run under a
        // new name, which doubles the count.
        Assert.Equal(files.Length * 2, Capture("-capture-keep", "-capture-name", "again").Length);
    }

    [Fact]
    public void H264WithMusicHoldsAVideoAndAnAudioStream()
    {
        // lavfi's sine source writes a 10 s tone into the temp directory to use as the music.
        Run("ffmpeg", "-v error -f lavfi -i sine=duration=10 music.wav");
        var files = Capture("-capture-format", "H264Default", "-capture-music", "music.wav");

        Assert.Equal(new[] { "capture.mp4" }, files);
        var streams = Run("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 " + Path.Combine(Output, files[0]));
        Assert.Equal(new[] { "video", "audio" }, streams.Split('\n', StringSplitOptions.RemoveEmptyEntries));

        Player.Reset();
        Assert.Equal(new[] { "capture.mp4" }, Capture("-capture-format", "H264Default", "-capture-music", "missing.wav"));
    }

    [Fact]
    public void MissingFfmpegIsLoggedAndQuits()
    {
        string errors;
        Logs(() => {
            Config.Load(new[] { "-capture", "-capture-format", "H264Default", "-ffmpeg-path", "/nonexistent/ffmpeg" });
            AddScene("Camera", 100);
            Boot("Camera");
            // The 100 s timeline cannot end within 10 frames, so the quit here must come from the
            // failed ffmpeg start.
            RunToQuit(10);
        }, out errors);

        Assert.Contains("ffmpeg not found", errors);
    }
}
