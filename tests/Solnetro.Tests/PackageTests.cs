/*
 * Round-trips emoticon packages. Some tests build EmotionFiles from generated images, save them
 * with SaveAsPackage and inspect the compound file through OpenMcdf. Others write compound files
 * directly and read them with Open. The cases cover the storage layout, the config XML, a
 * selection saved as one group, merging when several files are opened, a file that is not a
 * compound file, and a group name no storage can carry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using OpenMcdf;
using Solnetro.QQ;
using Xunit;

namespace Solnetro.Tests
{
    /// <summary>
    /// Opening and saving packages through EmotionFile and the compound-file layer.
    /// </summary>
    public class PackageTests
    {
        private readonly string folder = TestUtil.NewFolder();

        /// <summary>
        /// A file with the default group (two emoticons) and the group "g" (one).
        /// </summary>
        private EmotionFile MakeFile(string groupName, params Color[] colors)
        {
            // A fresh Guid folder keeps apart the working files of different EmotionFiles in the
            // same test.
            EmotionFile file = new EmotionFile(Path.Combine(this.folder, Guid.NewGuid().ToString("N")));
            file.Groups.Add(string.Empty);
            file.Groups.Add(groupName);
            for (int i = 0; i < colors.Length; ++i)
            {
                // The first two colors go to the default group and the rest to the named group, so
                // three colors give 2 and 1.
                EmotionGroup group = file.Groups[i < 2 ? 0 : 1];
                EmotionItem item = file.AddImageAsEmotion(
                    TestUtil.MakeImage(this.folder, "p" + colors[i].Name + ".png", colors[i]), group);
                // The shortcut and name use the overall index, so with three colors the named
                // group's item gets k2 and 名2.
                item.ShortCutKey = "k" + i;
                item.Name = "名" + i;
                group.Items.Add(item);
            }
            return file;
        }

        [Fact]
        public void SaveAsPackage_WritesEveryGroupImagesAndConfig()
        {
            EmotionFile file = this.MakeFile("g", Color.Red, Color.Green, Color.Blue);
            string path = Path.Combine(this.folder, "out.eip");

            file.SaveAsPackage(path);

            using (RootStorage root = RootStorage.OpenRead(path))
            {
                OpenMcdf.Storage files = root.OpenStorage("Files");
                // Default-group emoticons are streams named by their index, each with an
                // index-plus-fixed stream for its small image. The named group is a sub-storage
                // with its own numbered streams. The names are sorted because the test does not
                // rely on enumeration order.
                Assert.Equal(new[] { "0", "0fixed", "1", "1fixed", "g" },
                             files.EnumerateEntries().Select(e => e.Name).OrderBy(n => n).ToArray());
                EmotionItem first = file.Groups[0].Items[0];
                Assert.Equal(File.ReadAllBytes(first.OrgFile), ReadStream(files, "0"));
                Assert.Equal(File.ReadAllBytes(first.FixFile), ReadStream(files, "0fixed"));
                Assert.Equal(File.ReadAllBytes(file.Groups[1].Items[0].OrgFile),
                             ReadStream(files.OpenStorage("g"), "0"));
                // The config is decoded with Encoding.Default, as IOUtils.ReadStreamToString does.
                string config = Encoding.Default.GetString(ReadStream(root.OpenStorage("config"), "Face.Xml"));
                // The version comes from EmotionGroup.Version, and the count from the group's
                // items.
                Assert.Contains("<CUSTOMFACEGROUP name=\"g\" version=\"1\" count=\"1\">", config);
                Assert.Contains(string.Format("<FACE id=\"{0}\" shortcut=\"k0\" tip=\"名0\"", first.ID), config);
            }
        }

        [Fact]
        public void SaveAsPackage_ASelectionLeavesTheItemsInTheirGroups()
        {
            EmotionFile file = this.MakeFile("g", Color.Red, Color.Green, Color.Blue);
            EmotionItem[] selection = { file.Groups[0].Items[1], file.Groups[1].Items[0] };
            string path = Path.Combine(this.folder, "selection.eip");

            // The selection is written as one group named s, and the file's own groups are left as
            // they were.
            file.SaveAsPackage(path, "s", selection);

            Assert.Equal(2, file.Groups[0].Items.Count);
            Assert.Same(file.Groups[1], selection[1].Group);
            EmotionFile opened = new EmotionFile(Path.Combine(this.folder, "open"));
            opened.Open(path);
            // The order and the shortcuts of the selection survive the round trip.
            Assert.Equal(selection.Select(i => i.ID + i.ShortCutKey), opened.Groups["s"].Items.Select(i => i.ID + i.ShortCutKey));
        }

        [Fact]
        public void Open_Eip_ReadsBackGroupsItemsAndImages()
        {
            EmotionFile saved = this.MakeFile("g", Color.Red, Color.Green, Color.Blue);
            string path = Path.Combine(this.folder, "out.eip");
            saved.SaveAsPackage(path);
            string temp = Path.Combine(this.folder, "open");

            EmotionFile opened = new EmotionFile(temp);
            opened.Open(path);

            Assert.Equal(new[] { string.Empty, "g" }, opened.Groups.Select(g => g.Name).ToArray());
            for (int g = 0; g < 2; ++g)
            {
                EmotionItem[] expected = saved.Groups[g].Items.ToArray();
                EmotionItem[] actual = opened.Groups[g].Items.ToArray();
                Assert.Equal(expected.Select(i => i.ID + i.ShortCutKey + i.Name), actual.Select(i => i.ID + i.ShortCutKey + i.Name));
                for (int i = 0; i < expected.Length; ++i)
                {
                    // Opened images are extracted below the opening file's temp folder, rather
                    // than referenced where they were saved from.
                    Assert.StartsWith(temp, actual[i].OrgFile);
                    Assert.Equal(File.ReadAllBytes(expected[i].OrgFile), File.ReadAllBytes(actual[i].OrgFile));
                    Assert.Equal(File.ReadAllBytes(expected[i].FixFile), File.ReadAllBytes(actual[i].FixFile));
                }
            }
        }

        [Fact]
        public void Open_Eif_ReadsDefaultAndNamedGroupsWithFixedImages()
        {
            string path = Path.Combine(this.folder, "face.eif");
            byte[] red = File.ReadAllBytes(TestUtil.MakeImage(this.folder, "r.png", Color.Red));
            byte[] green = File.ReadAllBytes(TestUtil.MakeImage(this.folder, "g.png", Color.Green));
            byte[] blue = File.ReadAllBytes(TestUtil.MakeImage(this.folder, "b.png", Color.Blue));
            // Builds an EIF layout: numbered storages for the groups, numbered streams for the
            // images, and index-plus-fix streams for the small images. Disposing the root writes
            // the file.
            using (RootStorage root = RootStorage.Create(path))
            {
                OpenMcdf.Storage zero = root.CreateStorage("0");
                WriteStream(zero, "0", red);
                WriteStream(zero, "1", green);
                // The one-byte fixed streams let the test tell them apart. They are not images,
                // and Open copies them unchanged.
                WriteStream(zero, "0fix", new byte[] { 1 });
                WriteStream(zero, "1fix", new byte[] { 2 });
                OpenMcdf.Storage one = root.CreateStorage("1");
                WriteStream(one, "0", blue);
                WriteStream(one, "0fix", new byte[] { 3 });
            }

            EmotionFile file = new EmotionFile(Path.Combine(this.folder, "temp"));
            file.Open(path);

            // Storage 0 becomes the default group and storage 1 becomes the group face1.
            Assert.Equal(new[] { string.Empty, "face1" }, file.Groups.Select(g => g.Name).ToArray());
            EmotionItem[] items = file.Groups[0].Items.Concat(file.Groups[1].Items).ToArray();
            Assert.Equal(new[] { red, green, blue }, items.Select(i => File.ReadAllBytes(i.OrgFile)));
            Assert.Equal(new byte[] { 1, 2, 3 }, items.Select(i => File.ReadAllBytes(i.FixFile)[0]));
        }

        [Fact]
        public void Open_Several_MergesGroupsOfTheSameNameAndReportsTheCount()
        {
            string first = Path.Combine(this.folder, "a.eip");
            string second = Path.Combine(this.folder, "b.eip");
            this.MakeFile("g", Color.Red, Color.Green, Color.Blue).SaveAsPackage(first);
            // These colors differ from the first file's, so no ID repeats between the two
            // packages.
            this.MakeFile("g", Color.Yellow, Color.Black, Color.White).SaveAsPackage(second);
            EmotionFile file = new EmotionFile(Path.Combine(this.folder, "temp"));
            ProgressCompletedEventArgs completed = null;
            file.EmotionOpenCompleted += (s, e) => completed = e;

            file.Open(new[] { first, second });

            // Each package has 2 default emoticons and 1 in g. Groups with the same name merge,
            // giving 4 and 2, and the completed event counts all 6.
            Assert.Equal(new[] { string.Empty, "g" }, file.Groups.Select(g => g.Name).ToArray());
            Assert.Equal(new[] { 4, 2 }, file.Groups.Select(g => g.Items.Count).ToArray());
            Assert.Equal(6, completed.EmotionCount);
            Assert.True(completed.ElapsedTime >= TimeSpan.Zero);
        }

        [Fact]
        public void Open_PassesOverAFileThatIsNotACompoundFile()
        {
            string path = Path.Combine(this.folder, "plain.eip");
            // Plain text is not a compound file. Open skips it without an exception and adds no
            // group.
            File.WriteAllText(path, "not a package");
            EmotionFile file = new EmotionFile(Path.Combine(this.folder, "temp"));

            file.Open(path);

            Assert.Empty(file.Groups);
        }

        [Fact]
        public void SaveAsPackage_RefusesAGroupNameThatIsNoStorageName()
        {
            // Compound-file entry names may not contain '/', so saving this group fails.
            EmotionFile file = this.MakeFile("a/b", Color.Red, Color.Green, Color.Blue);

            Assert.Throws<ArgumentException>(() => file.SaveAsPackage(Path.Combine(this.folder, "bad.eip")));
        }

        private static byte[] ReadStream(OpenMcdf.Storage storage, string name)
        {
            // Copies one whole stream of a storage into a byte array.
            using (CfbStream stream = storage.OpenStream(name))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static void WriteStream(OpenMcdf.Storage storage, string name, byte[] data)
        {
            using (CfbStream stream = storage.CreateStream(name))
            {
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
