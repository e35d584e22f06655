/*
 * Track mixer that, each frame, sets the bound transform's local position to zero and its rotation
 * to identity, which gives the clips' additive changes a fixed base. It does nothing without a
 * Transform binding.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Klak.Timeline {

// Mixer definition
[System.Serializable] public class ProceduralMotionMixer : PlayableBehaviour
{
    #region PlayableBehaviour implementation

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var xform = playerData as Transform;
        if (xform == null) return;

        xform.localPosition = Vector3.zero;
        xform.localRotation = Quaternion.identity;
    }

    #endregion
}

} // namespace Klak.Timeline
