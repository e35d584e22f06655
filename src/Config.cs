/*
 * Reads the program's command-line options into static fields; the static constructor calls Load
 * with the process's arguments on first use of Config. Load first resets every field, and
 * FFmpegConfig.BinaryPath, to its default. It then walks the arguments: the three flags just set a
 * bool, options that take a value read the next argument through Parse and skip it, and anything
 * else is passed over. Parse turns a failed TryParse-shaped delegate into a logged error that
 * keeps the field's current value.
 */
using System;
using FFmpegOut;
using UnityEngine;

/// <summary>
/// Settings read from the command line. Arguments not listed here are the player's own and are
/// passed over; a value that does not parse is logged and the default stays.
/// </summary>
public static class Config
{
	public enum RenderMode { Render2D, RenderPerspective, RenderQuilt, RenderLenticular }
	public enum CaptureFormat { CapturePNG, CaptureH264Default, CaptureH264Lossless420, CaptureVP8Default }

	public static RenderMode renderMode;
	public static bool capture;
	public static bool captureKeep;
	public static CaptureFormat captureFormat;
	public static Vector2Int captureRes;
	public static string captureName;
	public static int captureFPS;
	public static string captureMusicPath;
	public static bool statisticsEnabled;
	public static string statisticsSummaryFileName;
	public static string statisticsCsvFileName;

	/// <summary>
	/// This delegate is shaped like int.TryParse, so that method can be passed straight to Parse.
	/// </summary>
	delegate bool TryParse<T> (string value, out T result);

	static Config () {
		Load (Environment.GetCommandLineArgs ());
	}

	public static void Load (string[] args) {
		renderMode = RenderMode.RenderLenticular;
		capture = captureKeep = statisticsEnabled = false;
		captureFormat = CaptureFormat.CapturePNG;
		captureRes = new Vector2Int (1920, 1080);
		captureName = "";
		captureFPS = 60;
		captureMusicPath = statisticsSummaryFileName = statisticsCsvFileName = null;
		FFmpegConfig.BinaryPath = "ffmpeg";

		TryParse<string> text = (string v, out string r) => { r = v; return true; };
		for (int i = 0; i < args.Length; i++) {
			var option = args [i];
			// The value is null when the option is the last argument, and Parse reports that as a
			// failure.
			var value = i + 1 < args.Length ? args [i + 1] : null;
			switch (option) {
			case "-capture":
				capture = true;
				continue;
			case "-capture-keep":
				captureKeep = true;
				continue;
			case "-statistics":
				statisticsEnabled = true;
				continue;
			case "-render-mode":
				// The value is prefixed before Enum.TryParse sees it, so "-render-mode Quilt"
				// parses "RenderQuilt".
				renderMode = Parse (option, value, (string v, out RenderMode r) => Enum.TryParse ("Render" + v, out r), renderMode);
				break;
			case "-capture-format":
				captureFormat = Parse (option, value, (string v, out CaptureFormat r) => Enum.TryParse ("Capture" + v, out r), captureFormat);
				break;
			case "-capture-res":
				captureRes = Parse (option, value, ParseRes, captureRes);
				break;
			case "-capture-fps":
				captureFPS = Parse (option, value, int.TryParse, captureFPS);
				break;
			case "-capture-name":
				captureName = Parse (option, value, text, captureName);
				break;
			case "-capture-music":
				captureMusicPath = Parse (option, value, text, captureMusicPath);
				break;
			case "-statistics-summary":
				statisticsSummaryFileName = Parse (option, value, text, statisticsSummaryFileName);
				break;
			case "-statistics-csv":
				statisticsCsvFileName = Parse (option, value, text, statisticsCsvFileName);
				break;
			case "-ffmpeg-path":
				FFmpegConfig.BinaryPath = Parse (option, value, text, FFmpegConfig.BinaryPath);
				break;
			default:
				// An unknown argument is skipped on its own, so the argument after it is read as
				// an option on the next pass.
				continue;
			}
			// Every option that takes a value reaches this line through break, even when parsing
			// failed, so its value is consumed either way.
			i++;
		}
	}

	static T Parse<T> (string option, string value, TryParse<T> tryParse, T current) {
		T result;
		if (value != null && tryParse (value, out result)) {
			return result;
		}
		Debug.LogErrorFormat ("cannot parse {0} {1}, keeping {2}", option, value, current);
		return current;
	}

	/// <summary>
	/// "1280x720" gives width 1280 and height 720.
	/// </summary>
	static bool ParseRes (string value, out Vector2Int res) {
		// Only one 'x' is accepted. "1280x720x2" has three parts and fails, leaving res at (0, 0).
		var parts = value.Split ('x');
		int width = 0, height = 0;
		res = new Vector2Int ();
		if (parts.Length != 2 || !int.TryParse (parts [0], out width) || !int.TryParse (parts [1], out height)) {
			return false;
		}
		res = new Vector2Int (width, height);
		return true;
	}
}
