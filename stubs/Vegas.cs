// Stand-in for the video editor's scripting API: only the members that the script and the host call, in memory.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScriptPortal.Vegas;

public sealed class Vegas { public readonly Project Project = new(); public readonly PlugInNode Transitions = new("Transitions"); }
public sealed class Project
{
    public readonly List<Track> Tracks = new();
    public AudioTrack AddAudioTrack() { AudioTrack track = new(); Tracks.Add(track); return track; }
}
// A folder node holds plug-ins; a plug-in holds its presets.
public sealed class PlugInNode(string name, params string[] presets) : List<PlugInNode>
{
    public readonly string Name = name;
    public readonly List<EffectPreset> Presets = presets.Select(p => new EffectPreset { Name = p }).ToList();
}
public sealed class EffectPreset { public string Name; }
public sealed class Effect(PlugInNode plugIn) { public readonly PlugInNode PlugIn = plugIn; public string Preset; }
public sealed class Timecode
{
    public readonly long FrameCount;
    private Timecode(long frames) => FrameCount = frames;
    public static Timecode FromFrames(long frames) => new(frames);
    public static Timecode operator +(Timecode a, Timecode b) => FromFrames(a.FrameCount + b.FrameCount);
    public static Timecode operator -(Timecode a, Timecode b) => FromFrames(a.FrameCount - b.FrameCount);
}
public sealed class Fade { public Timecode Length = Timecode.FromFrames(0); public Effect Transition; }
public abstract class TrackEvent
{
    public Timecode Start, Length;
    public bool Selected;
    public readonly Fade FadeIn = new(), FadeOut = new();
    public Take ActiveTake;
    public Timecode End => Start + Length;
    public Take AddTake(MediaStream stream) => ActiveTake = new() { Media = stream.Media };
}
public sealed class VideoEvent : TrackEvent { }
public sealed class AudioEvent : TrackEvent { }
public abstract class Track { public readonly List<TrackEvent> Events = new(); }
public sealed class VideoTrack : Track { }
public sealed class AudioTrack : Track
{
    public AudioEvent AddAudioEvent(Timecode start, Timecode length) { AudioEvent e = new() { Start = start, Length = length }; Events.Add(e); return e; }
}
public sealed class Media
{
    public readonly string FilePath;
    // The editor refuses a file it cannot open.
    public Media(string path) { if (!File.Exists(path)) throw new FileNotFoundException(path); FilePath = path; }
    /// <summary>
    /// Here the index is ignored and every call returns a new stream of this media; the editor's
    /// API returns the audio stream at that index.
    /// </summary>
    public MediaStream GetAudioStreamByIndex(int index) => new() { Media = this };
}
public sealed class MediaStream { public Media Media; }
public sealed class Take { public Media Media; }
