/*
 * Each frame, adds the position offset to the bound transform's local position, scaled by the clip
 * weight, and slerps its rotation toward the fixed Euler rotation by that weight. For example,
 * weight 0.5 with position (2,0,0) adds 1 on x. Non-Transform bindings are ignored.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Klak.Timeline {

[System.Serializable] public class ConstantMotionPlayable : PlayableBehaviour
{
    #region Editable properties

    public Vector3 position = Vector3.zero;
    public Vector3 rotation = Vector3.zero;

    #endregion

    #region PlayableBehaviour implementation

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var xform = playerData as Transform;
        if (xform == null) return;

        xform.localPosition += position * info.weight;
        xform.localRotation = Quaternion.Slerp(
            xform.localRotation, Quaternion.Euler(rotation), info.weight
        );
    }

    #endregion
}

} // namespace Klak.Timeline
