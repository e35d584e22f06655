/*
 * Timeline clip asset that allows extrapolation and blending. When the graph is built, it creates
 * a JitterMotionPlayable script playable from its serialized template, so the seed and amounts
 * reach the motion behaviour.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Klak.Timeline {

[System.Serializable] public class JitterMotion : PlayableAsset, ITimelineClipAsset
{
    #region Editable properties

    public JitterMotionPlayable template = new JitterMotionPlayable();

    #endregion

    #region ITimelineClipAsset implementation

    public ClipCaps clipCaps {
        get { return ClipCaps.Extrapolation | ClipCaps.Blending; }
    }

    #endregion

    #region PlayableAsset implementation

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        return ScriptPlayable<JitterMotionPlayable>.Create(graph, template);
    }

    #endregion
}

} // namespace Klak.Timeline
