/*
 * Gives every derived form font-based autoscaling from a 6×12 design size and opens it centred on
 * its parent.
 */
using System.Windows.Forms;

namespace Solnetro.Forms
{
    /// <summary>
    /// 程序中所有窗体的基类：统一的缩放方式和窗口位置。
    /// </summary>
    public class FormBase : Form
    {
        public FormBase()
        {
            this.InitializeComponent();
        }

        #region Windows 窗体设计器生成的代码
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Name = "FormBase";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
