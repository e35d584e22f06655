// Replacement for FFmpegOut: pipes raw frames into Debian's ffmpeg program.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace FFmpegOut
{
    public static class FFmpegConfig
    {
        public static string BinaryPath = "ffmpeg";

        /// <summary>
        /// True when BinaryPath -version runs and succeeds.
        /// </summary>
        public static bool CheckAvailable
        {
            get
            {
                try
                {
                    var p = Process.Start(new ProcessStartInfo(BinaryPath, "-version") { RedirectStandardOutput = true });
                    p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
                catch (Win32Exception)
                {
                    return false;
                }
            }
        }
    }

    public class FFmpegPipe
    {
        public enum Preset { H264Default, H264Lossless420, VP8Default }
        public enum PixelFormat { RGB24 }

        readonly Process _process;
        public string Filename { get; private set; }
        public Preset UsedPreset { get; private set; }

        public static string GetSuffix(Preset preset) { return preset == Preset.VP8Default ? ".webm" : ".mp4"; }

        static string Options(Preset preset)
        {
            switch (preset)
            {
                case Preset.H264Default: return "-c:v libx264 -pix_fmt yuv420p";
                case Preset.H264Lossless420: return "-c:v libx264 -crf 0 -pix_fmt yuv420p";
                default: return "-c:v libvpx -pix_fmt yuv420p";
            }
        }

        /// <summary>
        /// Starts ffmpeg reading frames of width x |height| on its standard input; a negative
        /// height means the rows come bottom-up, so the picture is flipped.
        /// </summary>
        public FFmpegPipe(string name, int width, int height, float framerate, PixelFormat pixelFormat, Preset preset)
        {
            Filename = name + GetSuffix(preset);
            UsedPreset = preset;
            var args = string.Format(CultureInfo.InvariantCulture,
                "-y -v error -f rawvideo -pixel_format rgb24 -video_size {0}x{1} -framerate {2} -i - {3}{4} \"{5}\"",
                width, Math.Abs(height), framerate, height < 0 ? "-vf vflip " : "", Options(preset), Filename);
            _process = Process.Start(new ProcessStartInfo(FFmpegConfig.BinaryPath, args) { RedirectStandardInput = true });
        }

        public void Write(byte[] data) { _process.StandardInput.BaseStream.Write(data, 0, data.Length); }

        /// <summary>
        /// Ends the input and waits for ffmpeg to finish the file.
        /// </summary>
        public void Close()
        {
            _process.StandardInput.Close();
            _process.WaitForExit();
        }
    }
}
