/*
 * Checks how command-line options are parsed into Config and FFmpegConfig, and how ProcessExecutor
 * routes a child process's output into the log.
 */
using FFmpegOut;
using General;
using UnityEngine;
using Xunit;

public class GeneralTests : World
{
    [Fact]
    public void ConfigOptionsParse()
    {
        // One full command line, including a leading program name and -batchmode, sets every
        // option at once.
        Config.Load(new[] {
            "player", "-batchmode", "-render-mode", "Quilt", "-capture", "-capture-keep", "-capture-format", "VP8Default",
            "-capture-res", "1280x720", "-capture-name", "clip", "-capture-fps", "30", "-capture-music", "m.wav",
            "-statistics", "-statistics-summary", "s.txt", "-statistics-csv", "s.csv", "-ffmpeg-path", "/opt/ffmpeg"
        });

        Assert.Equal(Config.RenderMode.RenderQuilt, Config.renderMode);
        Assert.True(Config.capture && Config.captureKeep && Config.statisticsEnabled);
        Assert.Equal(Config.CaptureFormat.CaptureVP8Default, Config.captureFormat);
        Assert.Equal(new Vector2Int(1280, 720), Config.captureRes);
        Assert.Equal(("clip", 30, "m.wav"), (Config.captureName, Config.captureFPS, Config.captureMusicPath));
        Assert.Equal(("s.txt", "s.csv"), (Config.statisticsSummaryFileName, Config.statisticsCsvFileName));
        Assert.Equal("/opt/ffmpeg", FFmpegConfig.BinaryPath);
    }

    [Fact]
    public void ConfigValueThatDoesNotParseKeepsTheDefault()
    {
        string errors;
        // No value parses and the trailing -capture-name has no value, so every option keeps its
        // default.
        Logs(() => Config.Load(new[] { "-render-mode", "3D", "-capture-res", "wide", "-capture-fps", "many", "-capture-name" }), out errors);

        Assert.Equal(Config.RenderMode.RenderLenticular, Config.renderMode);
        Assert.Equal(new Vector2Int(1920, 1080), Config.captureRes);
        Assert.Equal((60, ""), (Config.captureFPS, Config.captureName));
        // Each error names the option together with the value it rejected.
        Assert.Contains("-render-mode 3D", errors);
        Assert.Contains("-capture-res wide", errors);
    }

    [Fact]
    public void ProcessOutputIsLoggedAndFailureIsAnError()
    {
        string errors;
        // The shell writes one line to each stream and then exits with code 3.
        var log = Logs(() => ProcessExecutor.exec("sh", "-c \"echo out; echo err >&2; exit 3\"", "sh: "), out errors);

        Assert.Contains("sh: out", log);
        Assert.Contains("Warning: sh: err", errors);
        Assert.Contains("Error: failed with exit code 3", errors);
        // Standard error goes only to the warnings, never to the plain log.
        Assert.DoesNotContain("sh: err", log);
    }
}
