using System;
using System.Windows.Forms;

namespace Solnetro.Util
{
    /// <summary>
    /// 辅助类。
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 显示提示信息。
        /// </summary>
        /// <param name="owner">所属窗口，可以为 null。</param>
        /// <param name="text">提示信息。</param>
        public static void ShowMessage(IWin32Window owner, string text)
        {
            MessageBox.Show(owner, text, "QQ表情管理", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// 计算进度百分比，结果在 0 到 100 之间。
        /// </summary>
        /// <param name="done">已完成的数量。</param>
        /// <param name="total">总数量。</param>
        public static int ComputePercentage(long done, long total)
        {
            if (total <= 0)
            {
                return 100;
            }
            return (int)Math.Max(0, Math.Min(100, done * 100 / total));
        }
    }
}
