/*
 * Timeline track bound to a Transform that accepts the four procedural motion clip types. Its
 * mixer is a ProceduralMotionMixer created with one input per clip.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Klak.Timeline {

// Track definition
[TrackColor(0.4f, 0.4f, 0.4f)]
[TrackClipType(typeof(BrownianMotion))]
[TrackClipType(typeof(ConstantMotion))]
[TrackClipType(typeof(CyclicMotion))]
[TrackClipType(typeof(JitterMotion))]
[TrackBindingType(typeof(Transform))]
public class ProceduralMotionTrack : TrackAsset
{
    #region TrackAsset implementation

    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<ProceduralMotionMixer>.Create(graph, inputCount);
    }

    #endregion

    #region Custom property setter

    /// <summary>
    /// Registers the bound object's local position and rotation channels with the collector, so
    /// Timeline can restore them once preview ends. Rotation is stored as a quaternion, so all four
    /// components are listed.
    /// </summary>
    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        var xform = director.GetGenericBinding(this) as Transform;
        if (xform == null) return; // No valid binding

        var go = xform.gameObject;

        driver.AddFromName<Transform>(go, "m_LocalPosition.x");
        driver.AddFromName<Transform>(go, "m_LocalPosition.y");
        driver.AddFromName<Transform>(go, "m_LocalPosition.z");

        driver.AddFromName<Transform>(go, "m_LocalRotation.x");
        driver.AddFromName<Transform>(go, "m_LocalRotation.y");
        driver.AddFromName<Transform>(go, "m_LocalRotation.z");
        driver.AddFromName<Transform>(go, "m_LocalRotation.w");
    }

    #endregion
}

} // namespace Klak.Timeline
