/*
 * Runs UpdateOperations.DeleteList on a throwaway install whose modify.txt mixes DELETE, REPLACE
 * and RUN lines, then checks each effect. A folder with content and a file are removed, and a file
 * is overwritten by another, which disappears. An entry pointing out of the install is ignored.
 * One program runs to completion, and another with a one-second limit is stopped before it
 * finishes.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace update.Tests
{
    public class DeleteListTests
    {
        [Fact]
        public void ModifyListDeletesReplacesRunsAndStaysInsideTheInstall()
        {
            string root = TestEnv.NewInstall("<VERSION>11.01.001</VERSION>");
            // The file sits beside the install folder and is named after it, so "../" plus its
            // name resolves to it.
            string outside = Path.Combine(Path.GetDirectoryName(root), Path.GetFileName(root) + ".txt");
            File.WriteAllText(outside, "keep");
            Directory.CreateDirectory(Path.Combine(root, "OLD", "SUB"));
            File.WriteAllText(Path.Combine(root, "OLD", "SUB", "x.txt"), "x");
            File.WriteAllText(Path.Combine(root, "gone.txt"), "x");
            File.WriteAllText(Path.Combine(root, "b.new"), "new");
            File.WriteAllText(Path.Combine(root, "b.txt"), "old");
            // The marker is written only after 20 seconds, so its absence shows the program was
            // stopped.
            TestEnv.WriteScript(Path.Combine(root, "slow.sh"), "sleep 20; touch \"$(dirname \"$0\")/slow.done\"");
            TestEnv.WriteScript(Path.Combine(root, "fast.sh"), "touch \"$(dirname \"$0\")/fast.done\"");
            File.WriteAllLines(Path.Combine(root, "modify.txt"), new[] {
                "DELETE::OLD", "DELETE::gone.txt", "REPLACE::b.new::b.txt",
                "DELETE::../" + Path.GetFileName(outside), "RUN::fast.sh", "RUN::slow.sh::1" });

            var sw = Stopwatch.StartNew();
            UpdateOperations.DeleteList(root);

            Assert.False(Directory.Exists(Path.Combine(root, "OLD")));
            Assert.False(File.Exists(Path.Combine(root, "gone.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(root, "b.txt")));
            Assert.False(File.Exists(Path.Combine(root, "b.new")));
            Assert.True(File.Exists(outside));
            Assert.True(File.Exists(Path.Combine(root, "fast.done")));
            // The slow program is stopped after its one-second time-out.
            Assert.True(sw.Elapsed.TotalSeconds < 15);
            Assert.False(File.Exists(Path.Combine(root, "slow.done")));
        }
    }
}
