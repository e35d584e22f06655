/*
 * Adds a sine sway to the Transform the track is bound to, on top of its current local position
 * and rotation, on each frame the clip plays. The sway follows clip time and shrinks with the
 * blend weight.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Klak.Timeline {

[System.Serializable] public class CyclicMotionPlayable : PlayableBehaviour
{
    #region Editable properties

    public Vector3 positionAmount = Vector3.one * 0.1f;
    public Vector3 rotationAmount = Vector3.one * 3.0f;
    public float frequency = 1.0f;

    #endregion

    #region PlayableBehaviour implementation

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var xform = playerData as Transform;
        if (xform == null) return;

        // One sine cycle every 1 / frequency seconds of clip time, scaled by the blend weight.
        var t = (float)playable.GetTime();
        // At frequency 1 and t = 0.25, s = sin(π/2) × weight = weight, which applies the full
        // amounts.
        var s = Mathf.Sin(t * frequency * Mathf.PI * 2) * info.weight;

        xform.localPosition += positionAmount * s;
        xform.localRotation = Quaternion.Euler(rotationAmount * s) * xform.localRotation;
    }

    #endregion
}

} // namespace Klak.Timeline
