/*
 * Filters every text change down to ASCII digits. A change that drops characters rewrites Text,
 * which re-enters this method, so only the clean pass raises TextChanged.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Solnetro.Forms
{
    /// <summary>
    /// 只接受数字 0-9 的文本框，键入和粘贴的其他字符都被去掉。
    /// </summary>
    public class NumberTextBox : TextBox
    {
        protected override void OnTextChanged(EventArgs e)
        {
            string digits = new string(this.Text.Where(c => c >= '0' && c <= '9').ToArray());
            if (digits != this.Text)
            {
                this.Text = digits;
                this.SelectionStart = digits.Length;
                return;
            }
            base.OnTextChanged(e);
        }
    }
}
