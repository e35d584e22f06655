/*
 * Captures rendered frames to disk when capture is enabled in Config, either as numbered PNG files
 * or as a video streamed to ffmpeg. Start prepares the output directory, the offscreen textures
 * and the writer, then launches a coroutine. At the end of every frame the coroutine renders
 * through the render delegate and reads the result back into a CPU texture. It then hands that
 * texture to the writer with the current TimeController time and steps the time.
 * AutofillRenderCamera must set the delegate and TimeController must be assigned before frames are
 * produced. On quit the writer is closed, which for video also merges in the configured music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using FFmpegOut;
using General;
using HoloPlay;
using UnityEngine;

public class ScreenshotBehavior : MonoBehaviour
{
    /// <summary>
    /// Offscreen target of the configured capture size. Each frame is rendered here and then read
    /// back into _screenshotTexture.
    /// </summary>
    private RenderTexture _renderTexture;
    /// <summary>
    /// Relative path, so it resolves against the process working directory.
    /// </summary>
    private string _screenshotsDirectory = "UnityHeadlessRenderingScreenshots";
    private Texture2D _screenshotTexture;
    public ITimeController TimeController;
    /// <summary>
    /// Render delegate chosen by AutofillRenderCamera; it draws the scene into the texture it is
    /// given.
    /// </summary>
    private Action<RenderTexture> _render;
    private IWriter _writer;

    /// <summary>
    /// Maps video capture formats to FFmpegOut presets. PNG has no entry because it never goes
    /// through ffmpeg.
    /// </summary>
    private static readonly Dictionary<Config.CaptureFormat, FFmpegPipe.Preset> _ffmpegPresets =
        new Dictionary<Config.CaptureFormat, FFmpegPipe.Preset>()
        {
            {Config.CaptureFormat.CaptureH264Default, FFmpegPipe.Preset.H264Default},
            {Config.CaptureFormat.CaptureH264Lossless420, FFmpegPipe.Preset.H264Lossless420},
            {Config.CaptureFormat.CaptureVP8Default, FFmpegPipe.Preset.VP8Default}
        };

    private void _initializeTextures()
    {
        var width = Config.captureRes.x;
        var height = Config.captureRes.y;
        this._renderTexture = new RenderTexture(width, height, 24)
        {
            filterMode = FilterMode.Point,
            antiAliasing = 1,
            autoGenerateMips = false,
            useMipMap = false,
        };
        // RGB24 readback texture without mipmaps, matching the three-byte pixel format declared to
        // the ffmpeg pipe.
        this._screenshotTexture = new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.RGB24, false);
    }

    /// <summary>
    /// Returns null when no active object has the name, but throws when the object exists without
    /// the component. A misconfigured scene therefore fails instead of falling through to the next
    /// option.
    /// </summary>
    private T _findBehaviorOnGameObjectWithName<T>(
        string objectName) where T : Behaviour
    {
        var obj = GameObject.Find(objectName);
        if(!obj)
        {
            return null;
        }
        var behavior = obj.GetComponent<T>();
        if(! behavior)
        {
            throw new Exception(string.Format("Found {0} at {1} but unable to find Behavior {2}",
                objectName, obj.scene.name, typeof(T).Name));
        }
        return behavior;
    }

    public void AutofillRenderCamera()
    {
        // Main Camera takes priority; the HoloPlay Capture quilt is used only when no such object
        // exists.
        var mainCamera = this._findBehaviorOnGameObjectWithName<Camera>("Main Camera");
        if (mainCamera != null)
        {
            this._render = (RenderTexture targetTexture) =>
            {
                this._renderWithCamera(mainCamera, targetTexture);
            };
            return;
        }

        var quilt = this._findBehaviorOnGameObjectWithName<Quilt>("HoloPlay Capture");
        if (quilt != null)
        {
            // Batch mode is sampled once here, so the quilt renders with fullPass only when
            // running in batch mode.
            var fullPass = Application.isBatchMode;
            this._render = (RenderTexture targetTexture) =>
            {
                quilt.RenderToTexture(targetTexture, fullPass);
            };
            return;
        }

        throw new Exception(string.Format(
            "Cannot find suitable render object. Make sure to have '{0}' or '{1}' in your scene",
            "Main Camera", "HoloPlay Capture"));
    }

    private static bool ShouldTakeScreenshots
    {
        get { return Config.capture; }
    }

    private void Start()
    {
        if(!ShouldTakeScreenshots)
        {
            return;
        }
        if(!Directory.Exists(_screenshotsDirectory))
        {
            Directory.CreateDirectory(_screenshotsDirectory);
        }
        
        // Without captureKeep every file already in the directory is deleted, so old frames don't
        // mix with the new run. Subdirectories are left alone.
        if (!Config.captureKeep)
        {
            var di = new DirectoryInfo(_screenshotsDirectory);
            foreach(var f in di.GetFiles())
            {
                f.Delete();
            }
        }
        
        // The textures must exist before the coroutine's first frame, and the writer before the
        // first Write.
        _initializeTextures();
        _initializeWriter();
        StartCoroutine(TakeScreenShots());
    }

    private void _initializeWriter()
    {
        switch (Config.captureFormat)
        {
            case Config.CaptureFormat.CapturePNG:
                this._writer = new PNGWriter(this._screenshotsDirectory, Config.captureName);
                break;
            case Config.CaptureFormat.CaptureH264Default:
            case Config.CaptureFormat.CaptureH264Lossless420:
            case Config.CaptureFormat.CaptureVP8Default:
                // Video formats need the ffmpeg binary located through FFmpegConfig.
                if (!FFmpegConfig.CheckAvailable)
                {
                    Debug.LogError("ffmpeg not found, use -ffmpeg-path to set the binary path");
                    Application.Quit();
                }
                var baseName = Config.captureName.Length == 0 ? "capture" : Config.captureName;

                this._writer = new FFMPEGWriter(
                    Path.Combine(this._screenshotsDirectory, baseName), // without suffix at this point
                    Config.captureRes.x,
                    Config.captureRes.y,
                    Config.captureFPS,
                    _ffmpegPresets[Config.captureFormat],
                    Config.captureMusicPath
                );

                break;
            default:
                // PNG and the three video formats are the only supported ones; anything else makes
                // Start throw.
                throw new InvalidEnumArgumentException("Unsuported capture format " + Config.captureFormat);
        }
    }

    private void OnApplicationQuit()
    {
        // FFmpegOut.FFmpegPipe doesn't close the ffmpeg process when the process is killed...
        // (OnDestroy is apparently not called)
        // This leaves zombie ffmpeg processes on the machine. 
        if (this._writer != null)
        {
            // Closing here finishes the video and runs the audio merge. The field is then cleared
            // so a later call does nothing.
            this._writer.Close();
            this._writer = null;
        }
    }

    private IEnumerator TakeScreenShots()
    {
        Debug.LogFormat("Start taking screenshots (FPS: {0:F2}, Res:{1}, Mode: {2}", 
            Config.captureFPS, Config.captureRes, Config.renderMode);
        var waitForFrame = new WaitForEndOfFrame();
        var frameNo = 0;
        // Config.capture is read again on every pass, so turning it off ends the loop after the
        // current wait.
        while (ShouldTakeScreenshots)
        {
            yield return waitForFrame;
            if(_render == null) 
            {
                Debug.LogWarning("no renderer set");
                // Frames with no renderer are skipped without stepping time or advancing frameNo.
                continue;
            }
            var prevRenderTexture = RenderTexture.active;
            RenderTexture.active = this._renderTexture;
            // Clearing to green makes any pixel the renderer doesn't draw show up in the output.
            GL.Clear(true, true, Color.green);
            _render(this._renderTexture);
            // Active is set again because the render call may change it, and ReadPixels reads from
            // the active texture.
            RenderTexture.active = this._renderTexture;
            this._screenshotTexture.ReadPixels(new Rect(0, 0, _renderTexture.width, _renderTexture.height), 0, 0);
            this._screenshotTexture.Apply();
            // The previous active texture is restored so other rendering in this frame is not
            // redirected.
            RenderTexture.active = prevRenderTexture;
            
            // The time is read before StepTime, so frame 0 carries the starting time.
            _writer.Write(this._screenshotTexture, TimeController.Time, frameNo);
            frameNo++;
            TimeController.StepTime();
        }
    }

    private void _renderWithCamera(Camera mainCamera, RenderTexture targetTexture)
    {
        // render from main camera
        var cameraTargetBefore = mainCamera.targetTexture;
        mainCamera.targetTexture = targetTexture;
        mainCamera.Render();
        // The camera's own target is restored so its normal rendering is unchanged after the
        // capture.
        mainCamera.targetTexture = cameraTargetBefore;
    }
    
    /// <summary>
    /// Supplies the timestamp in seconds passed to the writer, and is advanced once per captured
    /// frame.
    /// </summary>
    public interface ITimeController
    {
        double Time { get; }
        void StepTime();
    }

    private interface IWriter
    {
        void Write(Texture2D texture, double seconds, int frameNo);
        void Close();
    }

    private class PNGWriter : IWriter
    {
        private readonly string _path;
        private readonly string _baseName;

        public PNGWriter(string path, string baseName)
        {
            _path = path;
            _baseName = baseName;
        }

        /// <summary>
        /// The name is the base name, a five-digit frame number, then minutes, seconds and
        /// milliseconds. For example, frame 12 at 75.25 s with base cap gives
        /// cap00012-01-15-250.png.
        /// </summary>
        public void Write(Texture2D texture, double seconds, int frameNo)
        {
            var textureBytes = texture.EncodeToPNG();
            var fileName = string.Format("{0}{1:D5}-{2:D2}-{3:D2}-{4:D3}.png",
                _baseName, frameNo,
                (int) (seconds / 60),
                ((int) seconds) % 60,
                ((int) (seconds * 1000)) % 1000);
            var path = Path.Combine(_path, fileName);
            File.WriteAllBytes(path, textureBytes);
        }

        public void Close()
        {
        }
    }

    private class FFMPEGWriter : IWriter
    {
        private readonly FFmpegPipe _pipe;
        private readonly string _audioFilename;

        /// <summary>
        /// The smallest and largest frame times seen, which define the audio window cut in Close.
        /// The extreme starting values let the first Write set both.
        /// </summary>
        private double _firstFrameSeconds = double.MaxValue;
        private double _lastFrameSeconds = double.MinValue;

        public FFMPEGWriter(string outputFilename, int width, int height, float framerate, FFmpegPipe.Preset preset,
            string audioFilename)
        {
            height = -height;
            this._pipe = new FFmpegPipe(outputFilename, width, height, framerate, FFmpegPipe.PixelFormat.RGB24, preset);
            this._audioFilename = audioFilename;
        }

        public void Write(Texture2D texture, double seconds, int frameNo)
        {
            this._firstFrameSeconds = Math.Min(this._firstFrameSeconds, seconds);
            this._lastFrameSeconds = Math.Max(this._lastFrameSeconds, seconds);
            // The raw RGB24 bytes go straight to the pipe; the timestamp only feeds the audio
            // window.
            this._pipe.Write(texture.GetRawTextureData());
        }

        public void Close()
        {
            // The pipe is closed first so the video file is complete before ffmpeg reads it.
            this._pipe.Close();
            if (this._audioFilename != null)
            {
                // add audio file
                var args = string.Empty;
                args += " -y -v 0";
                args += string.Format(" -i \"{0}\"", this._pipe.Filename);
                // en-us formatting keeps a dot as the decimal separator. Frames from 2.0 to 12.5 s
                // give -ss 2.00 -t 10.50, which cuts that span from the audio.
                args += string.Format(new CultureInfo("en-us"),
                    " -ss {0:F2} -t {1:F2} -i \"{2}\"",
                    this._firstFrameSeconds,
                    this._lastFrameSeconds - this._firstFrameSeconds,
                    this._audioFilename);
                // Video comes from the first input and audio from the second, and the video stream
                // is copied without re-encoding.
                args += " -map 0:v -map 1:a";
                args += " -vcodec copy";
                // ffmpeg doesn't support inplace, generate in temp dir and move file later
                var tempFile = Path.GetTempPath() + Guid.NewGuid() + FFmpegPipe.GetSuffix(this._pipe.UsedPreset);
                args += " \"" + tempFile + "\"";
                ProcessExecutor.exec(FFmpegConfig.BinaryPath, args);
                // When ffmpeg failed and made no temp file, the capture is kept without audio.
                if (!File.Exists(tempFile))
                {
                    return;
                }
                // On success the muxed file replaces the original video under the same name.
                File.Delete(this._pipe.Filename);
                File.Move(tempFile, this._pipe.Filename);
            }
        }
    }
}
