/*
 * Simulates a dot tunnel. update steps a private frame counter up to frames. Each step computes a
 * new ring centre from the sinit/cosit wobble, shifts the ring history down one slot, and gives
 * the newest ring a brightness from the frame and the start/end window. dots walks rings 80 down
 * to 4, placing 64 points around each at radii from sade.
 */
using System;
using System.Collections.Generic;

public class TunneliImpl {
	public const int MAXDOTS = 6528;

	public int veke;
	public int startFrame;
	public int frames;

	int y;

	const float TRIG_MAX_RATIO = 65535f;
	const float TRIG_MAX_ANGLE = 65536f;

	int frame;
	rengas[] putki = new rengas[102];
	int[] sade = new int[102];

	public struct Dot
	{
		public double x;
		public double y;
		public int z;
		public int c;
	};

	struct rengas
	{
		public double x;
		public double y;
		public int c;
	};

	/// <summary>
	/// There are 65536 angle units per turn, and results are scaled to ±65535; for example,
	/// sin_lookup(16384) = 65535.
	/// </summary>
	static double sin_lookup(double angle) { return Math.Sin(angle * 2 * Math.PI / TRIG_MAX_ANGLE) * TRIG_MAX_RATIO; }
	static double cos_lookup(double angle) { return Math.Cos(angle * 2 * Math.PI / TRIG_MAX_ANGLE) * TRIG_MAX_RATIO; }

	/// <summary>
	/// Sine whose amplitude grows with its input: f4k × 256 is the angle and f4k × 3/128, up to
	/// about 96, is the gain. Callers mask the argument, so it stays non-negative.
	/// </summary>
	static float sinit(int f4k) {
		f4k %= 4096;
		return (float)sin_lookup(f4k * 32768f / 128f) * (f4k * 3f / 128f) / TRIG_MAX_RATIO;
	}

	static float cosit(int f2k) {
		f2k %= 2048;
		return (float)cos_lookup(f2k * 32768f / 128f) * (f2k * 4f / 64f) / TRIG_MAX_RATIO;
	}

	static Dot pcalc(int depth138, int angle64, int f) {
		int radius = depth138 + 10;
		int phase = (f + depth138) * 100;
		return new Dot {
			x = sin_lookup(phase + angle64 * TRIG_MAX_ANGLE / 64f) * radius / 70092d,
			y = cos_lookup(phase + angle64 * TRIG_MAX_ANGLE / 64f) * radius / 70092d,
			z = 138 - depth138
		};
	}

	public void init_effect () {
		for (int a = 0; a < 100; a++) {
			// Radius falls with ring index: a = 4 gives 16384/123 = 133, and a = 80 gives
			// 16384/655 = 25. pcalc turns these into z = 5 and z = 113.
			sade[a] = 16384 / (a * 7 + 95);
		}
	}

	public void update () {
		while (frame < frames) {
			putki[100].x = 0.55f * (cosit(frame & 2047) - sinit(frame * 3 & 4095));
			putki[100].y = 0.85f * (sinit(frame * 2 & 4095) - cosit(frame & 2047) + sinit(y & 4095));

			for (int a = 0; a < 100; a++) {
				// Slot 100 holds the newly computed centre; shifting copies it into slot 99, so
				// slot 99 is the newest ring.
				putki[a] = putki[a + 1];
			}

			// Frames 8–15 of every 16 get 255 and frames 0–7 get 128, so the rings pulse in bands.
			if ((frame & 15) > 7) {
				putki[99].c = 255;
			} else {
				putki[99].c = 128;
			}

			if (frame <= startFrame || frame >= veke) {
				putki[99].c = 0;
			}

			frame++;
		}
	}

	public IEnumerable<Dot> dots () {
		// Works from far to near: 77 rings × 64 points. Offsets are taken relative to ring 5,
		// which keeps that ring at the centre.
		for (int x = 80; x >= 4; x--) {
			double bx = putki[x].x - putki[5].x;
			double by = putki[x].y - putki[5].y;
			int br = sade[x];
			int bbc = putki[x].c;

			for (int i = 0; i < 64; i++) {
				var dot = pcalc(br, i, frames);
				dot.c = bbc;
				dot.x += bx;
				dot.y += by;
				yield return dot;
			}
		}
	}
}
