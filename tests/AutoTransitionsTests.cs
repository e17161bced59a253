/*
 * These tests drive the script's dialog against in-memory projects built by Host.Build and check
 * both the dialog's controls and what Apply leaves on the timeline. Clicks and key presses are
 * made by calling the tree view's protected handlers through reflection. Each test first shows the
 * dialog and ticks presets through those handlers. It then either checks tick, expansion and
 * Apply-button state, or presses Apply and reads the events back from the project's tracks.
 */
using ScriptPortal.Vegas;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Host.Build gives plug-ins Crossfade (Smooth, Sharp), Push (Left), Flash (no presets), then Iris.
public class AutoTransitionsTests
{
    // The tree's handlers are protected: call them as a click or a key press does.
    static void Raise(Control tree, string handler, EventArgs e) => tree.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, [e]);
    static void Click(Control tree, TreeNode node) => Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 40, 16));
    static void Space(Control tree) => Raise(tree, "OnKeyDown", new KeyEventArgs(Keys.Space));
    /// <summary>
    /// Shown rather than only constructed, so the form and its tree have window handles before any
    /// handler runs.
    /// </summary>
    static AutoTransitionsDialog Shown(Vegas vegas) { AutoTransitionsDialog dialog = new(vegas); dialog.Show(); return dialog; }

    [Fact]
    public void ClickOrSpaceTicksPresetsAndExpandsCategories()
    {
        using AutoTransitionsDialog dialog = Shown(Host.Build());
        TreeNode crossfade = dialog.Tree.Nodes[0];
        TransitionChoice smooth = (TransitionChoice)crossfade.Nodes[0].Tag;
        Click(dialog.Tree, crossfade);
        // Flash has no presets, so this click ticks nothing; with Crossfade only expanded, Apply
        // stays disabled.
        Click(dialog.Tree, dialog.Tree.Nodes[2]);
        Assert.True(crossfade.IsExpanded && !dialog.Apply.Enabled);
        Click(dialog.Tree, crossfade.Nodes[0]);
        Assert.True(smooth.Checked && dialog.Apply.Enabled);
        // Space acts on the selected node, which the last click made Smooth, and unticks it; with
        // no tick left, Apply disables again.
        Space(dialog.Tree);
        Assert.False(smooth.Checked || dialog.Apply.Enabled);
        // On a category, Space toggles expansion as a click does, collapsing the Crossfade
        // expanded above.
        dialog.Tree.SelectedNode = crossfade;
        Space(dialog.Tree);
        Assert.False(crossfade.IsExpanded || dialog.Apply.Enabled);
    }

    [Fact]
    public void ApplyOverlapsEachSelectedPairWithATickedPresetAndSound()
    {
        // Three 100-frame events start at 0, 100 and 200, all selected.
        Vegas vegas = Host.Build(100, 100, 100);
        string sound = Path.GetTempFileName();
        using (AutoTransitionsDialog dialog = Shown(vegas))
        {
            Click(dialog.Tree, dialog.Tree.Nodes[0].Nodes[1]);
            Click(dialog.Tree, dialog.Tree.Nodes[1].Nodes[0]);
            dialog.Sounds.Items.Add(new SoundChoice(sound));
            // Frames is the overlap: the second event moves back 10 to start at 90, and the third,
            // shifted by two overlaps, starts at 180.
            dialog.Frames.Value = 10;
            dialog.Apply.PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
        }
        var video = vegas.Project.Tracks[0].Events;
        Assert.Equal([0, 90, 180], video.Select(e => e.Start.FrameCount));
        // Fade-outs, then fade-ins: only the two joins get fades, so the last event has no
        // fade-out and the first has no fade-in.
        Assert.Equal([10, 10, 0, 0, 10, 10], video.Select(e => e.FadeOut.Length.FrameCount).Concat(video.Select(e => e.FadeIn.Length.FrameCount)));
        // Either ticked preset is accepted at each join, so which one is picked is not pinned
        // down.
        Assert.All(video.Skip(1), e => Assert.Contains(e.FadeIn.Transition.PlugIn.Name + e.FadeIn.Transition.Preset, new[] { "CrossfadeSharp", "PushLeft" }));
        // The sound goes on a second track as one 10-frame event over each overlap;
        // GetTempFileName creates the file, which the Media stub requires to exist.
        Assert.Equal([$"90 10 {sound}", $"180 10 {sound}"], vegas.Project.Tracks[1].Events.Select(e => $"{e.Start.FrameCount} {e.Length.FrameCount} {e.ActiveTake.Media.FilePath}"));
    }

    [Fact]
    public void WithoutTwoSelectedEventsApplySaysSoAndChangesNothing()
    {
        Vegas vegas = Host.Build(100, 100);
        // Only the first event stays selected, so no pair can be formed.
        vegas.Project.Tracks[0].Events[1].Selected = false;
        using (AutoTransitionsDialog dialog = Shown(vegas))
        {
            Click(dialog.Tree, dialog.Tree.Nodes[0].Nodes[0]);
            dialog.Apply.PerformClick();
            Assert.Equal(DialogResult.None, dialog.DialogResult);
            Assert.Equal("No video track holds two selected events.", dialog.Status.Text);
        }
        // Each start plus fade-in is still 0 and 100, so nothing moved or faded, and Single shows
        // that no audio track was added.
        Assert.Equal([0, 100], vegas.Project.Tracks.Single().Events.Select(e => e.Start.FrameCount + e.FadeIn.Length.FrameCount));
    }
}
