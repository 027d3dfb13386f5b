/*
 * Checks method1's backup and undo bookkeeping in a temporary folder: two
 * CopyFolderWithSequentialName calls copy work into numbered folders under back, each followed by
 * addText, and the labels are read back from back/undo.txt.
 */
using System.IO;
using Xunit;

namespace NetSearch.Tests
{
    public class Method1Tests
    {
        // Each backup goes to the next unused number, subfolders included, and label N is line N.
        [Fact]
        public void BackupsAreNumberedAndLabelsListed()
        {
            string root = Path.Combine(Path.GetTempPath(), "method1" + Path.GetRandomFileName());
            string work = Path.Combine(root, "work");
            string back = Path.Combine(root, "back");
            Directory.CreateDirectory(Path.Combine(work, "sub"));
            File.WriteAllText(Path.Combine(work, "a.wav"), "one");
            File.WriteAllText(Path.Combine(work, "sub", "b.wav"), "two");
            // The test expects addText's labels in undo.txt under this folder.
            SetData.tmpBack = back;

            method1.CopyFolderWithSequentialName(work, back);
            method1.addText("first");
            File.WriteAllText(Path.Combine(work, "a.wav"), "changed");
            // An empty back/3 made here shows that the next copy takes the lowest free number, 2,
            // not one past the highest folder; back/3 stays without a.wav.
            Directory.CreateDirectory(Path.Combine(back, "3"));
            method1.CopyFolderWithSequentialName(work, back);
            method1.addText("second");

            Assert.Equal("one", File.ReadAllText(Path.Combine(back, "1", "a.wav")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(back, "1", "sub", "b.wav")));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(back, "2", "a.wav")));
            Assert.False(File.Exists(Path.Combine(back, "3", "a.wav")));
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(Path.Combine(back, "undo.txt")));
            Directory.Delete(root, true);
        }
    }
}
