/*
 * Each frame, hashes the clip time together with the seed into six values and maps each one
 * through 2v − 1. It scales them by the position and rotation amounts and by the clip weight, then
 * adds the offset and prepends the rotation to the bound transform.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Klak.Timeline {

[System.Serializable] public class JitterMotionPlayable : PlayableBehaviour
{
    #region Editable properties

    public int randomSeed;
    public Vector3 positionAmount = Vector3.one * 0.1f;
    public Vector3 rotationAmount = Vector3.one * 3.0f;

    #endregion

    #region PlayableBehaviour implementation

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var xform = playerData as Transform;
        if (xform == null) return;

        var t = (float)playable.GetTime();
        // Local time in microseconds, wrapped below 2^28, is XORed into the seed. The same time
        // therefore always gives the same jitter; for example, t = 1.5 s contributes 1500000.
        var seed = randomSeed ^ (int)((t * 1e+6f) % (1 << 28));

        var hash = new Klak.Math.XXHash(seed);

        var lp = new Vector3(hash.Value01(0), hash.Value01(1), hash.Value01(2));
        var lr = new Vector3(hash.Value01(3), hash.Value01(4), hash.Value01(5));

        lp = Vector3.Scale(lp * 2 - Vector3.one, positionAmount) * info.weight;
        lr = Vector3.Scale(lr * 2 - Vector3.one, rotationAmount) * info.weight;

        xform.localPosition += lp;
        xform.localRotation = Quaternion.Euler(lr) * xform.localRotation;
    }

    #endregion
}

} // namespace Klak.Timeline
