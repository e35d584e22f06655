/*
 * Locates the first audio clip on a PlayableDirector's timeline and works out which audio time
 * lines up with timeline zero. Each lookup step logs a warning and returns null when the asset,
 * the audio track or the clip is missing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public static class PlayableDirectorAudioExtensions
{
    public static AudioTrack GetAudioTrack(this PlayableDirector director)
    {
        var timeline = director.playableAsset as TimelineAsset;
        if (timeline == null)
        {
            Debug.LogWarning("couldn't find timeline asset");
            return null;
        }

        // Only root tracks are searched, and the first audio track found is used.
        var audio = timeline.GetRootTracks().FirstOrDefault(x => x is AudioTrack) as AudioTrack;
        if (audio == null)
        {
            Debug.LogWarning("coundn't find audio track");
            return null;
        }

        return audio;
    }

    public static TimelineClip GetSyncClip(this AudioTrack at)
    {
        var clip = at.GetClips().FirstOrDefault();
        if (clip == null)
        {
            Debug.LogWarning("cound't find audio clip");
            return null;
        }

        return clip;
    }

    public static double GetAbsoluteStartTime(this TimelineClip clip)
    {
        // Gives the audio time that coincides with timeline time zero. For example, a clip
        // starting at 5 s with clipIn 2 s gives -3.
        return clip.clipIn - clip.start;
    }

    public static TimelineClip GetSyncClip(this PlayableDirector director)
    {
        var audio = director.GetAudioTrack();
        if (audio == null)
        {
            return null;
        }
        return audio.GetSyncClip();
    }
}
