/*
 * Progress event data that adds an item count, fixed at construction, to the standard percentage
 * and user state.
 */
using System.ComponentModel;

namespace Solnetro.QQ
{
    /// <summary>
    /// 带有项目数量的进度事件参数。
    /// </summary>
    public class ProgressEventArgs : ProgressChangedEventArgs
    {
        public int ItemCount
        { get; private set; }

        public ProgressEventArgs(int percentage, int itemCount, object userState)
            : base(percentage, userState)
        {
            this.ItemCount = itemCount;
        }
    }
}
