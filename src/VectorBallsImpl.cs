/*
 * Integer vector-balls simulation. setup_dots shuffles a respawn order and places every dot at one
 * point far above the floor. update_dots then steps a private counter up to _frame. Before frame
 * 2360, each step respawns one dot with a pattern chosen by frame range. Every step updates the
 * rotation and applies gravity and a damped floor bounce to all dots.
 */
using System;

/// <summary>
///  Vector balls demo effect, written in Unity C#.
/// </summary>
public class VectorBallsImpl {
	const int RAND_MAX = 2147483647;
	int _rand_seed;

	public const int MAXDOTS = 512;
	public const int BOTTOM = 8000;
	int[] dottaul = new int[MAXDOTS * 2];
	public Dot[] dot = new Dot[MAXDOTS];
	public struct Dot
	{
		public int x;
		public int y;
		public int z;
		public int yadd;
	};

	int dropper;
	int gravitybottom = BOTTOM;
	int gravityd = (1 << 4);
	public int rot;
	int rota = -64;
	int rots;
	int grav;
	int a, b, d, i, j;
	int gravd;
	int f;
	int rotsin;
	int rotcos;

	int gravity; 
	int dotnum;
	
	/// <summary>
	/// LCG masked to 31 bits, so results are non-negative and irand() % n falls in 0..n−1. A new
	/// instance starts from seed 0, so its first value is 12345.
	/// </summary>
	int irand () { return _rand_seed = ((_rand_seed * 1103515245) + 12345) & RAND_MAX; }
	static int sin1024(int deg1024) { return (int)(Math.Sin(deg1024 * 2 * Math.PI / (1 << 10)) * ((1 << 8) - 1)); }
	static int cos1024(int deg1024) { return (int)(Math.Cos(deg1024 * 2 * Math.PI / (1 << 10)) * ((1 << 8) - 1)); }

	public void setup_dots () {
		_local_frame = 0;
		dotnum = MAXDOTS;
		for (a = 0 ; a < dotnum; a++)
			dottaul[a] = a;

		for (a = 0 ; a < 500; a++) {
			b = irand () % dotnum;
			int c = irand () % dotnum;
			d = dottaul[b];
			dottaul[b] = dottaul[c];
			dottaul[c] = d;
		}

		// Pallo lähtee pystystä ylhäältä
		dropper = 22000;

		for (a = 0 ; a < dotnum; a++) {
			// keskitetään pallo nollaan
			dot[a].x = 0;
			// suoraan yläilmoista
			dot[a].y = 2560 - dropper;
			// keskitetään
			dot[a].z = 0;
			// ei nopeutta
			dot[a].yadd = 0;
		}

		// grav becomes the per-step gravity, and gravd = 13 makes each floor hit keep 13/16 of the
		// speed.
		grav = 3;
		gravd = 13;
		gravitybottom = 8105;
		i = -1;

		for (a = 0 ; a < 500; a++) {
			b = irand () % dotnum;
			int c = irand () % dotnum;
			d = dot[b].x;
			dot[b].x = dot[c].x;
			dot[c].x = d;
			d = dot[b].y;
			dot[b].y = dot[c].y;
			dot[c].y = d;
			d = dot[b].z;
			dot[b].z = dot[c].z;
			dot[c].z = d;
		}
	}

	private void _update_gravity(ref Dot dot) {
		// Projects the rotated dot and moves it only when h ≤ 319 and r ≤ 199. For a dot at the
		// origin, c = 9000, h = 160 and r = 524288/9000 + 100 = 158, so it moves.
		int c = (dot.z * rotcos - dot.x * rotsin) / (1 << 16) + 9000;
		int e = (dot.z * rotsin + dot.x * rotcos) / (1 << 8);
		int h = (e + e / 8) / c + 160;
		if (h <= 319) {
			int r = ((1 << 19) / c) + 100;
			if (r <= 199) {
				dot.yadd += gravity;
				int s = dot.y + dot.yadd;
				if (s >= gravitybottom) {
					// Reverses and damps the speed, then applies the bounce at once; for example,
					// yadd 160 with gravityd 13 becomes −130.
					dot.yadd = -dot.yadd * gravityd / (1 << 4);
					s += dot.yadd;
				}
				dot.y = s;
			}
		}
	}

	////////////////////
	/// デモ固有の変数
	///
	int _local_frame;
	public int _frame;
	public void update_dots () {

		while (_local_frame < _frame)
		{
			_local_frame++;
			if (_local_frame == 500) f = 0;

			// Takes the next dot in the shuffled order, wrapping after 512.
			i = dottaul[j]; j++; j %= dotnum;

			// lahto
			if (_local_frame < 500)
			{
				dot[i].x = sin1024(f * 11) * 40;
				dot[i].y = cos1024(f * 13) * 10 - dropper;
				dot[i].z = sin1024(f * 17) * 40;
				dot[i].yadd = 0;
			}
			else if (_local_frame < 900)
			{
				dot[i].x = cos1024(f * 15) * 55;
				dot[i].y = dropper;
				dot[i].z = sin1024(f * 15) * 55;
				dot[i].yadd = -260;
			}
			else if (_local_frame < 1700)
			{
				a = sin1024(_local_frame & 1023) / 8;
				dot[i].x = cos1024(f * 66) * a;
				dot[i].y = BOTTOM;
				dot[i].z = sin1024(f * 66)* a;
				dot[i].yadd = -300;
			} else if (_local_frame < 2360) {
				dot[i].x = irand () % 32767-16384;
				dot[i].y = BOTTOM - irand () % 32767 / 2;
				dot[i].z = irand () % 32767-16384;
				dot[i].yadd = 0;
				// grav drops by one every 32nd frame after 1900, so 3 reaches 0 at frame 1984.
				if (_local_frame > 1900 && ((_local_frame & 31) == 0) && grav > 0) {
					grav--;
				}
			}

			// Falls by 100 per step from 22000 to 4000, which takes 180 steps.
			if (dropper > 4000) {
				dropper -= 100;
			}
			rotcos = cos1024 (rot) * 64;
			rotsin = sin1024 (rot) * 64;
			rots += 2;

			// Up to frame 1900, rot sways within ±255. After that it spins faster and faster:
			// rota/64 stays −1 for 64 steps, then becomes −2.
			if (_local_frame > 1900)
			{
				rot += rota/64;
				rota--;
			}
			else
			{
				rot = sin1024 (rots);
			}
			f++;

			gravity = grav;
			gravityd = gravd;

			for (i = 0 ; i < dotnum; i++)
			{
				_update_gravity (ref dot[i]);
			}
		}
	}
}
