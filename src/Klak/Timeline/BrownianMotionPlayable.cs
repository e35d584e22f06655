using UnityEngine;
using UnityEngine.Playables;

namespace Klak.Timeline {

[System.Serializable] public class BrownianMotionPlayable : PlayableBehaviour
{
    #region Editable properties

    public int randomSeed;
    public Vector3 positionAmount = Vector3.one * 0.1f;
    public Vector3 rotationAmount = Vector3.one * 3.0f;
    public float frequency = 0.2f;
    public int octaves = 2;

    #endregion

    #region PlayableBehaviour implementation

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var xform = playerData as Transform;
        if (xform == null) return;

        // The noise depends only on clip time and randomSeed, so scrubbing gives the same pose.
        var t = (float)playable.GetTime() * frequency;
        var hash = new Klak.Math.XXHash(randomSeed);

        var lp = new Vector3(Fbm(hash, t, 0), Fbm(hash, t, 1), Fbm(hash, t, 2));
        var lr = new Vector3(Fbm(hash, t, 3), Fbm(hash, t, 4), Fbm(hash, t, 5));

        lp = Vector3.Scale(lp, positionAmount) * info.weight;
        lr = Vector3.Scale(lr, rotationAmount) * info.weight;

        xform.localPosition += lp;
        xform.localRotation = Quaternion.Euler(lr) * xform.localRotation;
    }

    #endregion

    #region Noise functions

    // Fractal sum of value noise: each octave has twice the frequency and half the amplitude, so
    // the sum stays within -1..1.
    float Fbm(Klak.Math.XXHash hash, float x, int axis)
    {
        var sum = 0.0f;
        var amplitude = 0.5f;
        for (var i = 0; i < octaves; i++)
        {
            sum += Noise(hash, x, axis * 16 + i) * amplitude;
            x *= 2;
            amplitude *= 0.5f;
        }
        return sum;
    }

    // Value noise in -1..1: random values at whole x, blended with a smoothstep between them.
    static float Noise(Klak.Math.XXHash hash, float x, int channel)
    {
        var i = Mathf.FloorToInt(x);
        var f = x - i;
        var u = f * f * (3 - 2 * f);
        var a = hash.Value01((i << 7) + channel);
        var b = hash.Value01(((i + 1) << 7) + channel);
        return Mathf.Lerp(a, b, u) * 2 - 1;
    }

    #endregion
}

} // namespace Klak.Timeline
