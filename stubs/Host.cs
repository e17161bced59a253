// Stand-in for the editor running a script: builds a project, calls the script's EntryPoint.FromVegas, prints the timeline.
using ScriptPortal.Vegas;
using System;
using System.Linq;
using System.Reflection;

public static class Host
{
    public static Vegas Build(params long[] lengths)
    {
        Vegas vegas = new();
        vegas.Transitions.AddRange([new("Crossfade", "Smooth", "Sharp"), new("Push", "Left"), new("Flash"), new("Iris", "Circle")]);
        vegas.Project.Tracks.Add(new VideoTrack());
        long end = 0; // selected events laid end to end
        vegas.Project.Tracks[0].Events.AddRange(lengths.Select(n => new VideoEvent { Start = Timecode.FromFrames((end += n) - n), Length = Timecode.FromFrames(n), Selected = true }));
        return vegas;
    }
    [STAThread]
    private static void Main(string[] args)
    {
        Vegas vegas = Build(args.Length > 1 ? args.Skip(1).Select(long.Parse).ToArray() : [120, 90, 150, 100]);
        object script = Assembly.LoadFrom(args[0]).CreateInstance("EntryPoint");
        script.GetType().GetMethod("FromVegas").Invoke(script, [vegas]);
        foreach (Track track in vegas.Project.Tracks)
        {
            Console.WriteLine(track.GetType().Name);
            foreach (TrackEvent e in track.Events)
            {
                Effect t = e.FadeIn.Transition;
                Console.WriteLine($"  start {e.Start.FrameCount}, length {e.Length.FrameCount}, fade in {e.FadeIn.Length.FrameCount}{(t == null ? "" : $" ({t.PlugIn.Name}: {t.Preset})")}, fade out {e.FadeOut.Length.FrameCount}{(e.ActiveTake == null ? "" : ", file " + e.ActiveTake.Media.FilePath)}");
            }
        }
    }
}
