/*
 * A dialog either edits an existing emoticon item or adds an image as a new emoticon to a group's
 * emotion file. The item constructor fills the fields from the item and disables browsing; the
 * group constructor leaves Emotion null for adding. Load fills the group list from the group's
 * EmotionFile and selects the starting group. The shortcut box's Tag holds a flag for whether the
 * box has real text or a gray placeholder. Load, Enter, Leave and Browse update that flag and then
 * redraw the box, and OK reads it before saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Solnetro.QQ;

namespace Solnetro.Forms
{
    public class FormEmotion : FormBase
    {
        /// <summary>
        /// The image files that can become emoticons, for the open dialogs.
        /// </summary>
        internal const string ImageFilter = "图片文件(*.jpg;*.jpeg;*.bmp;*.gif;*.png)|*.jpg;*.jpeg;*.bmp;*.gif;*.png|*.jpg;*.jpeg|*.jpg;*.jpeg|*.bmp|*.bmp|*.png|*.png";

        private IContainer components;
        private LinkLabel linkGrpAdd;
        private Button btnCancel;
        private Button btnOK;
        private TextBox tboxName;
        private Label lblFaceName;
        private TextBox tboxShortCutKey;
        private Label lblShortCutKey;
        private ComboBox cboxGroup;
        private Label lblGroup;
        private Label lblImagePath;
        private Button btnBrowse;
        private TextBox tboxImagePath;
        private PictureBox picBoxPreview;
        /// <summary>
        /// The group passed in, or the edited item's group. Its EmotionFile supplies the group list
        /// and receives new images and new groups.
        /// </summary>
        private EmotionGroup group;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.linkGrpAdd = new System.Windows.Forms.LinkLabel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.tboxName = new System.Windows.Forms.TextBox();
            this.lblFaceName = new System.Windows.Forms.Label();
            this.tboxShortCutKey = new System.Windows.Forms.TextBox();
            this.lblShortCutKey = new System.Windows.Forms.Label();
            this.cboxGroup = new System.Windows.Forms.ComboBox();
            this.lblGroup = new System.Windows.Forms.Label();
            this.lblImagePath = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.tboxImagePath = new System.Windows.Forms.TextBox();
            this.picBoxPreview = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // linkGrpAdd
            // 
            this.linkGrpAdd.AutoSize = true;
            this.linkGrpAdd.Location = new System.Drawing.Point(313, 87);
            this.linkGrpAdd.Name = "linkGrpAdd";
            this.linkGrpAdd.Size = new System.Drawing.Size(77, 12);
            this.linkGrpAdd.TabIndex = 25;
            this.linkGrpAdd.TabStop = true;
            this.linkGrpAdd.Text = "添加新的分组";
            this.linkGrpAdd.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkGrpAdd_LinkClicked);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(313, 209);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(232, 209);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 13;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // tboxName
            // 
            this.tboxName.Location = new System.Drawing.Point(121, 178);
            this.tboxName.Name = "tboxName";
            this.tboxName.Size = new System.Drawing.Size(267, 21);
            this.tboxName.TabIndex = 24;
            // 
            // lblFaceName
            // 
            this.lblFaceName.AutoSize = true;
            this.lblFaceName.BackColor = System.Drawing.Color.Transparent;
            this.lblFaceName.Location = new System.Drawing.Point(121, 162);
            this.lblFaceName.Name = "lblFaceName";
            this.lblFaceName.Size = new System.Drawing.Size(101, 12);
            this.lblFaceName.TabIndex = 23;
            this.lblFaceName.Text = "表情名称(可选)：";
            // 
            // tboxShortCutKey
            // 
            this.tboxShortCutKey.Location = new System.Drawing.Point(121, 134);
            this.tboxShortCutKey.MaxLength = 6;
            this.tboxShortCutKey.Name = "tboxShortCutKey";
            this.tboxShortCutKey.Size = new System.Drawing.Size(267, 21);
            this.tboxShortCutKey.TabIndex = 22;
            this.tboxShortCutKey.Tag = "false";
            this.tboxShortCutKey.Leave += new System.EventHandler(this.tboxShortCutKey_Leave);
            this.tboxShortCutKey.Enter += new System.EventHandler(this.tboxShortCutKey_Enter);
            // 
            // lblShortCutKey
            // 
            this.lblShortCutKey.AutoSize = true;
            this.lblShortCutKey.BackColor = System.Drawing.Color.Transparent;
            this.lblShortCutKey.Location = new System.Drawing.Point(121, 118);
            this.lblShortCutKey.Name = "lblShortCutKey";
            this.lblShortCutKey.Size = new System.Drawing.Size(125, 12);
            this.lblShortCutKey.TabIndex = 21;
            this.lblShortCutKey.Text = "键盘快捷方式(可选)：";
            // 
            // cboxGroup
            // 
            this.cboxGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboxGroup.FormattingEnabled = true;
            this.cboxGroup.Location = new System.Drawing.Point(121, 84);
            this.cboxGroup.Name = "cboxGroup";
            this.cboxGroup.Size = new System.Drawing.Size(186, 20);
            this.cboxGroup.TabIndex = 20;
            // 
            // lblGroup
            // 
            this.lblGroup.AutoSize = true;
            this.lblGroup.BackColor = System.Drawing.Color.Transparent;
            this.lblGroup.Location = new System.Drawing.Point(121, 64);
            this.lblGroup.Name = "lblGroup";
            this.lblGroup.Size = new System.Drawing.Size(41, 12);
            this.lblGroup.TabIndex = 19;
            this.lblGroup.Text = "分组：";
            // 
            // lblImagePath
            // 
            this.lblImagePath.AutoSize = true;
            this.lblImagePath.BackColor = System.Drawing.Color.Transparent;
            this.lblImagePath.Location = new System.Drawing.Point(121, 12);
            this.lblImagePath.Name = "lblImagePath";
            this.lblImagePath.Size = new System.Drawing.Size(65, 12);
            this.lblImagePath.TabIndex = 18;
            this.lblImagePath.Text = "指定图片：";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(313, 30);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 17;
            this.btnBrowse.Text = "浏览";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // tboxImagePath
            // 
            this.tboxImagePath.Location = new System.Drawing.Point(121, 31);
            this.tboxImagePath.Name = "tboxImagePath";
            this.tboxImagePath.ReadOnly = true;
            this.tboxImagePath.Size = new System.Drawing.Size(186, 21);
            this.tboxImagePath.TabIndex = 15;
            // 
            // picBoxPreview
            // 
            this.picBoxPreview.BackColor = System.Drawing.Color.White;
            this.picBoxPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picBoxPreview.InitialImage = null;
            this.picBoxPreview.Location = new System.Drawing.Point(12, 12);
            this.picBoxPreview.Name = "picBoxPreview";
            this.picBoxPreview.Size = new System.Drawing.Size(100, 100);
            this.picBoxPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picBoxPreview.TabIndex = 14;
            this.picBoxPreview.TabStop = false;
            // 
            // FormEmotion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(399, 243);
            this.Controls.Add(this.linkGrpAdd);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tboxName);
            this.Controls.Add(this.lblFaceName);
            this.Controls.Add(this.tboxShortCutKey);
            this.Controls.Add(this.lblShortCutKey);
            this.Controls.Add(this.cboxGroup);
            this.Controls.Add(this.lblGroup);
            this.Controls.Add(this.lblImagePath);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.tboxImagePath);
            this.Controls.Add(this.picBoxPreview);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEmotion";
            this.ShowInTaskbar = false;
            this.Text = "";
            this.Load += new System.EventHandler(this.FormEmotion_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxPreview)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// 设置 <see cref="FormEmotion"/> 类的新实例。
        /// </summary>
        /// <param name="emotion">自定义QQ表情。</param>
        /// <exception cref="ArgumentNullException"><paramref name="emotion"/> 为 null。</exception>
        /// <exception cref="ArgumentException"><see cref="EmotionItem.Group"/> 为 null。
        /// -或-
        /// <see cref="EmotionItem.EmotionFile"/> 为 null。
        /// </exception>
        public FormEmotion(EmotionItem emotion)
        {
            // EmotionFile must be set because Load and the OK and link handlers read it through
            // the group.
            if (emotion == null)
            {
                throw new ArgumentNullException("emotion", "cannnot be null");
            }
            if (emotion.Group == null)
            {
                throw new ArgumentException("cannnot be null", "emotion.Group");
            }
            if (emotion.EmotionFile == null)
            {
                throw new ArgumentException("cannnot be null", "emotion.EmotionFile");
            }
            this.InitializeComponent();
            this.Text = "修改自定义QQ表情";
            this.Emotion = emotion;
            this.group = emotion.Group;
            // In edit mode the image cannot be replaced, so tboxImagePath stays empty and only
            // group, name and shortcut can change.
            this.btnBrowse.Enabled = false;
            this.picBoxPreview.ImageLocation = emotion.OrgFile;
            // The combo has no items yet at this point; Load fills it and selects this.group,
            // which is the same group.
            this.cboxGroup.SelectedItem = emotion.Group;
            this.tboxShortCutKey.Text = emotion.ShortCutKey;
            this.tboxName.Text = emotion.Name;
        }
        /// <summary>
        /// 设置 <see cref="FormEmotion"/> 类的新实例。
        /// </summary>
        /// <param name="group">组。</param>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> 为 null。</exception>
        /// <exception cref="ArgumentException"><see cref="EmotionGroup.EmotionFile"/> 为 null。
        /// </exception>
        public FormEmotion(EmotionGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group", "cannnot be null");
            }
            if (group.EmotionFile == null)
            {
                throw new ArgumentException("cannnot be null", "group.EmotionFile");
            }
            this.InitializeComponent();
            this.Text = "修改自定义QQ表情";
            // Emotion stays null here, and btnOK_Click takes that as the sign to add a new item
            // instead of editing one.
            this.group = group;
        }
        #region 属性
        /// <summary>
        /// 用户自定义的QQ表情。
        /// </summary>
        public EmotionItem Emotion { get; private set; }
        #endregion

        #region 处理事件
        #region 窗体事件
        /// <summary>
        /// 处理 Load 事件。
        /// </summary>
        private void FormEmotion_Load(object sender, EventArgs e)
        {
            // The groups are copied into an array so they can be passed to AddRange in one call.
            EmotionGroup[] groups = new EmotionGroup[this.group.EmotionFile.Groups.Count];
            this.group.EmotionFile.Groups.CopyTo(groups, 0);
            this.cboxGroup.Items.AddRange(groups);
            this.cboxGroup.SelectedItem = this.group;
            // The flag is true only for an edited item whose shortcut is non-empty, so add mode
            // starts with the placeholder.
            tboxShortCutKey.Tag = Emotion != null && Emotion.ShortCutKey.Length > 0;
            setTboxShortCutKeyDefaultText();
        }
        #region 控件事件
        private string tboxShortCutKeyDefaultText = "最多六个字符";
        /// <summary>
        /// With no Tag this does nothing. A false flag clears the box while it has focus, so the
        /// user types into an empty box, and shows the gray placeholder otherwise. A true flag
        /// keeps the text and restores the normal color.
        /// </summary>
        private void setTboxShortCutKeyDefaultText()
        {
            if (tboxShortCutKey.Tag == null)
            {
                return;
            }
            // Convert.ToBoolean accepts both the designer's string "false" and the boxed bool that
            // the handlers store.
            Boolean value = Convert.ToBoolean(tboxShortCutKey.Tag);
            if (!value)
            {
                if (tboxShortCutKey == this.ActiveControl)
                {
                    tboxShortCutKey.Text = string.Empty;
                }
                else
                {
                    tboxShortCutKey.Text = tboxShortCutKeyDefaultText;
                    tboxShortCutKey.ForeColor = Color.Gray;
                }
            }
            else
            {
                tboxShortCutKey.ForeColor = SystemColors.ControlText;
            }
        }
        /// <summary>
        /// 处理 Click 事件。
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (Emotion == null)
            {
                // The image path and the selected combo group go to the emotion file, which
                // creates and returns the item.
                Emotion = group.EmotionFile.AddImageAsEmotion(tboxImagePath.Text, (EmotionGroup)cboxGroup.SelectedItem);
                // No image chosen: nothing is added, and the dialog does not answer OK.
                if (Emotion == null)
                {
                    // Button.OnClick already set the form's result to the button's OK, so setting
                    // None here keeps the modal form open.
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            else if (!Emotion.Group.Equals(cboxGroup.SelectedItem))
            {
                // Assigning Group only when it differs avoids reassigning an item to the group it
                // is already in.
                Emotion.Group = (EmotionGroup)cboxGroup.SelectedItem;
            }
            Emotion.Name = tboxName.Text;
            // A false flag means the box holds the placeholder or nothing, so an empty shortcut is
            // stored and the placeholder text is never saved.
            Emotion.ShortCutKey = (Boolean)tboxShortCutKey.Tag ? tboxShortCutKey.Text : string.Empty;
            DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// 处理 Click 事件。
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        /// <summary>
        /// 处理 Enter 事件。
        /// </summary>
        private void tboxShortCutKey_Enter(object sender, EventArgs e)
        {
            // Restoring the color before the redraw matters because the redraw clears the text
            // only when the box is the active control.
            tboxShortCutKey.ForeColor = SystemColors.ControlText;
            setTboxShortCutKeyDefaultText();
        }
        /// <summary>
        /// 处理 Leave 事件。
        /// </summary>
        private void tboxShortCutKey_Leave(object sender, EventArgs e)
        {
            // Trimming decides the flag. For example, "  ab " becomes "ab" with the flag true,
            // while all spaces become empty, the flag turns false and the placeholder returns.
            tboxShortCutKey.Text = tboxShortCutKey.Text.Trim();
            tboxShortCutKey.Tag = tboxShortCutKey.Text.Length > 0;
            setTboxShortCutKeyDefaultText();
        }
        /// <summary>
        /// 处理 Click 事件。
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = ImageFilter;
                dialog.Title = "打开";
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.tboxImagePath.Text = dialog.FileName;
                    this.picBoxPreview.ImageLocation = dialog.FileName;
                    // The name comes from the file name without its extension.
                    this.tboxName.Text = Path.GetFileNameWithoutExtension(dialog.FileName);
                    // 设置快捷键。
                    if (this.tboxName.Text.Length > 6)
                    {
                        // The shortcut takes the first six characters of the name to match
                        // MaxLength 6. For example, "smiling_cat.png" gives the name "smiling_cat"
                        // and the shortcut "smilin".
                        this.tboxShortCutKey.Text = this.tboxName.Text.Substring(0, 6);
                    }
                    else
                    {
                        this.tboxShortCutKey.Text = this.tboxName.Text;
                    }
                    // The flag is set so the text just filled in counts as a real shortcut and not
                    // as the placeholder.
                    tboxShortCutKey.Tag = true;
                    setTboxShortCutKeyDefaultText();
                }
            }
        }
        /// <summary>
        /// 处理 LinkClicked 事件。
        /// </summary>
        private void linkGrpAdd_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (FormInput formInput = new FormInput("添加新的分组", "分组名(空白表示默认分组)："))
            {
                if (formInput.ShowDialog() == DialogResult.OK)
                {
                    // Groups is checked for the entered value before anything is created; when it
                    // is found, only a message is shown.
                    if (this.group.EmotionFile.Groups.Contains(formInput.Value))
                    {
                        MessageBox.Show("分组名称已经存在。", "QQ表情管理", MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        // The new group is added to the file's Groups and to the combo, then
                        // selected so OK files the emoticon under it. This local variable hides
                        // the field.
                        EmotionGroup group = new EmotionGroup(formInput.Value);
                        this.group.EmotionFile.Groups.Add(group);
                        this.cboxGroup.Items.Add(group);
                        this.cboxGroup.SelectedItem = group;
                    }
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
