/*
 * A modal one-line prompt: the caller builds it with a caption and a prompt, shows it, checks for
 * OK and then reads Value, with Enter and Esc acting as the OK and Cancel buttons.
 */
using System.Windows.Forms;

namespace Solnetro.Forms
{
    /// <summary>
    /// 输入一行文字的对话框。
    /// </summary>
    public class FormInput : FormBase
    {
        private Label lblPrompt;
        private TextBox tboxValue;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// 初始化 <see cref="FormInput"/> 类的新实例。
        /// </summary>
        /// <param name="title">标题。</param>
        /// <param name="prompt">提示文字。</param>
        public FormInput(string title, string prompt)
        {
            this.InitializeComponent();
            this.Text = title;
            this.lblPrompt.Text = prompt;
        }

        /// <summary>
        /// 输入的文字，去掉首尾空白。
        /// </summary>
        public string Value
        {
            // Trimmed on each read, so "  a " gives "a" and an all-blank entry gives an empty
            // string.
            get { return this.tboxValue.Text.Trim(); }
        }

        #region Windows 窗体设计器生成的代码
        private void InitializeComponent()
        {
            this.lblPrompt = new System.Windows.Forms.Label();
            this.tboxValue = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPrompt
            // 
            this.lblPrompt.AutoSize = true;
            this.lblPrompt.Location = new System.Drawing.Point(12, 15);
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.TabIndex = 0;
            // 
            // tboxValue
            // 
            this.tboxValue.Location = new System.Drawing.Point(14, 36);
            this.tboxValue.Name = "tboxValue";
            this.tboxValue.Size = new System.Drawing.Size(266, 21);
            this.tboxValue.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(124, 70);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(205, 70);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormInput
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(294, 105);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.tboxValue);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInput";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
