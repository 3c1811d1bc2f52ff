/*
 * A modal dialog that collects where and under what names images are saved: either each file keeps
 * its current name, or files get a shared prefix plus a zero-padded running number. The
 * constructor builds the controls, then init fills them from the user settings; the radio and text
 * handlers keep the inputs, the OK button and a sample filename in step. On OK, DoOK writes the
 * choices back to the settings and copies them into the public read-only properties for the caller
 * to read once the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Solnetro.Properties;

namespace Solnetro.Forms
{
    public class FormSaveImage : FormBase
    {
        /// <summary>
        /// These keys index Settings.Default by name, so each must match a setting property
        /// exactly; the bool ones are cast directly and rely on the settings defaults
        /// ("True"/"False") being present.
        /// </summary>
        public const string SAVE_FOLDER_PATH      = "SaveFolderPath";
        public const string SAVE_CURR_STRING      = "SaveCurrString";
        public const string SAVE_NEW_STRING       = "SaveNewString";
        public const string SAVE_NUMBER_INDEX     = "SaveNumberIndex";
        public const string IS_USE_CURR_FILENAME  = "IsUseCurrFileName";
        public const string IS_SAVE_NUMBER_INDEX  = "IsSaveNumberIndex";

        private System.ComponentModel.IContainer components;
        private GroupBox gboxSaveFolder;
        private GroupBox gboxFile;
        private Button btnBrowse;
        private TextBox tboxSaveFolderPath;
        private Label lblNewNumber;
        private Label lblNewString;
        private TextBox tboxNewString;
        private RadioButton rbtnNewFileName;
        private RadioButton rbtnCurrFileName;
        private NumberTextBox tboxNewNumber;
        private Button btnOK;
        private Button btnCancel;
        private Label lblSample;
        private CheckBox cboxIsSaveNumberIndex;


        /// <summary>
        /// Assigned only in DoOK, so they hold values only after OK was clicked.
        /// </summary>
        public string SaveFolderPath { get; private set; }
        public bool UseNewFileName { get; private set; }
        public string NewPrefixString { get; private set; }
        public string NewIndexFormat { get; private set; }

        public FormSaveImage()
        {
            InitializeComponent();

            init();
        }

        private void init()
        {
            string path = Settings.Default[SAVE_FOLDER_PATH] as string;
            bool usecurr = (bool)Settings.Default[IS_USE_CURR_FILENAME];

            if (string.IsNullOrEmpty(path))
            {
                // An unset or empty saved path falls back to the user's Pictures folder.
                tboxSaveFolderPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            else
            {
                tboxSaveFolderPath.Text = path;
            }
            

            // Checking a radio button raises RadioButton_CheckedChanged, which also sets OK's
            // enabled state from tboxNewNumber before that box is filled below.
            rbtnCurrFileName.Checked = usecurr;
            rbtnNewFileName.Checked = lblNewNumber.Enabled = lblNewString.Enabled =
            tboxNewString.Enabled = tboxNewNumber.Enabled = cboxIsSaveNumberIndex.Enabled = !usecurr;

            tboxNewString.Text = (string)Settings.Default[SAVE_NEW_STRING];
            tboxNewNumber.Text = (string)Settings.Default[SAVE_NUMBER_INDEX];
            cboxIsSaveNumberIndex.Checked = (bool)Settings.Default[IS_SAVE_NUMBER_INDEX];
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;

            if (btn == null)
            {
                return;
            }

            // Dispatch is by control Name, so renaming a button in the designer silently routes
            // its click to the empty default case.
            switch (btn.Name)
            {
                case "btnBrowse":
                    {
                        BrowseFolder();
                    }
                    break;
                case "btnOK":
                    {
                        DoOK();
                    }
                    break;
                case "btnCancel":
                    {
                        DoCancel();
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }

        private void BrowseFolder()
        {
            using (FolderBrowserDialog folder = new FolderBrowserDialog())
            {
                // Passing Owner parents the folder dialog to the window that owns this form; the
                // path box is disabled, so browsing is the only way to change it.
                if (DialogResult.OK == folder.ShowDialog(Owner))
                {
                    tboxSaveFolderPath.Text = folder.SelectedPath;
                }
            }
        }

        private void DoOK()
        {
            Settings.Default[SAVE_FOLDER_PATH] = tboxSaveFolderPath.Text;
            Settings.Default[IS_USE_CURR_FILENAME] = rbtnCurrFileName.Checked;
            Settings.Default[SAVE_NEW_STRING] = tboxNewString.Text;
            // The number is kept only when the checkbox is ticked, so the next init shows an empty
            // number box otherwise.
            Settings.Default[SAVE_NUMBER_INDEX] = cboxIsSaveNumberIndex.Checked ? tboxNewNumber.Text : string.Empty;
            Settings.Default[IS_SAVE_NUMBER_INDEX] = cboxIsSaveNumberIndex.Checked;
            Settings.Default.Save();

            SaveFolderPath = tboxSaveFolderPath.Text;
            UseNewFileName = rbtnNewFileName.Checked;

            // With the current-name option chosen, NewPrefixString and NewIndexFormat are not
            // assigned and keep their earlier values.
            if (UseNewFileName)
            {
                NewPrefixString = tboxNewString.Text;
                NewIndexFormat = tboxNewNumber.Text;
            }
        }

        /// <summary>
        /// btnCancel's DialogResult closes the dialog; nothing is written to settings.
        /// </summary>
        private void DoCancel()
        {
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            lblNewString.Enabled = lblNewNumber.Enabled = tboxNewString.Enabled = tboxNewNumber.Enabled = cboxIsSaveNumberIndex.Enabled = rbtnNewFileName.Checked;

            // OK requires either the current-name option or a non-empty number for renaming.
            btnOK.Enabled = rbtnCurrFileName.Checked || (rbtnNewFileName.Checked && !String.IsNullOrEmpty(tboxNewNumber.Text));
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            bool hasNumber = !String.IsNullOrEmpty(tboxNewNumber.Text);
            btnOK.Enabled = rbtnCurrFileName.Checked || hasNumber;

            if (hasNumber)
            {
                lblSample.Visible = true;
                
                // The index width comes from the typed length: "0007" gives format "D4", so 7
                // prints as "0007" and the next as "0008", e.g. "IMG_0007.jpg, IMG_0008.jpg".
                string newFormat = string.Format("D{0}", tboxNewNumber.Text.Length);
                int index = Convert.ToInt32(tboxNewNumber.Text);

                lblSample.Text = string.Format("例：{0}{1}.jpg, {0}{2}.jpg...", tboxNewString.Text, index.ToString(newFormat), (++index).ToString(newFormat));
            }
            else
            {
                // The sample is reset to its bare prefix text but its visibility is left
                // unchanged.
                lblSample.Text = "例：";
            }
        }

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
        /// <summary>
        /// Lays out the controls and wires the Click, CheckedChanged and TextChanged handlers; OK
        /// and Cancel are also the form's Accept and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.gboxSaveFolder = new System.Windows.Forms.GroupBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.tboxSaveFolderPath = new System.Windows.Forms.TextBox();
            this.gboxFile = new System.Windows.Forms.GroupBox();
            this.cboxIsSaveNumberIndex = new System.Windows.Forms.CheckBox();
            this.lblSample = new System.Windows.Forms.Label();
            this.tboxNewNumber = new Solnetro.Forms.NumberTextBox();
            this.lblNewNumber = new System.Windows.Forms.Label();
            this.lblNewString = new System.Windows.Forms.Label();
            this.tboxNewString = new System.Windows.Forms.TextBox();
            this.rbtnNewFileName = new System.Windows.Forms.RadioButton();
            this.rbtnCurrFileName = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gboxSaveFolder.SuspendLayout();
            this.gboxFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // gboxSaveFolder
            // 
            this.gboxSaveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gboxSaveFolder.BackColor = System.Drawing.Color.Transparent;
            this.gboxSaveFolder.Controls.Add(this.btnBrowse);
            this.gboxSaveFolder.Controls.Add(this.tboxSaveFolderPath);
            this.gboxSaveFolder.Location = new System.Drawing.Point(12, 13);
            this.gboxSaveFolder.Name = "gboxSaveFolder";
            this.gboxSaveFolder.Size = new System.Drawing.Size(456, 70);
            this.gboxSaveFolder.TabIndex = 0;
            this.gboxSaveFolder.TabStop = false;
            this.gboxSaveFolder.Text = "保存文件夹";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(364, 26);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "浏览";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.Button_Click);
            // 
            // tboxSaveFolderPath
            // 
            this.tboxSaveFolderPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tboxSaveFolderPath.Enabled = false;
            this.tboxSaveFolderPath.Location = new System.Drawing.Point(16, 27);
            this.tboxSaveFolderPath.Name = "tboxSaveFolderPath";
            this.tboxSaveFolderPath.Size = new System.Drawing.Size(331, 21);
            this.tboxSaveFolderPath.TabIndex = 0;
            // 
            // gboxFile
            // 
            this.gboxFile.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gboxFile.BackColor = System.Drawing.Color.Transparent;
            this.gboxFile.Controls.Add(this.cboxIsSaveNumberIndex);
            this.gboxFile.Controls.Add(this.lblSample);
            this.gboxFile.Controls.Add(this.tboxNewNumber);
            this.gboxFile.Controls.Add(this.lblNewNumber);
            this.gboxFile.Controls.Add(this.lblNewString);
            this.gboxFile.Controls.Add(this.tboxNewString);
            this.gboxFile.Controls.Add(this.rbtnNewFileName);
            this.gboxFile.Controls.Add(this.rbtnCurrFileName);
            this.gboxFile.Location = new System.Drawing.Point(12, 103);
            this.gboxFile.Name = "gboxFile";
            this.gboxFile.Size = new System.Drawing.Size(456, 204);
            this.gboxFile.TabIndex = 1;
            this.gboxFile.TabStop = false;
            this.gboxFile.Text = "文件名";
            // 
            // cboxIsSaveNumberIndex
            // 
            this.cboxIsSaveNumberIndex.AutoSize = true;
            this.cboxIsSaveNumberIndex.BackColor = System.Drawing.Color.Transparent;
            this.cboxIsSaveNumberIndex.Enabled = false;
            this.cboxIsSaveNumberIndex.Location = new System.Drawing.Point(269, 138);
            this.cboxIsSaveNumberIndex.Name = "cboxIsSaveNumberIndex";
            this.cboxIsSaveNumberIndex.Size = new System.Drawing.Size(72, 16);
            this.cboxIsSaveNumberIndex.TabIndex = 9;
            this.cboxIsSaveNumberIndex.Text = "保存序号";
            this.cboxIsSaveNumberIndex.UseVisualStyleBackColor = false;
            // 
            // lblSample
            // 
            this.lblSample.AutoSize = true;
            this.lblSample.BackColor = System.Drawing.Color.Transparent;
            this.lblSample.Location = new System.Drawing.Point(14, 171);
            this.lblSample.Name = "lblSample";
            this.lblSample.Size = new System.Drawing.Size(161, 12);
            this.lblSample.TabIndex = 8;
            this.lblSample.Text = "例：  IMG_0001,IMG_0002...";
            this.lblSample.Visible = false;
            // 
            // tboxNewNumber
            // 
            this.tboxNewNumber.Enabled = false;
            this.tboxNewNumber.Location = new System.Drawing.Point(251, 108);
            this.tboxNewNumber.MaxLength = 8;
            this.tboxNewNumber.Name = "tboxNewNumber";
            this.tboxNewNumber.Size = new System.Drawing.Size(161, 21);
            this.tboxNewNumber.TabIndex = 7;
            this.tboxNewNumber.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // lblNewNumber
            // 
            this.lblNewNumber.AllowDrop = true;
            this.lblNewNumber.AutoSize = true;
            this.lblNewNumber.BackColor = System.Drawing.Color.Transparent;
            this.lblNewNumber.Location = new System.Drawing.Point(249, 89);
            this.lblNewNumber.Name = "lblNewNumber";
            this.lblNewNumber.Size = new System.Drawing.Size(29, 12);
            this.lblNewNumber.TabIndex = 6;
            this.lblNewNumber.Text = "序号";
            // 
            // lblNewString
            // 
            this.lblNewString.AutoSize = true;
            this.lblNewString.BackColor = System.Drawing.Color.Transparent;
            this.lblNewString.Enabled = false;
            this.lblNewString.Location = new System.Drawing.Point(30, 93);
            this.lblNewString.Name = "lblNewString";
            this.lblNewString.Size = new System.Drawing.Size(41, 12);
            this.lblNewString.TabIndex = 5;
            this.lblNewString.Text = "字符串";
            // 
            // tboxNewString
            // 
            this.tboxNewString.AcceptsReturn = true;
            this.tboxNewString.Enabled = false;
            this.tboxNewString.Location = new System.Drawing.Point(32, 108);
            this.tboxNewString.Name = "tboxNewString";
            this.tboxNewString.Size = new System.Drawing.Size(161, 21);
            this.tboxNewString.TabIndex = 3;
            this.tboxNewString.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // rbtnNewFileName
            // 
            this.rbtnNewFileName.AutoSize = true;
            this.rbtnNewFileName.BackColor = System.Drawing.Color.Transparent;
            this.rbtnNewFileName.Location = new System.Drawing.Point(16, 65);
            this.rbtnNewFileName.Name = "rbtnNewFileName";
            this.rbtnNewFileName.Size = new System.Drawing.Size(83, 16);
            this.rbtnNewFileName.TabIndex = 2;
            this.rbtnNewFileName.Text = "批量重命名";
            this.rbtnNewFileName.UseVisualStyleBackColor = false;
            this.rbtnNewFileName.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // rbtnCurrFileName
            // 
            this.rbtnCurrFileName.AutoSize = true;
            this.rbtnCurrFileName.BackColor = System.Drawing.Color.Transparent;
            this.rbtnCurrFileName.Checked = true;
            this.rbtnCurrFileName.Location = new System.Drawing.Point(16, 28);
            this.rbtnCurrFileName.Name = "rbtnCurrFileName";
            this.rbtnCurrFileName.Size = new System.Drawing.Size(83, 16);
            this.rbtnCurrFileName.TabIndex = 0;
            this.rbtnCurrFileName.TabStop = true;
            this.rbtnCurrFileName.Text = "当前文件名";
            this.rbtnCurrFileName.UseVisualStyleBackColor = false;
            this.rbtnCurrFileName.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(284, 313);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.Button_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(376, 313);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.Button_Click);
            // 
            // FormSaveImage
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(481, 353);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gboxFile);
            this.Controls.Add(this.gboxSaveFolder);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSaveImage";
            this.ShowInTaskbar = false;
            this.Text = "保存图片";
            this.gboxSaveFolder.ResumeLayout(false);
            this.gboxSaveFolder.PerformLayout();
            this.gboxFile.ResumeLayout(false);
            this.gboxFile.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
