// Stand-in for Unity's Playables and Timeline: a PlayableDirector that plays a TimelineAsset by
// running each root track's mixer, then the clips under the current time, on the track's binding.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
    }

    public struct FrameData
    {
        public float weight { get; internal set; }
    }

    public class Playable
    {
        internal PlayableBehaviour behaviour;
        internal double time;
        public double GetTime() { return time; }
    }

    public class ScriptPlayable<T> : Playable where T : PlayableBehaviour, new()
    {
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return new ScriptPlayable<T> { behaviour = new T() };
        }

        /// <summary>
        /// The playable gets a copy of the template.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            return new ScriptPlayable<T> { behaviour = (T)template.MemberwiseCopy() };
        }
    }

    public abstract class PlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }

        internal object MemberwiseCopy() { return MemberwiseClone(); }
    }

    public class PlayableAsset : ScriptableObject
    {
        public virtual Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return null; }
    }

    public enum DirectorUpdateMode { GameTime, Manual }

    public class PlayableDirector : Behaviour
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        bool playing;
        public PlayableAsset playableAsset;
        public DirectorUpdateMode timeUpdateMode;
        public double time;
        public double duration { get { var timeline = playableAsset as TimelineAsset; return timeline == null ? 0 : timeline.duration; } }

        public void Play() { playing = true; }
        public Object GetGenericBinding(Object key) { Object value; return bindings.TryGetValue(key, out value) ? value : null; }
        public void SetGenericBinding(Object key, Object value) { bindings[key] = value; }

        /// <summary>
        /// In GameTime a playing director advances by Time.deltaTime and holds at its duration.
        /// </summary>
        void Update()
        {
            if (!playing || timeUpdateMode != DirectorUpdateMode.GameTime) return;
            time = Math.Min(time + Time.deltaTime, duration);
            Evaluate();
        }

        /// <summary>
        /// For each root track, its mixer first, then each clip with start &lt;= time &lt; end at
        /// clip time time - start + clipIn, with weight 1 and the track's binding.
        /// </summary>
        public void Evaluate()
        {
            var timeline = playableAsset as TimelineAsset;
            if (timeline == null) return;
            var graph = new PlayableGraph();
            var info = new FrameData { weight = 1 };
            foreach (var track in timeline.GetRootTracks())
            {
                var binding = GetGenericBinding(track);
                var mixer = track.CreatePlayable(graph, gameObject);
                if (mixer != null) mixer.behaviour.ProcessFrame(mixer, info, binding);
                foreach (var clip in track.GetClips().Where(c => c.start <= time && time < c.end))
                {
                    var asset = clip.asset as PlayableAsset;
                    var playable = asset == null ? null : asset.CreatePlayable(graph, gameObject);
                    if (playable == null) continue;
                    playable.time = time - clip.start + clip.clipIn;
                    playable.behaviour.ProcessFrame(playable, info, binding);
                }
            }
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    [Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public interface IPropertyCollector
    {
        void AddFromName<T>(GameObject obj, string propertyName) where T : Component;
    }

    public class TimelineClip
    {
        public double start, duration, clipIn;
        public Object asset;
        public double end { get { return start + duration; } }
    }

    public class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> clips = new List<TimelineClip>();
        public IEnumerable<TimelineClip> GetClips() { return clips; }

        /// <summary>
        /// A new clip starts where the last one ends and lasts five seconds.
        /// </summary>
        public TimelineClip CreateDefaultClip()
        {
            var clip = new TimelineClip { start = clips.Count == 0 ? 0 : clips.Max(c => c.end), duration = 5 };
            clips.Add(clip);
            return clip;
        }

        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            var clip = CreateDefaultClip();
            clip.asset = new T();
            return clip;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) { return null; }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) { return CreateTrackMixer(graph, go, clips.Count); }

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
        }
    }

    public class AudioTrack : TrackAsset
    {
    }

    public class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> tracks = new List<TrackAsset>();
        public double duration { get { return tracks.SelectMany(t => t.GetClips()).Select(c => c.end).DefaultIfEmpty(0).Max(); } }
        public IEnumerable<TrackAsset> GetRootTracks() { return tracks; }

        public T CreateTrack<T>(string name) where T : TrackAsset, new()
        {
            var track = new T { name = name };
            tracks.Add(track);
            return track;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public TrackBindingTypeAttribute(Type type) { this.type = type; }
    }
}
