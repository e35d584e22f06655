/*
 * Timeline clip asset that allows extrapolation and blending. When the graph is built, it creates
 * a ConstantMotionPlayable script playable from its serialized template, whose position and
 * rotation values then act on the bound transform.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Klak.Timeline {

[System.Serializable] public class ConstantMotion : PlayableAsset, ITimelineClipAsset
{
    #region Editable properties

    public ConstantMotionPlayable template = new ConstantMotionPlayable();

    #endregion

    #region ITimelineClipAsset implementation

    public ClipCaps clipCaps {
        get { return ClipCaps.Extrapolation | ClipCaps.Blending; }
    }

    #endregion

    #region PlayableAsset implementation

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        return ScriptPlayable<ConstantMotionPlayable>.Create(graph, template);
    }

    #endregion
}

} // namespace Klak.Timeline
