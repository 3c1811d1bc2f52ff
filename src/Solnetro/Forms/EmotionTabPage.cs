/*
 * Shows one emotion group as owner-drawn list rows, one EmotionListViewItem per item, each keyed
 * by the item's ID so it can be found by key. Selection is mirrored into SelectedItems and the
 * first/last flags and announced through SelectedItemChanged. A preview box placed over the
 * hovered row passes clicks on to that row. Context menu commands reorder items through the model
 * on the UI thread, and delete or move to another group on a background STA thread through
 * SolnetroThread. The public row-updating methods can be called from any thread: each one re-runs
 * itself on the list's thread through Invoke before touching rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Solnetro.QQ;
using Solnetro.Util;

namespace Solnetro.Forms {
    internal class EmotionTabPage : TabPage {
        /// <summary>
        /// True while Ctrl is held down in the list, set by KeyDown and cleared by KeyUp; while it
        /// is set, the preview's left click keeps the current selection. Keys pressed while another
        /// control has focus do not change it.
        /// </summary>
        private bool isCtrl = false;
        /// <summary>
        /// Size each thumbnail is drawn at, 48x48 from the constructor, centred in each row's
        /// bounds.
        /// </summary>
        private Size picSize;
        /// <summary>
        /// Backing field for Group; UpdateListView reads it directly when rebuilding rows.
        /// </summary>
        private EmotionGroup group;
        private ContextMenuStrip ctxMnu;
        private ToolStripMenuItem ctxMnuMod;
        private ToolStripSeparator separator1;
        private ToolStripMenuItem ctxMnuMovFwd;
        private ToolStripMenuItem ctxMnuMovBck;
        private ToolStripSeparator separator2;
        private ToolStripMenuItem ctxMnuDel;
        private ToolStripMenuItem ctxMnuMovTo;
        private PictureBox pboxPreview;
        private ListView lvEmotions;
        private IContainer components;
        private ImageList imageList;

        /// <summary>
        /// Raised after the selection changes and after rows are deleted or items are moved to
        /// another group; handlers read SelectedItems and the first/last flags.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        public FormMain Owner { get; set; }

        public EmotionGroup Group {
            get {
                return this.group;
            }
            set {
                // A null or equal group is ignored. Otherwise the rows are rebuilt on a background
                // thread, and UpdateListView hands the work back through Invoke. Before the list
                // has a handle nothing can be handed back, so the rows are built on this thread.
                if (value != null && !value.Equals(this.group)) {
                    // Stored before any rebuild starts, so UpdateListView reads the new group.
                    this.group = value;
                    if (!this.lvEmotions.IsHandleCreated) {
                        this.UpdateListView();
                        return;
                    }
                    var t = new Thread(this.UpdateListView);
                    t.IsBackground = true;
                    t.Start();
                }
            }
        }

        /// <summary>
        /// Emotion items of the selected rows, kept up to date by ItemSelectionChanged. Its order
        /// is the order in which rows were selected, not list order, which is why the move commands
        /// sort it first.
        /// </summary>
        public List<EmotionItem> SelectedItems { get; private set; }
        /// <summary>
        /// Both flags are refreshed only while the list has rows; after the last row is removed
        /// they keep their old values. The context menu uses them to disable moving past either
        /// end.
        /// </summary>
        public bool IsSelectedLastItem { get; private set; }
        public bool IsSelectedFirstItem { get; private set; }

        /// <summary>
        /// A null group throws before any control exists. The owner is stored as given.
        /// </summary>
        public EmotionTabPage(FormMain owner, EmotionGroup group) {
            if (group == null) {
                throw new ArgumentNullException("group",
                        Solnetro.Properties.Resources.Msg_Invalid_Argument);
            }
            // Must run before Group is assigned, because the Group setter uses lvEmotions.
            this.InitializeComponent();

            // Created before the first rows appear, so the selection handlers always have a list
            // to update.
            this.SelectedItems = new List<EmotionItem>();

            this.Owner = owner;
            this.Group = group;
            // The tab caption and the control Name both come from the group's ToString.
            this.Text = group.ToString();
            this.Name = group.ToString();
            this.picSize = new Size(48, 48);
            this.DoubleBuffered = true;
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer setup: the list is owner-drawn with a 55x55 image list, and the preview box
        /// starts hidden and uses the same context menu that the list shows by hand on right click.
        /// The move-to item gets no Click handler, because its sub-items get one in ctxMnu_Opening.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.pboxPreview = new System.Windows.Forms.PictureBox();
            this.ctxMnu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ctxMnuMod = new System.Windows.Forms.ToolStripMenuItem();
            this.separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ctxMnuMovFwd = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMnuMovBck = new System.Windows.Forms.ToolStripMenuItem();
            this.separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ctxMnuDel = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMnuMovTo = new System.Windows.Forms.ToolStripMenuItem();
            this.lvEmotions = new System.Windows.Forms.ListView();
            ((System.ComponentModel.ISupportInitialize)(this.pboxPreview)).BeginInit();
            this.ctxMnu.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList.ImageSize = new System.Drawing.Size(55, 55);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // pboxPreview
            // 
            this.pboxPreview.BackColor = System.Drawing.Color.White;
            this.pboxPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pboxPreview.ContextMenuStrip = this.ctxMnu;
            this.pboxPreview.InitialImage = null;
            this.pboxPreview.Location = new System.Drawing.Point(25, 47);
            this.pboxPreview.Name = "pboxPreview";
            this.pboxPreview.Size = new System.Drawing.Size(65, 65);
            this.pboxPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pboxPreview.TabIndex = 1;
            this.pboxPreview.TabStop = false;
            this.pboxPreview.Visible = false;
            this.pboxPreview.MouseLeave += new System.EventHandler(this.pboxPreview_MouseLeave);
            this.pboxPreview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pboxPreview_MouseDown);
            // 
            // ctxMnu
            // 
            this.ctxMnu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctxMnuMod,
            this.separator1,
            this.ctxMnuMovFwd,
            this.ctxMnuMovBck,
            this.separator2,
            this.ctxMnuDel,
            this.ctxMnuMovTo});
            this.ctxMnu.Name = "ctxMnu";
            this.ctxMnu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ctxMnu.Size = new System.Drawing.Size(119, 126);
            this.ctxMnu.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMnu_Opening);
            // 
            // ctxMnuMod
            // 
            this.ctxMnuMod.Name = "ctxMnuMod";
            this.ctxMnuMod.Size = new System.Drawing.Size(118, 22);
            this.ctxMnuMod.Text = "修改";
            this.ctxMnuMod.Click += new System.EventHandler(this.ClickEvent_Handler);
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(115, 6);
            // 
            // ctxMnuMovFwd
            // 
            this.ctxMnuMovFwd.Name = "ctxMnuMovFwd";
            this.ctxMnuMovFwd.Size = new System.Drawing.Size(118, 22);
            this.ctxMnuMovFwd.Text = "向前移动";
            this.ctxMnuMovFwd.Click += new System.EventHandler(this.ClickEvent_Handler);
            // 
            // ctxMnuMovBck
            // 
            this.ctxMnuMovBck.Name = "ctxMnuMovBck";
            this.ctxMnuMovBck.Size = new System.Drawing.Size(118, 22);
            this.ctxMnuMovBck.Text = "向后移动";
            this.ctxMnuMovBck.Click += new System.EventHandler(this.ClickEvent_Handler);
            // 
            // separator2
            // 
            this.separator2.Name = "separator2";
            this.separator2.Size = new System.Drawing.Size(115, 6);
            // 
            // ctxMnuDel
            // 
            this.ctxMnuDel.Name = "ctxMnuDel";
            this.ctxMnuDel.Size = new System.Drawing.Size(118, 22);
            this.ctxMnuDel.Text = "删除";
            this.ctxMnuDel.Click += new System.EventHandler(this.ClickEvent_Handler);
            // 
            // ctxMnuMovTo
            // 
            this.ctxMnuMovTo.Name = "ctxMnuMovTo";
            this.ctxMnuMovTo.Size = new System.Drawing.Size(118, 22);
            this.ctxMnuMovTo.Text = "移动到";
            // 
            // lvEmotions
            // 
            this.lvEmotions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvEmotions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvEmotions.GridLines = true;
            this.lvEmotions.LargeImageList = this.imageList;
            this.lvEmotions.Location = new System.Drawing.Point(0, 0);
            this.lvEmotions.Margin = new System.Windows.Forms.Padding(0);
            this.lvEmotions.Name = "lvEmotions";
            this.lvEmotions.OwnerDraw = true;
            this.lvEmotions.Size = new System.Drawing.Size(200, 100);
            this.lvEmotions.TabIndex = 0;
            this.lvEmotions.UseCompatibleStateImageBehavior = false;
            this.lvEmotions.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvEmotions_MouseClick);
            this.lvEmotions.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.lvEmotions_DrawItem);
            this.lvEmotions.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.lvEmotions_ItemMouseHover);
            this.lvEmotions.SelectedIndexChanged += new System.EventHandler(this.lvEmotions_SelectedIndexChanged);
            this.lvEmotions.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvEmotions_ItemSelectionChanged);
            this.lvEmotions.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvEmotions_KeyUp);
            this.lvEmotions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvEmotions_KeyDown);
            // 
            // EmotionTabPage
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pboxPreview);
            this.Controls.Add(this.lvEmotions);
            ((System.ComponentModel.ISupportInitialize)(this.pboxPreview)).EndInit();
            this.ctxMnu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Because the preview hides on leave, it shows only while the pointer is over it; DrawItem
        /// also hides it on every repaint.
        /// </summary>
        private void pboxPreview_MouseLeave(object sender, EventArgs e) {
            this.pboxPreview.Visible = false;
        }

        /// <summary>
        /// The preview covers the hovered row, so clicks on it are passed to that row. Its Name
        /// holds the row key set on hover. A left click without Ctrl clears the selection first. A
        /// right click only adds the row, so the menu acts on the existing selection plus this row.
        /// A click on it gives the list the focus, as a click on the row itself would.
        /// </summary>
        private void pboxPreview_MouseDown(object sender, MouseEventArgs e) {
            this.Focus();
            if (e.Button == MouseButtons.Left) {
                if (!this.isCtrl) {
                    foreach (ListViewItem item in this.lvEmotions.SelectedItems) {
                        item.Selected = false;
                    }
                }

                // Setting Focused as well makes keyboard navigation continue from this row.
                this.lvEmotions.Items[pboxPreview.Name].Selected = true;
                this.lvEmotions.Items[pboxPreview.Name].Focused = true;
            }
            else if (e.Button == MouseButtons.Right) {
                this.lvEmotions.Items[pboxPreview.Name].Selected = true;
                this.lvEmotions.Items[pboxPreview.Name].Focused = true;
            }
        }

        private void lvEmotions_KeyDown(object sender, KeyEventArgs e) {
            // Ctrl+A selects every row; each change goes through ItemSelectionChanged, so
            // SelectedItems fills with all items.
            if (e.Control && e.KeyCode == Keys.A) {
                foreach (ListViewItem item in this.lvEmotions.Items) {
                    item.Selected = true;
                }
            }

            if (e.KeyCode == Keys.ControlKey) this.isCtrl = true;
        }

        private void lvEmotions_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.ControlKey) this.isCtrl = false;
        }

        /// <summary>
        /// Example: with five rows and rows 0 and 2 selected, IsSelectedFirstItem becomes true and
        /// IsSelectedLastItem false, so the menu disables moving forward and allows moving back.
        /// </summary>
        private void lvEmotions_SelectedIndexChanged(object sender, EventArgs e) {
            if (this.lvEmotions.Items.Count > 0) {
                this.IsSelectedFirstItem = this.lvEmotions.Items[0].Selected;
                this.IsSelectedLastItem = this.lvEmotions.Items[this.lvEmotions.Items.Count - 1].Selected;
            }
            
            if (this.SelectedItemChanged != null) {
                this.SelectedItemChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Keeps SelectedItems free of duplicates: an item is added only if absent and removed only
        /// if present, so a row reported twice in the same state changes nothing.
        /// </summary>
        private void lvEmotions_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
            var selIcon = e.Item as EmotionListViewItem;
            if (e.Item.Selected) {
                if (!this.SelectedItems.Contains(selIcon.Emotion)) {
                    this.SelectedItems.Add(selIcon.Emotion);
                }
            }
            else {
                if (this.SelectedItems.Contains(selIcon.Emotion)) {
                    this.SelectedItems.Remove(selIcon.Emotion);
                }
            }
        }

        /// <summary>
        /// Puts the preview over the hovered row and records the row key in the preview's Name for
        /// the click handler. Example: a row 75 wide and the 65-wide preview give an offset of (75
        /// - 65) / 2 = 5, which centres the preview horizontally at the row's top. GetFullPath
        /// resolves a relative OrgFile against the current directory.
        /// </summary>
        private void lvEmotions_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e) {
            var item = e.Item as EmotionListViewItem;

            if (item != null) {
                this.pboxPreview.Name = item.Name;
                this.pboxPreview.ImageLocation = Path.GetFullPath(item.Emotion.OrgFile);
                var loc = e.Item.Bounds.Location;
                loc.Offset((e.Item.Bounds.Width - pboxPreview.Width) / 2, 0);
                this.pboxPreview.Location = loc;
                this.pboxPreview.Visible = true;
            }
        }

        /// <summary>
        /// Draws each row by hand: a frame around a centred thumbnail, then the caption at the
        /// bottom centre except in Details view. Selected rows get a new 2-pixel blue pen, and
        /// other rows the 1-pixel stock aqua pen.
        /// </summary>
        private void lvEmotions_DrawItem(object sender, DrawListViewItemEventArgs e) {
            Pen pen = null;

            if ((e.State & ListViewItemStates.Selected) != 0) {
                pen = new Pen(Brushes.Blue, 2);
            }
            else {
                pen = Pens.Aqua;
            }

            var penWidth = (int)pen.Width;
            this.pboxPreview.Visible = false;
            var pos = new Point();
            {
                // Centring example: bounds at X 10 and width 75 with a 48-wide thumbnail give X =
                // 10 + (75 - 48) / 2 = 23; Y is computed the same way.
                pos.X = e.Bounds.Location.X + (e.Bounds.Width - this.picSize.Width) / 2;
                pos.Y = e.Bounds.Location.Y + (e.Bounds.Height - this.picSize.Height) / 2;
            }
            {
                // The frame sits one pen width outside the thumbnail on every side: with the
                // 2-pixel pen and the thumbnail at (23, 5), the frame starts at (21, 3) and
                // measures 52x52.
                var loc = new Point(pos.X - penWidth, pos.Y - penWidth);
                var size = new Size(this.picSize.Width + penWidth * 2, this.picSize.Height + penWidth * 2);
                e.Graphics.DrawRectangle(pen, new Rectangle(loc, size));
            }

            var item = e.Item as EmotionListViewItem;
            if (item != null) {
                // The image is loaded from its file on every paint and disposed at once, so the
                // file is not kept open between paints.
                using (var img = Image.FromFile(item.Emotion.OrgFile)) {
                    e.Graphics.DrawImage(img, pos.X, pos.Y,
                        this.picSize.Width, this.picSize.Height);
                }
            }
            if (this.lvEmotions.View != View.Details) {
                e.DrawText(TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter);
            }
            // Only the pen created above is disposed; the stock pen from Pens is shared and must
            // not be disposed.
            if (pen != Pens.Aqua) pen.Dispose();
        }

        private void lvEmotions_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                // The menu opens at the click point, relative to the list.
                this.ctxMnu.Show(this.lvEmotions, e.Location);
            }
        }

        /// <summary>
        /// Sets each command's availability from the current selection: modify needs exactly one
        /// selected item, and move-to needs more than one group in the file.
        /// </summary>
        private void ctxMnu_Opening(object sender, CancelEventArgs e) {
            this.ctxMnuMovFwd.Enabled = !this.IsSelectedFirstItem;
            this.ctxMnuMovBck.Enabled = !this.IsSelectedLastItem;
            this.ctxMnuMod.Enabled = this.SelectedItems.Count == 1;
            this.ctxMnuMovTo.Enabled = this.Group.EmotionFile != null && this.Group.EmotionFile.Groups.Count > 1;
            // The move-to sub-menu is rebuilt on every opening, and clearing it first keeps old
            // entries from piling up. Example: with groups A, B and C and this page showing B, it
            // lists A and C, each tagged with its group.
            this.ctxMnuMovTo.DropDownItems.Clear();
            if (this.Group != null && this.Group.EmotionFile != null) {
                foreach (var g in this.Group.EmotionFile.Groups) {
                    if (!g.Equals(this.Group)) {
                        var t = this.ctxMnuMovTo.DropDownItems.Add(g.ToString());
                        t.Name = g.ToString();
                        t.Tag = g;
                        // Sub-items share the main click handler, which recognises them by their
                        // EmotionGroup Tag.
                        t.Click += this.ClickEvent_Handler;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the menu item's Name. Modify and reordering run here on the UI thread;
        /// delete and move-to only build a SolnetroThread, which is started at the end.
        /// </summary>
        private void ClickEvent_Handler(object sender, EventArgs e) {
            if (sender is ToolStripMenuItem) {
                SolnetroThread thread = null;
                var mnu = (ToolStripMenuItem)sender;
                switch (mnu.Name) {
                    case "ctxMnuMovTo":
                        // Clicking the move-to parent itself does nothing; its sub-items do the
                        // work.
                        break;

                    case "ctxMnuMod": {
                            // Uses the list's first selected row; the menu enables this command
                            // only when exactly one item is selected. The dialog is modal and is
                            // disposed when it closes.
                            if (this.lvEmotions.SelectedItems[0] is EmotionListViewItem) {
                                var item = this.lvEmotions.SelectedItems[0] as EmotionListViewItem;
                                using (var fe = new FormEmotion(item.Emotion)) {
                                    fe.ShowDialog();
                                }
                            }
                        }
                        break;

                    case "ctxMnuMovFwd": {
                            // Moves run on the UI thread, on a snapshot in list order (front first
                            // here, back first below), through the model's own methods.
                            foreach (var item in this.SelectedItems.OrderBy(this.Group.Items.IndexOf).ToList()) {
                                // Front first matters: with A at index 3 and B at 4, A moves to 2
                                // and then B to 3, keeping their order. Starting with B would swap
                                // it with A, then move A forward again, leaving both where they
                                // began.
                                item.MoveForward();
                            }
                        }
                        break;

                    case "ctxMnuMovBck": {
                            // Back first, mirroring the case above: the item nearest the end moves
                            // first, so it does not swap with another selected item that is also
                            // moving.
                            foreach (var item in this.SelectedItems.OrderByDescending(this.Group.Items.IndexOf).ToList()) {
                                item.MoveBack();
                            }
                        }
                        break;

                    case "ctxMnuDel": {
                            // The worker gets a snapshot, not the live selection list. It removes
                            // the items from the group; the rows go through the file's event.
                            var items = new List<EmotionItem>(this.SelectedItems);
                            // The cast turns the method group into a Delegate that SolnetroThread
                            // can call through DynamicInvoke, with the copied list as its one
                            // argument.
                            thread = new SolnetroThread(
                                (SolnetroDelegate<IEnumerable<EmotionItem>>)this.Group.Items.RemoveRange,
                                items);

                        }
                        break;

                    default: {
                            // Only move-to sub-items carry an EmotionGroup Tag; they get a worker
                            // that moves a copy of the selection from this group to the tagged
                            // one.
                            if (mnu.Tag is EmotionGroup)
                                thread = new SolnetroThread((SolnetroDelegate<List<EmotionItem>, EmotionGroup, EmotionGroup>)this.MoveEmotion, new List<EmotionItem>(this.SelectedItems), this.Group, mnu.Tag as EmotionGroup);
                        }
                        break;
                }

                // Only delete and move-to leave a thread to start. It is a background thread, so
                // it does not keep the process alive, and it is set to STA before Start, which the
                // apartment setting requires.
                if (thread != null) {
                    var t = new Thread(thread.Run);
                    t.SetApartmentState(ApartmentState.STA);
                    t.IsBackground = true;
                    t.Start();
                }
            }
        }

        public void HideContextMenu() {
            this.ctxMnu.Hide();
        }

        /// <summary>
        /// Off the list's thread, Invoke re-runs this method on that thread and waits for it. On
        /// the list's thread it clears every row and adds one row per item, in the group's order.
        /// </summary>
        public void UpdateListView() {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate(this.UpdateListView);
                this.lvEmotions.Invoke(d);
            }
            else {
                if (this.Group != null) {
                    this.lvEmotions.Items.Clear();
                    this.AddEmotion(this.group.Items);
                }
            }
        }

        /// <summary>
        /// Hides the inherited Focus: a call through an EmotionTabPage reference focuses the list,
        /// while a call through a Control reference still reaches the base method.
        /// </summary>
        public void Focus() {
            this.lvEmotions.Focus();
        }

        /// <summary>
        /// Removes the row keyed by the item's ID and drops the item from the selection;
        /// RemoveByKey does nothing when no row has that key. The preview is hidden because it may
        /// sit over the removed row.
        /// </summary>
        public void DeleteEmotion(EmotionItem item) {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<EmotionItem>(this.DeleteEmotion);
                this.lvEmotions.Invoke(d, item);
            }
            else {
                this.lvEmotions.Items.RemoveByKey(item.ID);
                this.SelectedItems.Remove(item);
                pboxPreview.Visible = false;
                if (this.SelectedItemChanged != null) {
                    this.SelectedItemChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Batch form: removes each row by key, then clears the whole selection rather than
        /// removing item by item, and raises SelectedItemChanged once.
        /// </summary>
        public void DeleteEmotion(IEnumerable<EmotionItem> items) {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<IEnumerable<EmotionItem>>(this.DeleteEmotion);
                this.lvEmotions.Invoke(d, items);
            }
            else {
                foreach (var item in items) {
                    this.lvEmotions.Items.RemoveByKey(item.ID);
                }
                this.SelectedItems.Clear();
                pboxPreview.Visible = false;
                if (this.SelectedItemChanged != null) {
                    this.SelectedItemChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Only the caption changes. The image needs no update here, because DrawItem reads the
        /// item's file on each paint.
        /// </summary>
        public void ModifyEmotion(EmotionItem item) {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<EmotionItem>(this.ModifyEmotion);
                this.lvEmotions.Invoke(d, item);
            }
            else {
                var lvItem = this.lvEmotions.Items[item.ID];
                lvItem.Text = item.ShortCutKey;
            }
        }

        /// <summary>
        /// Adds the selected items to the given group and clears the selection, but does not remove
        /// them from this group. Nothing happens for a null group or an empty selection.
        /// </summary>
        public void MoveEmotionTo(EmotionGroup group) {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<EmotionGroup>(this.MoveEmotionTo);
                this.lvEmotions.Invoke(d, group);
            }
            else {
                if (group == null || this.SelectedItems.Count == 0) return;
                group.Items.AddRange(this.SelectedItems);
                this.SelectedItems.Clear();
                if (this.SelectedItemChanged != null) {
                    this.SelectedItemChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread started from the menu. On a copy of the list, the items are
        /// removed from the source before they are added to the target.
        /// </summary>
        private void MoveEmotion(List<EmotionItem> items, EmotionGroup from, EmotionGroup to) {
            if (from != null && to != null) {
                var itms = new List<EmotionItem>(items);
                from.Items.RemoveRange(itms);
                to.Items.AddRange(itms);
            }
        }

        /// <summary>
        /// Rows stay in place and their contents swap: with X in row 2 and Y in row 3, row 2 takes
        /// Y and its key and is deselected, and row 3 takes X and its key and is selected. The
        /// Selected changes pass through ItemSelectionChanged, so SelectedItems follows the moved
        /// item.
        /// </summary>
        public void MoveBackEmotion(EmotionItem item) {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<EmotionItem>(this.MoveBackEmotion);
                this.lvEmotions.Invoke(d, item);
            }
            else {
                var cItem = this.lvEmotions.Items[item.ID] as EmotionListViewItem;
                // Precondition: the item is not in the last row; the menu disables moving back
                // when the last row is selected.
                var tItem = this.lvEmotions.Items[cItem.Index + 1] as EmotionListViewItem;
                if (cItem != null && tItem != null) {
                    var bfItem = cItem.Emotion;
                    cItem.Emotion = tItem.Emotion;
                    cItem.Name = tItem.Emotion.ID;
                    cItem.Selected = false;
                    tItem.Emotion = bfItem;
                    tItem.Name = bfItem.ID;
                    tItem.Selected = true;
                }
            }
        }

        /// <summary>
        /// Mirror of MoveBackEmotion, swapping with the row before it; the item must not be in the
        /// first row.
        /// </summary>
        public void MoveForwardEmotion(EmotionItem item) {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<EmotionItem>(this.MoveForwardEmotion);
                this.lvEmotions.Invoke(d, item);
            }
            else {
                var cItem = this.lvEmotions.Items[item.ID] as EmotionListViewItem;
                var tItem = this.lvEmotions.Items[cItem.Index - 1] as EmotionListViewItem;

                if (cItem != null && tItem != null) {
                    var bfItem = cItem.Emotion;
                    cItem.Emotion = tItem.Emotion;
                    cItem.Name = tItem.Emotion.ID;
                    cItem.Selected = false;
                    tItem.Emotion = bfItem;
                    tItem.Name = bfItem.ID;
                    tItem.Selected = true;
                }
            }
        }

        /// <summary>
        /// Selecting each row raises ItemSelectionChanged, so SelectedItems ends up holding every
        /// item.
        /// </summary>
        public void SelectAllItems() {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate(this.SelectAllItems);
                this.lvEmotions.Invoke(d);
            }
            else {
                foreach (ListViewItem item in this.lvEmotions.Items) {
                    item.Selected = true;
                }
            }
        }

        /// <summary>
        /// 탭 페이지에 새로운 표정팩 아이템을 추가합니다.
        /// </summary>
        /// <param name="emotion">표정팩 아이템</param>
        public void AddEmotion(EmotionItem emotion) {
            // An item whose ID already has a row is skipped, so adding the same item twice leaves
            // one row.
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<EmotionItem>(this.AddEmotion);
                this.lvEmotions.Invoke(d, emotion);
            }
            else {
                if (this.lvEmotions.Items.ContainsKey(emotion.ID)) return;
                var item = new EmotionListViewItem();
                item.Emotion = emotion;
                item.Name = emotion.ID;
                item.Text = emotion.ShortCutKey;
                this.lvEmotions.Items.Add(item);
            }
        }

        /// <summary>
        /// Builds all rows first and adds them in one AddRange call. Unlike the single form, it
        /// does not skip IDs that already have rows. The sequence is walked twice, by Count() and
        /// by the loop, so it must yield the same items both times.
        /// </summary>
        public void AddEmotion(IEnumerable<EmotionItem> items) {
            if (this.lvEmotions.InvokeRequired) {
                var d = new SolnetroDelegate<IEnumerable<EmotionItem>>(this.AddEmotion);
                this.lvEmotions.Invoke(d, items);
            }
            else {
                var temp = new EmotionListViewItem[items.Count()];
                var i = 0;
                foreach (var item in items) {
                    var lvItem = new EmotionListViewItem();
                    lvItem.Emotion = item;
                    lvItem.Name = item.ID;
                    lvItem.Text = item.ShortCutKey;
                    temp[i++] = lvItem;
                }
                this.lvEmotions.Items.AddRange(temp);
            }
        }
    }
}
