using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Klak.Timeline {

/// <summary>
/// Clip asset for BrownianMotionPlayable. The caps allow extrapolation past the clip ends and
/// crossfading through info.weight.
/// </summary>
[System.Serializable] public class BrownianMotion : PlayableAsset, ITimelineClipAsset
{
    #region Editable properties

    public BrownianMotionPlayable template = new BrownianMotionPlayable();

    #endregion

    #region ITimelineClipAsset implementation

    public ClipCaps clipCaps {
        get { return ClipCaps.Extrapolation | ClipCaps.Blending; }
    }

    #endregion

    #region PlayableAsset implementation

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        return ScriptPlayable<BrownianMotionPlayable>.Create(graph, template);
    }

    #endregion
}

} // namespace Klak.Timeline
