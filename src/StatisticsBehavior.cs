/*
 * Records per-frame durations tagged with the current scene name and reports them. A coroutine
 * samples the time at the end of every frame, but nothing is recorded until AnnounceCurrentScene
 * supplies a name. When statistics are enabled in Config, DumpAllStats logs a text summary and can
 * also write it to a file. The summary gives overall and per-scene min, max, average and FPS. It
 * can also write a CSV with one row per frame, each prefixed by system information.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HoloPlay;
using UnityEngine;

public class StatisticsBehavior : MonoBehaviour
{
    public struct Frame
    {
        public double duration;
        public string sceneName;
    }

    /// <summary>
    /// Abstracts the clock MeasureFrame reads. env is public, so another time source can be
    /// substituted.
    /// </summary>
    public interface IEnv
    {
        double Time { get; }
    }

    private class ApplicationWrapper : IEnv
    {
        double IEnv.Time
        {
            get { return Time.time; } // NOTE: don't use Time.deltaTime as during initial start this is zero
        }
    }

    public IEnv env = new ApplicationWrapper();

    private double _lastTime;
    /// <summary>
    /// Frames are kept in recording order; the relative numbering in the CSV depends on this order.
    /// </summary>
    public List<Frame> Frames = new List<Frame>();
    private string _currentSceneName;

    public void AnnounceCurrentScene(string sceneName)
    {
        _currentSceneName = sceneName;
    }

    public void MeasureFrame()
    {
        if (this._currentSceneName == null)
        {
            // disabled...
            return;
        }

        var nowTime = env.Time;
        // The first sample only sets the baseline. A clock still at zero keeps being treated as
        // the first sample.
        if (this._lastTime <= 0.0)
        {
            this._lastTime = nowTime;
            return;
        }
        // Duration is in milliseconds: samples at 1.500 s and 1.5167 s give 16.7.
        var duration = (nowTime - this._lastTime) * 1000.0;
        // Samples where time has not advanced are dropped and the old baseline is kept, so the
        // next frame measures the full gap.
        if (duration <= 0.001)
        {
            return;
        }
        var frame = new Frame{duration = duration, sceneName = this._currentSceneName};
        Frames.Add(frame);
        this._lastTime = nowTime;
    }
    

    private IEnumerator MeasureFrames()
    {
        var waitForFrame = new WaitForEndOfFrame();
        while (true)
        {
            yield return waitForFrame;
            MeasureFrame();
        }
    }

    void CalculateWithPrefix(StringBuilder sb, string prefix, IEnumerable<Frame> frames)
    {
        var min = double.MaxValue;
        var max = double.MinValue;
        var sum = 0.0;
        var n = 0;
        foreach (var frame in frames)
        {
            n++;
            sum += frame.duration;
            min = Math.Min(min, frame.duration);
            max = Math.Max(max, frame.duration);
        }
        // With no frames only the count is printed, which avoids dividing by zero.
        if (n <= 0)
        {
            sb.AppendLine(FormattableString.Invariant($"{prefix}{n} frames"));
            return;
        }
        var avg = sum / n;
        // FPS comes from the mean duration: an average of 16.7 ms gives 59.9 FPS. The invariant
        // culture keeps a dot as the decimal separator.
        sb.AppendLine(FormattableString.Invariant($"{prefix}{n} frames, min={min:F1}, max={max:F1}, avg={avg:F1} ({1000.0 / avg:F1} FPS)"));
    }

    /// <summary>
    /// Machine and run details, repeated on every CSV row and listed in the summary. Time is local
    /// time with its offset.
    /// </summary>
    private Tuple<string, string>[] SystemValues()
    {
        return new[]
        {
            new Tuple<string, string>("Time", DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK")),
            new Tuple<string, string>("Version", Application.version),
            new Tuple<string, string>("Model", SystemInfo.deviceModel),
            new Tuple<string, string>("CPU", SystemInfo.processorType),
            new Tuple<string, string>("OS", SystemInfo.operatingSystem),
            new Tuple<string, string>("GPU", SystemInfo.graphicsDeviceName),
            new Tuple<string, string>("GPU Version", SystemInfo.graphicsDeviceVersion),
            new Tuple<string, string>("Render Mode", QualitySettings.names[QualitySettings.GetQualityLevel()]),
            new Tuple<string, string>("Resolution", Config.captureRes.ToString())
        };
    }

    private string csvCell(string value)
    {
        // Only values containing a comma are quoted, with inner quotes doubled: a,b"c becomes
        // "a,b""c".
        return value.Contains(",") ? $"\"{value.Replace("\"", "\"\"")}\"" : value;
    }
    
    private StringBuilder CalculateCsvData()
    {
        var systemValues = SystemValues();
        var metaHeaderLine = string.Join(",", systemValues.Select(v => csvCell(v.Item1)));
        var metaLine = string.Join(",", systemValues.Select(v => csvCell(v.Item2)));

        var sb = new StringBuilder();
        sb.Append(metaHeaderLine);
        sb.AppendLine(",scene,duration,rel frame,abs frame");
        int absFrameNo = 0, relFrameNo = 0;
        string lastSceneName = null;
        
        foreach (var f in Frames)
        {
            // Relative frame numbers restart whenever the scene differs from the previous frame's.
            // Scenes A, A, B, A give rel 0, 1, 0, 0 and abs 0 to 3.
            if (f.sceneName != lastSceneName)
            {
                relFrameNo = 0;
                lastSceneName = f.sceneName;
            }
            sb.Append(metaLine);
            sb.AppendLine(FormattableString.Invariant($",{csvCell(f.sceneName)},{f.duration:F1},{relFrameNo},{absFrameNo}"));
            absFrameNo++;
            relFrameNo++;
        }

        return sb;
    }

    private void WriteCsvFile(string fileName)
    {
        var sb = CalculateCsvData();
        WriteTextFileIfPathProvided(fileName, sb);
    }

    private void WriteTextFileIfPathProvided(string fileName, StringBuilder sb)
    {
        if (fileName == null)
        {
            return;
        }

        var file = File.CreateText(fileName);
        // WriteLine adds one more line break after the builder's own trailing newline.
        file.WriteLine(sb);
        file.Close();
    }

    private StringBuilder CalculateSummaryData()
    {
        var sb = new StringBuilder();
        CalculateWithPrefix(sb, "Overall: ", this.Frames);
        foreach (var v in SystemValues())
        {
            sb.AppendLine(string.Format("{0}: {1}", v.Item1, v.Item2));
        }
        // Each distinct scene gets its own summary line after the system values.
        var sceneNames = from f in this.Frames select f.sceneName;
        foreach (var sceneName in sceneNames.Distinct())
        {
            CalculateWithPrefix(sb, $"Scene {sceneName}: ", this.Frames.Where((Frame f) => f.sceneName == sceneName));
        }
        return sb;
    }

    private bool statisticsEnabled
    {
        get { return Config.statisticsEnabled; }
    }

    public void DumpAllStats()
    {
        if (!this.statisticsEnabled)
        {
            return;
        }
        var summaryData = CalculateSummaryData();
        Debug.Log(summaryData);
        // The summary is always logged but written to a file only when a summary file name is
        // configured.
        WriteTextFileIfPathProvided(Config.statisticsSummaryFileName, summaryData);

        var csvFileName = Config.statisticsCsvFileName;
        if (csvFileName != null)
        {
            WriteCsvFile(csvFileName);
        }
    }

    void Start()
    {
        this.StartCoroutine(this.MeasureFrames());
    }
}
