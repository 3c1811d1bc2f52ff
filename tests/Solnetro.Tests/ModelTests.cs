/*
 * Checks the model's rules without a window: group renames, moves at the ends of a list, duplicate
 * pictures, shortcut clashes when groups join, and groups that merge by name. Each test builds an
 * EmotionFile over a temp folder and adds emoticons made from generated single-color images.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Solnetro.QQ;
using Xunit;

namespace Solnetro.Tests
{
    /// <summary>
    /// The rules of groups and emoticons, through EmotionFile and its collections.
    /// </summary>
    public class ModelTests
    {
        private readonly string folder = TestUtil.NewFolder();
        private readonly EmotionFile file;

        public ModelTests()
        {
            this.file = new EmotionFile(Path.Combine(this.folder, "temp"));
        }

        private EmotionItem AddImage(EmotionGroup group, Color color)
        {
            // The single-path overload only makes the emoticon, so this helper adds it to the
            // group's Items itself. Distinct colors give distinct images and therefore distinct
            // IDs.
            EmotionItem item = this.file.AddImageAsEmotion(
                TestUtil.MakeImage(this.folder, color.Name + ".png", color), group);
            group.Items.Add(item);
            return item;
        }

        [Fact]
        public void Rename_ChangesTheKeyRaisesTheEventAndRefusesANameInUse()
        {
            this.file.Groups.Add("old");
            this.file.Groups.Add("other");
            EmotionGroup group = this.file.Groups["old"];
            EmotionGroupRenamedEventArgs renamed = null;
            this.file.EmotionGroupRenamed += (s, e) => renamed = e;

            group.Name = "new";

            Assert.Same(group, this.file.Groups["new"]);
            Assert.False(this.file.Groups.Contains("old"));
            Assert.Equal("old", renamed.OldName);
            Assert.Equal("new", renamed.NewName);
            // The refused rename leaves the name unchanged, because the key changes before the
            // field does.
            Assert.Throws<ArgumentException>(() => group.Name = "other");
            Assert.Equal("new", group.Name);
        }

        [Fact]
        public void Move_AtEitherEndMovesNothing()
        {
            this.file.Groups.Add(string.Empty);
            EmotionGroup group = this.file.Groups[0];
            EmotionItem first = this.AddImage(group, Color.Red);
            EmotionItem middle = this.AddImage(group, Color.Green);
            EmotionItem last = this.AddImage(group, Color.Blue);
            int moves = 0;
            this.file.EmotionItemMovedForward += (s, e) => ++moves;
            this.file.EmotionItemMovedBack += (s, e) => ++moves;

            // Forward is toward index 0, so neither call moves anything or raises an event.
            first.MoveForward();
            last.MoveBack();
            Assert.Equal(new[] { first, middle, last }, group.Items);
            Assert.Equal(0, moves);

            // Moving the middle item forward swaps it with the first one and raises exactly one
            // event.
            middle.MoveForward();
            Assert.Equal(new[] { middle, first, last }, group.Items);
            Assert.Equal(1, moves);
        }

        [Fact]
        public void AddImages_TheSamePictureTwiceLeavesOneEmoticon()
        {
            this.file.Groups.Add(string.Empty);
            string image = TestUtil.MakeImage(this.folder, "same.png", Color.Red);

            // Both paths read the same bytes and so give the same MD5 ID, and the second one is
            // dropped.
            this.file.AddImageAsEmotion(new[] { image, image }, this.file.Groups[0]);

            Assert.Single(this.file.Groups[0].Items);
        }

        [Fact]
        public void AddGroup_ClearsAShortcutThatTheFileAlreadyUses()
        {
            EmotionGroup first = new EmotionGroup("a");
            EmotionItem kept = this.AddImage(first, Color.Red);
            // The shortcut is set before the group joins a file, so no event is raised.
            kept.ShortCutKey = "hi";
            this.file.Groups.Add(first);
            EmotionGroup second = new EmotionGroup("b");
            EmotionItem cleared = this.AddImage(second, Color.Green);
            cleared.ShortCutKey = "hi";

            // When the second group joins, its clashing shortcut is cleared, while the shortcut
            // the file already had is kept.
            this.file.Groups.Add(second);

            Assert.Equal("hi", kept.ShortCutKey);
            Assert.Equal(string.Empty, cleared.ShortCutKey);
        }

        [Fact]
        public void MergedEmoticons_MoveAndSaveAsMembersOfTheGroupTheyJoined()
        {
            this.file.Groups.Add("g");
            EmotionGroup group = this.file.Groups["g"];
            EmotionItem red = this.AddImage(group, Color.Red);
            // This group has the same name as the existing one, so adding it merges them. Green
            // and blue are appended to g's Items, and their Group becomes g.
            EmotionGroup joining = new EmotionGroup("g");
            EmotionItem green = this.AddImage(joining, Color.Green);
            EmotionItem blue = this.AddImage(joining, Color.Blue);

            this.file.Groups.Add(joining);
            // Blue moves within the merged list, turning red green blue into red blue green. The
            // saved package keeps that order.
            blue.MoveForward();

            Assert.Single(this.file.Groups);
            Assert.Same(group, blue.Group);
            Assert.Equal(new[] { red, blue, green }, group.Items);
            string path = Path.Combine(this.folder, "merged.eip");
            this.file.SaveAsPackage(path);
            EmotionFile opened = new EmotionFile(Path.Combine(this.folder, "open"));
            opened.Open(path);
            Assert.Equal(new[] { red.ID, blue.ID, green.ID }, opened.Groups["g"].Items.Select(i => i.ID));
        }
    }
}
