/*
 * Tests the DotNetCommons helpers: name numbering to avoid duplicates, an observable set,
 * comparers built from delegates, and running work on another thread while the caller's dispatcher
 * keeps pumping. The file test creates its own temp folder and removes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using Xunit;

public class DuplicateNameFixerTests
{
    [Fact]
    public void Fix_KeepsNewNames_AndNumbersRepeatedOnesFromTheStartIndex()
    {
        // The first use of a name comes back unchanged, and repeats are numbered from 2.
        var fixer = new DuplicateNameFixer(2);

        Assert.Equal("Disk", fixer.Fix("Disk"));
        Assert.Equal("Disk (2)", fixer.Fix("Disk"));
        Assert.Equal("Disk (3)", fixer.Fix("Disk"));

        // A name already ending in a number counts up from it.
        Assert.Equal("Disk (4)", fixer.Fix("Disk (2)"));
        bool changed;
        // The out flag reports whether the name was altered. A first use leaves it false.
        Assert.Equal("Other", fixer.Fix("Other", out changed));
        Assert.False(changed);
    }

    [Fact]
    public void FixFileAndFixDirectory_FindTheFirstFreeName()
    {
        var dir = Path.Combine(Path.GetTempPath(), "fixer-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        Directory.CreateDirectory(Path.Combine(dir, "sub (1)"));
        File.WriteAllText(Path.Combine(dir, "a.txt"), "");
        try
        {
            // a.txt exists, so number 1 goes before the extension. free.txt does not exist, so it
            // comes back as is.
            Assert.Equal(Path.Combine(dir, "a (1).txt"), DuplicateNameFixer.FixFile(Path.Combine(dir, "a.txt"), 1));
            Assert.Equal(Path.Combine(dir, "free.txt"), DuplicateNameFixer.FixFile(Path.Combine(dir, "free.txt"), 1));
            // sub and sub (1) both exist, so numbering moves on to 2.
            Assert.Equal(Path.Combine(dir, "sub (2)"), DuplicateNameFixer.FixDirectory(Path.Combine(dir, "sub"), 1));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void FixSingleName_StepsPastExistingNames()
    {
        // With no list of taken names, the start index is used at once. A name that already ends
        // in (9) goes one higher.
        Assert.Equal("Name (5)", DuplicateNameFixer.FixSingleName("Name", 5));
        Assert.Equal("Name (10)", DuplicateNameFixer.FixSingleName("Name (9)", 5));
        // Name through Name (2) are taken, so 3 is the first free number.
        Assert.Equal("Name (3)", DuplicateNameFixer.FixSingleName("Name", 1, new[] { "Name", "Name (1)", "Name (2)" }));
        Assert.Equal("Free", DuplicateNameFixer.FixSingleName("Free", 1, new[] { "Name" }));
    }
}

public class CollectionsTests
{
    [Fact]
    public void ObservableSet_RaisesEventsOnlyForRealChanges_AndReportsWhetherTheSetChanged()
    {
        var set = new ObservableSet<string>();
        var events = new List<string>();
        set.ItemAdded += (s, e) => events.Add("+" + e.Item);
        set.ItemRemoved += (s, e) => events.Add("-" + e.Item);

        Assert.True(set.Add("a"));
        Assert.False(set.Add("a"));
        Assert.True(set.Add("b"));
        Assert.False(set.Remove("x"));
        Assert.True(set.Remove("a"));
        // Clear raised ItemRemoved for b, as the expected events show.
        set.Clear();
        Assert.True(set.Add("b"));

        Assert.Equal(new[] { "+a", "+b", "-a", "-b", "+b" }, events);
    }

    [Fact]
    public void ComparerByFunc_SortsByTheFunction_AndRejectsNone()
    {
        var list = new List<int> { 1, 3, 2 };
        list.Sort(new ComparerByFunc<int>((a, b) => b.CompareTo(a)));
        Assert.Equal(new[] { 3, 2, 1 }, list);
        Assert.Throws<ArgumentNullException>(() => new ComparerByFunc<int>(null));
    }

    [Fact]
    public void EqualityComparerByFunc_UsesTheComparison_ElseTheHashCodes()
    {
        var byLength = EqualityComparerByFunc<string>.Get((a, b) => a.Length == b.Length);
        // Equal lengths count as duplicates, so cd is dropped after ab.
        Assert.Equal(new[] { "ab", "c" }, new[] { "ab", "cd", "c" }.Distinct(byLength));
        // Built from an equality delegate alone, the comparer gives ab a hash code of 0.
        Assert.Equal(0, byLength.GetHashCode("ab"));

        var byHash = EqualityComparerByFunc<string>.Get(s => s.Length);
        // Built from a hash function, Equals compares the results: ab and cd both give 2.
        Assert.True(byHash.Equals("ab", "cd"));
        Assert.False(byHash.Equals("ab", "c"));

        // A comparer built with no delegate reports even identical strings as unequal.
        Assert.False(new EqualityComparerByFunc<string>().Equals("a", "a"));
    }
}

public class PseudoWaitHandleTests
{
    [Fact]
    public void RunAndWait_RunsOnAnotherThread_WhileTheCallerKeepsPumping()
    {
        var dispatcher = Dispatcher.CurrentDispatcher;
        var ranOnCaller = new ManualResetEvent(false);
        int callerThread = Thread.CurrentThread.ManagedThreadId, actionThread = callerThread;
        bool pumped = false;

        PseudoWaitHandle.RunAndWait(() =>
        {
            actionThread = Thread.CurrentThread.ManagedThreadId;
            // This is posted to the caller's dispatcher, so it runs only if the caller keeps
            // pumping while it waits.
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ranOnCaller.Set()));
            // The wait is bounded, so a caller that does not pump fails the assert instead of
            // hanging.
            pumped = ranOnCaller.WaitOne(5000);
        });

        Assert.NotEqual(callerThread, actionThread);
        Assert.True(pumped);
    }

    [Fact]
    public void RunAndWait_ThrowsTheActionsExceptionOnTheCaller()
    {
        // The IOException thrown on the worker thread reaches the caller with its type and
        // message.
        var ex = Assert.Throws<IOException>(() => PseudoWaitHandle.RunAndWait(() => { throw new IOException("drive gone"); }));
        Assert.Equal("drive gone", ex.Message);
    }
}
