/*
 * Main window that mirrors an EmotionFile as one tab per group. Menu commands act on the file or
 * on the selected tab's group, and the window does not edit its tabs directly. Instead, the file
 * raises events as groups and emoticons are added, removed, renamed or moved, and the handlers
 * here find the matching tab and update it. Long open and save jobs report to the status bar
 * through shared progress and completion handlers. The handlers are attached in the constructor
 * before the first group is added, and ClearTemp is called on the file once the window has closed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Solnetro.QQ;
using Solnetro.Util;

namespace Solnetro.Forms
{
    /// <summary>
    /// 主窗口：每个分组一个 <see cref="EmotionTabPage"/>，由表情文件的事件保持同步。
    /// </summary>
    public class FormMain : FormBase
    {
        /// <summary>
        /// The only model this window shows; every tab, menu command and status update goes through
        /// it.
        /// </summary>
        internal readonly EmotionFile emotionFile;
        private MenuStrip mnuMain;
        private ToolStripMenuItem mnuFile;
        private ToolStripMenuItem mnuOpen;
        private ToolStripMenuItem mnuImport;
        private ToolStripMenuItem mnuSavePackage;
        private ToolStripMenuItem mnuSaveImage;
        private ToolStripSeparator separator1;
        private ToolStripMenuItem mnuExit;
        private ToolStripMenuItem mnuEmotion;
        private ToolStripMenuItem mnuEmotionAdd;
        private ToolStripMenuItem mnuGroup;
        private ToolStripMenuItem mnuGroupAdd;
        private ToolStripMenuItem mnuGroupRename;
        internal ToolStripMenuItem mnuGroupDelete;
        private ToolStripSeparator separator2;
        internal ToolStripMenuItem mnuGroupMovFwd;
        internal ToolStripMenuItem mnuGroupMovBck;
        internal TabControl tabEmotions;
        private StatusStrip statusMain;
        internal ToolStripProgressBar progressBar;
        internal ToolStripStatusLabel lblStatus;

        public FormMain()
        {
            // The controls must exist before the handlers below run, since those handlers add and
            // look up tabs.
            this.InitializeComponent();

            this.emotionFile = new EmotionFile();
            this.emotionFile.EmotionGroupAdded += this.EmotionFile_EmotionGroupAdded;
            this.emotionFile.EmotionGroupRemoved += this.EmotionFile_EmotionGroupRemoved;
            this.emotionFile.EmotionGroupRenamed += this.EmotionFile_EmotionGroupRenamed;
            // Both directions share one handler because it re-seats the tab at the group's current
            // index rather than shifting it by one.
            this.emotionFile.EmotionGroupMovedForward += this.EmotionFile_EmotionGroupMoved;
            this.emotionFile.EmotionGroupMovedBack += this.EmotionFile_EmotionGroupMoved;
            this.emotionFile.EmotionItemAdded += this.EmotionFile_EmotionItemAdded;
            this.emotionFile.EmotionItemRemoved += this.EmotionFile_EmotionItemRemoved;
            this.emotionFile.EmotionItemMovedForward += this.EmotionFile_EmotionItemMovedForward;
            this.emotionFile.EmotionItemMovedBack += this.EmotionFile_EmotionItemMovedBack;
            this.emotionFile.EmotionItemShortCutKeyChanged += this.EmotionFile_EmotionItemShortCutKeyChanged;
            this.emotionFile.EmotionItemGroupChanged += this.EmotionFile_EmotionItemGroupChanged;
            // Opening, package saving and image saving all report into the same progress bar and
            // status label.
            this.emotionFile.EmotionOpenProgressChanged += this.EmotionFile_ProgressChanged;
            this.emotionFile.EmotionSaveProgressChanged += this.EmotionFile_ProgressChanged;
            this.emotionFile.ImageSaveProgressChanged += this.EmotionFile_ProgressChanged;
            this.emotionFile.EmotionOpenCompleted += this.EmotionFile_Completed;
            this.emotionFile.EmotionSaveCompleted += this.EmotionFile_Completed;
            this.emotionFile.ImageSaveCompleted += this.EmotionFile_Completed;

            // Added only after the handlers are attached, so any EmotionGroupAdded it raises
            // already builds a tab; an empty name is the default group, as the group prompt says.
            this.emotionFile.Groups.Add(string.Empty);
        }

        #region Windows 窗体设计器生成的代码
        private void InitializeComponent()
        {
            this.mnuMain = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuImport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSavePackage = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveImage = new System.Windows.Forms.ToolStripMenuItem();
            this.separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEmotion = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEmotionAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuGroupAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuGroupRename = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuGroupDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuGroupMovFwd = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuGroupMovBck = new System.Windows.Forms.ToolStripMenuItem();
            this.tabEmotions = new System.Windows.Forms.TabControl();
            this.statusMain = new System.Windows.Forms.StatusStrip();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.mnuMain.SuspendLayout();
            this.statusMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuEmotion,
            this.mnuGroup});
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new System.Drawing.Size(624, 25);
            this.mnuMain.TabIndex = 0;
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpen,
            this.mnuImport,
            this.mnuSavePackage,
            this.mnuSaveImage,
            this.separator1,
            this.mnuExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Text = "文件";
            // 
            // mnuOpen
            // 
            this.mnuOpen.Name = "mnuOpen";
            this.mnuOpen.Text = "打开";
            this.mnuOpen.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuImport
            // 
            this.mnuImport.Name = "mnuImport";
            this.mnuImport.Text = "导入图片";
            this.mnuImport.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuSavePackage
            // 
            this.mnuSavePackage.Name = "mnuSavePackage";
            this.mnuSavePackage.Text = "保存为表情包";
            this.mnuSavePackage.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuSaveImage
            // 
            this.mnuSaveImage.Name = "mnuSaveImage";
            this.mnuSaveImage.Text = "导出图片";
            this.mnuSaveImage.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Text = "退出";
            this.mnuExit.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuEmotion
            // 
            this.mnuEmotion.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEmotionAdd});
            this.mnuEmotion.Name = "mnuEmotion";
            this.mnuEmotion.Text = "表情";
            // 
            // mnuEmotionAdd
            // 
            this.mnuEmotionAdd.Name = "mnuEmotionAdd";
            this.mnuEmotionAdd.Text = "添加";
            this.mnuEmotionAdd.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuGroup
            // 
            this.mnuGroup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuGroupAdd,
            this.mnuGroupRename,
            this.mnuGroupDelete,
            this.separator2,
            this.mnuGroupMovFwd,
            this.mnuGroupMovBck});
            this.mnuGroup.Name = "mnuGroup";
            this.mnuGroup.Text = "分组";
            // 
            // mnuGroupAdd
            // 
            this.mnuGroupAdd.Name = "mnuGroupAdd";
            this.mnuGroupAdd.Text = "添加";
            this.mnuGroupAdd.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuGroupRename
            // 
            this.mnuGroupRename.Name = "mnuGroupRename";
            this.mnuGroupRename.Text = "重命名";
            this.mnuGroupRename.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuGroupDelete
            // 
            this.mnuGroupDelete.Name = "mnuGroupDelete";
            this.mnuGroupDelete.Text = "删除";
            this.mnuGroupDelete.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // separator2
            // 
            this.separator2.Name = "separator2";
            // 
            // mnuGroupMovFwd
            // 
            this.mnuGroupMovFwd.Name = "mnuGroupMovFwd";
            this.mnuGroupMovFwd.Text = "向前移动";
            this.mnuGroupMovFwd.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // mnuGroupMovBck
            // 
            this.mnuGroupMovBck.Name = "mnuGroupMovBck";
            this.mnuGroupMovBck.Text = "向后移动";
            this.mnuGroupMovBck.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // tabEmotions
            // 
            this.tabEmotions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabEmotions.Location = new System.Drawing.Point(0, 25);
            this.tabEmotions.Name = "tabEmotions";
            this.tabEmotions.SelectedIndex = 0;
            this.tabEmotions.Size = new System.Drawing.Size(624, 395);
            this.tabEmotions.TabIndex = 1;
            // 
            // statusMain
            // 
            this.statusMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progressBar,
            this.lblStatus});
            this.statusMain.Location = new System.Drawing.Point(0, 420);
            this.statusMain.Name = "statusMain";
            this.statusMain.Size = new System.Drawing.Size(624, 22);
            this.statusMain.TabIndex = 2;
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(150, 16);
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Text = "就绪";
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.tabEmotions);
            this.Controls.Add(this.statusMain);
            this.Controls.Add(this.mnuMain);
            this.MainMenuStrip = this.mnuMain;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QQ表情管理";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.statusMain.ResumeLayout(false);
            this.statusMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// 当前选中的分组，没有分组时为 null。
        /// </summary>
        internal EmotionGroup CurrentGroup
        {
            get
            {
                // The as cast gives null both when no tab is selected and when the selected tab is
                // not an EmotionTabPage.
                EmotionTabPage page = this.tabEmotions.SelectedTab as EmotionTabPage;
                return page == null ? null : page.Group;
            }
        }

        private EmotionTabPage FindTab(EmotionGroup group)
        {
            // The foreach casts every page to EmotionTabPage, so TabPages must hold no other kind
            // of tab. Groups are matched with == in tab order, and null means the group has no
            // tab.
            foreach (EmotionTabPage page in this.tabEmotions.TabPages)
            {
                if (page.Group == group)
                {
                    return page;
                }
            }
            return null;
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs once the window has closed, however it was closed.
            this.emotionFile.ClearTemp();
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem mnu = (ToolStripMenuItem)sender;
            // Read once before the switch. Each case that needs a group tests this value;
            // mnuGroupAdd does not, so a first group can still be added when none is left.
            EmotionGroup group = this.CurrentGroup;
            // Dispatch is by item Name; the commands on a group do nothing when no group is left.
            switch (mnu.Name)
            {
                case "mnuOpen":
                    using (OpenFileDialog dialog = new OpenFileDialog())
                    {
                        dialog.Filter = "表情包(*.eip;*.eif;*.db)|*.eip;*.eif;*.db";
                        // Several package files can be passed to Open in one call.
                        dialog.Multiselect = true;
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            this.emotionFile.Open(dialog.FileNames);
                        }
                    }
                    break;

                case "mnuImport":
                    using (OpenFileDialog dialog = new OpenFileDialog())
                    {
                        dialog.Filter = FormEmotion.ImageFilter;
                        dialog.Multiselect = true;
                        // The group is tested before the dialog, so with no group selected no
                        // dialog appears at all.
                        if (group != null && dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            this.emotionFile.AddImageAsEmotion(dialog.FileNames, group);
                        }
                    }
                    break;

                case "mnuSavePackage":
                    using (SaveFileDialog dialog = new SaveFileDialog())
                    {
                        dialog.Filter = "表情包(*.eip)|*.eip";
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            // Takes no group, so it also runs when none is selected.
                            this.emotionFile.SaveAsPackage(dialog.FileName);
                        }
                    }
                    break;

                case "mnuSaveImage":
                    using (FormSaveImage formSaveImage = new FormSaveImage())
                    {
                        if (formSaveImage.ShowDialog(this) != DialogResult.OK)
                        {
                            // Leaves the switch; the using block still disposes the dialog.
                            break;
                        }
                        // With UseNewFileName, the index format and prefix from the dialog are
                        // passed on; otherwise only the folder is.
                        if (formSaveImage.UseNewFileName)
                        {
                            this.emotionFile.SaveAsImage(formSaveImage.SaveFolderPath,
                                formSaveImage.NewIndexFormat, formSaveImage.NewPrefixString);
                        }
                        else
                        {
                            this.emotionFile.SaveAsImage(formSaveImage.SaveFolderPath);
                        }
                    }
                    break;

                case "mnuExit":
                    this.Close();
                    break;

                case "mnuEmotionAdd":
                    if (group == null)
                    {
                        break;
                    }
                    using (FormEmotion formEmotion = new FormEmotion(group))
                    {
                        if (formEmotion.ShowDialog(this) == DialogResult.OK)
                        {
                            // The emoticon is added to the group it carries, not to one read again
                            // from the selected tab; its row then appears through
                            // EmotionItemAdded.
                            formEmotion.Emotion.Group.Items.Add(formEmotion.Emotion);
                        }
                    }
                    break;

                case "mnuGroupAdd":
                case "mnuGroupRename":
                    if (mnu == this.mnuGroupRename && group == null)
                    {
                        break;
                    }
                    // The caption is the menu text plus "分组": "添加" gives "添加分组" and "重命名" gives
                    // "重命名分组".
                    using (FormInput formInput = new FormInput(mnu.Text + "分组", "分组名(空白表示默认分组)："))
                    {
                        if (formInput.ShowDialog(this) != DialogResult.OK)
                        {
                            break;
                        }
                        // Checked against all group names, so renaming a group to its own name is
                        // refused as well, and this dialog never lets two groups share a name.
                        if (this.emotionFile.Groups.Contains(formInput.Value))
                        {
                            Helper.ShowMessage(this, "分组名称已经存在。");
                        }
                        else if (mnu == this.mnuGroupAdd)
                        {
                            this.emotionFile.Groups.Add(formInput.Value);
                        }
                        else
                        {
                            // The tab's caption follows through EmotionGroupRenamed.
                            group.Name = formInput.Value;
                        }
                    }
                    break;

                case "mnuGroupDelete":
                    if (group != null)
                    {
                        // EmotionGroupRemoved then takes away and disposes the tab.
                        this.emotionFile.Groups.Remove(group);
                    }
                    break;

                case "mnuGroupMovFwd":
                    if (group != null)
                    {
                        // Only the model moves here; the tab follows through the moved event,
                        // which places it by the group's new index.
                        group.MoveForward();
                    }
                    break;

                case "mnuGroupMovBck":
                    if (group != null)
                    {
                        group.MoveBack();
                    }
                    break;
            }
        }

        #region EmotionFile events
        private void EmotionFile_EmotionGroupAdded(object sender, EmotionGroupEventArgs e)
        {
            // The new tab is appended last, and EmotionTabPage is given this form along with the
            // group.
            this.tabEmotions.TabPages.Add(new EmotionTabPage(this, e.EmotionGroup));
        }

        private void EmotionFile_EmotionGroupRemoved(object sender, EmotionGroupEventArgs e)
        {
            EmotionTabPage page = this.FindTab(e.EmotionGroup);
            if (page != null)
            {
                // Same focus step as in the moved handler, done before the page leaves the
                // control.
                this.tabEmotions.Select();
                this.tabEmotions.TabPages.Remove(page);
                // Removing a page from TabPages leaves it undisposed, so it is released here.
                page.Dispose();
            }
        }

        private void EmotionFile_EmotionGroupRenamed(object sender, EmotionGroupRenamedEventArgs e)
        {
            // Assumes the group has a tab; for a group without one, FindTab would return null
            // here.
            this.FindTab(e.EmotionGroup).Text = e.NewName;
        }

        /// <summary>
        /// A moved group's tab goes to the group's new place in the file. Before a tab is taken out,
        /// the focus goes to the TabControl: Mono's TabControl, losing the page that holds the
        /// focus, would read its selected tab past the end.
        /// </summary>
        private void EmotionFile_EmotionGroupMoved(object sender, EmotionGroupEventArgs e)
        {
            EmotionTabPage page = this.FindTab(e.EmotionGroup);
            this.tabEmotions.Select();
            this.tabEmotions.TabPages.Remove(page);
            // IndexOf is read after the model has moved. For example, when a group moves forward
            // from index 2 to 1, its tab is taken from place 2 and inserted at 1.
            this.tabEmotions.TabPages.Insert(this.emotionFile.Groups.IndexOf(e.EmotionGroup), page);
            // Reselected so the moved tab stays the one shown after being taken out and put back.
            this.tabEmotions.SelectedTab = page;
        }

        /// <summary>
        /// A group that has no tab yet (it is being added, or merged into another) gets its rows
        /// when its tab is made.
        /// </summary>
        private void EmotionFile_EmotionItemAdded(object sender, EmotionItemsEventArgs e)
        {
            EmotionTabPage page = this.FindTab(e.EmotionGroup);
            if (page != null)
            {
                // Rows are added one at a time, in the order the event lists them.
                foreach (EmotionItem item in e.EmotionItems)
                {
                    page.AddEmotion(item);
                }
            }
        }

        private void EmotionFile_EmotionItemRemoved(object sender, EmotionItemsEventArgs e)
        {
            EmotionTabPage page = this.FindTab(e.EmotionGroup);
            if (page != null)
            {
                // The whole list is handed over in one call.
                page.DeleteEmotion(e.EmotionItems);
            }
        }

        private void EmotionFile_EmotionItemMovedForward(object sender, EmotionItemEventArgs e)
        {
            // The tab is found through the item's own group and is assumed to exist.
            this.FindTab(e.EmotionItem.Group).MoveForwardEmotion(e.EmotionItem);
        }

        private void EmotionFile_EmotionItemMovedBack(object sender, EmotionItemEventArgs e)
        {
            this.FindTab(e.EmotionItem.Group).MoveBackEmotion(e.EmotionItem);
        }

        /// <summary>
        /// Only an emoticon that its group holds has a row to update.
        /// </summary>
        private void EmotionFile_EmotionItemShortCutKeyChanged(object sender, EmotionItemEventArgs e)
        {
            EmotionTabPage page = this.FindTab(e.EmotionItem.Group);
            if (page != null && e.EmotionItem.Group.Items.Contains(e.EmotionItem))
            {
                page.ModifyEmotion(e.EmotionItem);
            }
        }

        /// <summary>
        /// The emoticon leaves its old group and joins the new one; the rows follow through the
        /// removed and added events.
        /// </summary>
        private void EmotionFile_EmotionItemGroupChanged(object sender, EmotionItemGroupChangedEventArgs e)
        {
            // Removal comes first, so the emoticon is never in both groups between the two steps.
            e.OldGroup.Items.Remove(e.EmotionItem);
            e.NewGroup.Items.Add(e.EmotionItem);
        }

        private void EmotionFile_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar keeps its default range of 0 to 100, so the percentage is assigned as it
            // comes.
            this.progressBar.Value = e.ProgressPercentage;
        }

        private void EmotionFile_Completed(object sender, ProgressCompletedEventArgs e)
        {
            // For 12 emoticons in 3.456 seconds this shows "完成：12 个表情，用时 3.46 秒".
            this.lblStatus.Text = string.Format("完成：{0} 个表情，用时 {1:0.00} 秒", e.EmotionCount,
                                                e.ElapsedTime.TotalSeconds);
        }
        #endregion
    }
}
