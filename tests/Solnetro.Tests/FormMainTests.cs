/*
 * Drives the real main window through its model and menus and checks that its tab pages follow.
 * Each test gets a shown FormMain and a fresh folder, imports generated images into the current
 * group, and reads back the tabs' list rows and context menus. Some changes reach the rows only
 * later, so tests wait for the row counts before asserting.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Solnetro.Forms;
using Solnetro.QQ;
using Xunit;

namespace Solnetro.Tests
{
    /// <summary>
    /// The jobs through the real main window and its tab pages.
    /// </summary>
    public class FormMainTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test has its own folder and its own
        /// window.
        /// </summary>
        private readonly string folder = TestUtil.NewFolder();
        private readonly FormMain form = new FormMain();

        public FormMainTests()
        {
            this.form.Show();
            // Lets the window finish showing and handle pending messages before any test touches
            // its controls.
            Application.DoEvents();
        }

        public void Dispose()
        {
            this.form.Close();
            this.form.Dispose();
        }

        private EmotionFile File
        {
            // The form's model. Tests change it directly and then check that the tabs follow.
            get { return this.form.emotionFile; }
        }

        private EmotionTabPage Tab(int index)
        {
            // Tab i shows Groups[i], and the tests rely on that order.
            return (EmotionTabPage)this.form.tabEmotions.TabPages[index];
        }

        private static ListView Rows(EmotionTabPage tab)
        {
            // Single throws unless the tab holds exactly one ListView.
            return tab.Controls.OfType<ListView>().Single();
        }

        private static ContextMenuStrip Menu(EmotionTabPage tab)
        {
            // The emoticon commands hang on the tab's one PictureBox.
            return tab.Controls.OfType<PictureBox>().Single().ContextMenuStrip;
        }

        /// <summary>
        /// The emoticons that a tab shows, in the order of its rows.
        /// </summary>
        private static EmotionItem[] Shown(EmotionTabPage tab)
        {
            return Rows(tab).Items.Cast<EmotionListViewItem>().Select(r => r.Emotion).ToArray();
        }

        private EmotionItem[] Import(params Color[] colors)
        {
            // One PNG is made per color and named after it, so Red gives Red.png. The colors must
            // differ: the same picture yields the same MD5 ID and therefore one emoticon, and the
            // row count would not reach colors.Length.
            string[] paths = colors.Select(c => TestUtil.MakeImage(this.folder, c.Name + ".png", c)).ToArray();
            // The list overload adds the emoticons to the group itself. The single-path overload
            // does not, which is why other tests follow it with Items.Add.
            this.File.AddImageAsEmotion(paths, this.form.CurrentGroup);
            EmotionTabPage tab = (EmotionTabPage)this.form.tabEmotions.SelectedTab;
            TestUtil.WaitFor(() => Rows(tab).Items.Count == colors.Length);
            // Returned in the group's order, which the tests compare against the row order.
            return this.form.CurrentGroup.Items.ToArray();
        }

        private void Select(EmotionTabPage tab, params int[] rows)
        {
            foreach (int row in rows)
            {
                // Adds to the selection without clearing rows that are already selected. The
                // indices may be given in any order.
                Rows(tab).Items[row].Selected = true;
            }
        }

        [Fact]
        public void Start_ShowsTheDefaultGroup()
        {
            Assert.Equal(new[] { "默认" }, this.form.tabEmotions.TabPages.Cast<TabPage>().Select(t => t.Text));
            Assert.Equal(string.Empty, this.form.CurrentGroup.Name);
        }

        [Fact]
        public void Open_ShowsEachGroupAsATabWithItsEmoticons()
        {
            EmotionFile saved = new EmotionFile(Path.Combine(this.folder, "saved"));
            saved.Groups.Add("g");
            foreach (Color color in new[] { Color.Red, Color.Green })
            {
                saved.Groups[0].Items.Add(saved.AddImageAsEmotion(
                    TestUtil.MakeImage(this.folder, color.Name + ".png", color), saved.Groups[0]));
            }
            string path = Path.Combine(this.folder, "a.eip");
            saved.SaveAsPackage(path);

            // The new tab has its rows as soon as it is made.
            int shown = -1;
            // Runs when Open adds group g. If the event never fires, shown stays -1.
            this.File.EmotionGroupAdded += (s, e) => shown = Rows(this.Tab(1)).Items.Count;

            this.File.Open(new[] { path });

            Assert.Equal(new[] { "默认", "g" }, this.form.tabEmotions.TabPages.Cast<TabPage>().Select(t => t.Text));
            Assert.Equal(2, shown);
            // The status line reports the two opened emoticons.
            Assert.Contains("2", this.form.lblStatus.Text);

            // Painting the rows leaves the focus on the tabs, so the arrow keys still switch them.
            this.form.tabEmotions.SelectedTab = this.Tab(1);
            this.form.tabEmotions.Select();
            // Refresh paints the rows at once, before DoEvents handles anything else.
            Rows(this.Tab(1)).Refresh();
            Application.DoEvents();
            Assert.True(this.form.tabEmotions.Focused);
        }

        [Fact]
        public void ImportImages_ShowsThemInTheCurrentTab()
        {
            EmotionItem[] items = this.Import(Color.Red, Color.Green, Color.Blue);

            Assert.Equal(items, Shown(this.Tab(0)));
        }

        [Fact]
        public void GroupCommands_AddRenameMoveAndDeleteTheirTabs()
        {
            this.File.Groups.Add("g");
            // Adding the group to the model is enough to create the second tab.
            EmotionTabPage tab = this.Tab(1);
            this.File.Groups["g"].Name = "h";
            Assert.Equal("h", tab.Text);

            // The focus stands in the last tab's list, as after picking an emoticon.
            this.form.tabEmotions.SelectedTab = tab;
            Rows(tab).Select();
            // The group command acts on the current group, so this tab and Groups[0] change
            // places.
            this.form.mnuGroupMovFwd.PerformClick();
            Assert.Same(tab, this.Tab(0));
            Assert.Equal(new[] { "h", string.Empty }, this.File.Groups.Select(g => g.Name));
            this.form.mnuGroupMovBck.PerformClick();
            Assert.Same(tab, this.Tab(1));

            // After the move back the tab is last again. Selecting it makes its group the one that
            // gets deleted.
            this.form.tabEmotions.SelectedTab = tab;
            Rows(tab).Select();
            this.form.mnuGroupDelete.PerformClick();
            Assert.Single(this.form.tabEmotions.TabPages);
            Assert.False(this.File.Groups.Contains("h"));
        }

        [Fact]
        public void TabDelete_RemovesTheEmoticonsFromTheSavedPackage()
        {
            EmotionItem[] items = this.Import(Color.Red, Color.Green, Color.Blue);
            // Rows 0 and 2 are Red and Blue, so only Green, items[1], is left.
            this.Select(this.Tab(0), 0, 2);

            Menu(this.Tab(0)).Items["ctxMnuDel"].PerformClick();

            TestUtil.WaitFor(() => Rows(this.Tab(0)).Items.Count == 1);
            Assert.Equal(new[] { items[1] }, this.form.CurrentGroup.Items);
            string path = Path.Combine(this.folder, "deleted.eip");
            // Saving, then opening in a second EmotionFile with its own folder, shows that the
            // deletion reached the package and not just the rows.
            this.File.SaveAsPackage(path);
            EmotionFile opened = new EmotionFile(Path.Combine(this.folder, "open"));
            opened.Open(path);
            Assert.Equal(new[] { items[1].ID }, opened.Groups[0].Items.Select(i => i.ID));
        }

        [Fact]
        public void TabMoves_MoveSeveralSelectedEmoticonsTogether()
        {
            EmotionItem[] items = this.Import(Color.Red, Color.Green, Color.Blue);
            // Rows 2 and 1 are picked in reverse order. Moving forward shifts the block of Green
            // and Blue up one place, so R G B becomes G B R; moving back restores R G B.
            this.Select(this.Tab(0), 2, 1);

            Menu(this.Tab(0)).Items["ctxMnuMovFwd"].PerformClick();

            EmotionItem[] expected = { items[1], items[2], items[0] };
            Assert.Equal(expected, this.form.CurrentGroup.Items);
            Assert.Equal(expected, Shown(this.Tab(0)));

            Menu(this.Tab(0)).Items["ctxMnuMovBck"].PerformClick();

            Assert.Equal(items, this.form.CurrentGroup.Items);
            Assert.Equal(items, Shown(this.Tab(0)));
        }

        [Fact]
        public void TabMoveTo_MovesTheSelectedEmoticonsToTheOtherTab()
        {
            EmotionItem[] items = this.Import(Color.Red, Color.Green);
            this.File.Groups.Add("g");
            EmotionGroup target = this.File.Groups["g"];
            this.Select(this.Tab(0), 0, 1);
            ContextMenuStrip menu = Menu(this.Tab(0));
            // The menu is opened over the list, as a user would do, before its move-to submenu is
            // clicked. That submenu is keyed by group name.
            menu.Show(Rows(this.Tab(0)), Point.Empty);

            ((ToolStripMenuItem)menu.Items["ctxMnuMovTo"]).DropDownItems["g"].PerformClick();
            menu.Close();

            TestUtil.WaitFor(() => Rows(this.Tab(1)).Items.Count == 2 && Rows(this.Tab(0)).Items.Count == 0);
            Assert.Equal(items, target.Items);
            // Besides changing the collections, moving sets each emoticon's Group to the target.
            Assert.All(items, i => Assert.Same(target, i.Group));
        }

        [Fact]
        public void Edit_ShortcutFollowsInTheCaptionAndAnotherGroupMovesTheTab()
        {
            EmotionItem item = this.Import(Color.Red).Single();
            this.File.Groups.Add("g");

            item.ShortCutKey = "abc";
            // A row's caption is the emoticon's shortcut key.
            Assert.Equal("abc", Rows(this.Tab(0)).Items[0].Text);

            // Setting Group alone moves the emoticon between the groups' Items and between the
            // tabs.
            item.Group = this.File.Groups["g"];

            Assert.Empty(Shown(this.Tab(0)));
            Assert.Equal(new[] { item }, Shown(this.Tab(1)));
            Assert.Empty(this.File.Groups[0].Items);
            Assert.Equal(new[] { item }, this.File.Groups["g"].Items);
        }

        [Fact]
        public void AddEmotion_WithNoImageChosenAddsNothing()
        {
            // FormEmotion is opened for the current group, and no image is chosen.
            using (FormEmotion formEmotion = new FormEmotion(this.form.CurrentGroup))
            {
                formEmotion.Show(this.form);

                ((Button)formEmotion.Controls["btnOK"]).PerformClick();

                Assert.Null(formEmotion.Emotion);
                Assert.NotEqual(DialogResult.OK, formEmotion.DialogResult);
            }
            Assert.Empty(this.form.CurrentGroup.Items);
        }

        [Fact]
        public void ExportImages_RenamesThemWithPrefixAndNumber()
        {
            this.Import(Color.Red, Color.Green);
            string target = Path.Combine(this.folder, "export");

            // The start number keeps its width and counts up after the prefix (0009, then 0010),
            // and the PNG extension is kept. The file names are sorted because GetFiles returns
            // them in no fixed order.
            this.File.SaveAsImage(target, "0009", "IMG_");

            Assert.Equal(new[] { "IMG_0009.png", "IMG_0010.png" },
                         Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(100, this.form.progressBar.Value);
        }
    }
}
