using System;
using Solnetro.Forms;
using Solnetro.Properties;

using System.Windows.Forms;

namespace Solnetro.Util {
    /// <summary>
    /// 쓰레드 솔루션입니다.
    /// </summary>
    public class SolnetroThread {
        /// <summary>
        /// 쓰레드의 공통 형식입니다.
        /// </summary>
        public Delegate Method { get; set; }
        /// <summary>
        /// The params constructor wraps a single non-array argument, so passing a list stores a
        /// one-element array that holds it.
        /// </summary>
        public object[] Args { get; set; }

        /// <summary>
        /// SolnetroThread 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="method">메소드</param>
        public SolnetroThread(Delegate method)
            : this(method, null) {
        }

        /// <summary>
        /// SolnetroThread 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="method">메소드</param>
        /// <param name="args">인수</param>
        public SolnetroThread(Delegate method, params object[] args) {
            if (method == null) {
                throw new ArgumentNullException("method", Resources.Msg_Invalid_Argument);
            }
            this.Method = method;
            this.Args = args;
        }

        /// <summary>
        /// 쓰레드를 실행합니다.
        /// </summary>
        public void Run() {
            // DynamicInvoke matches Args to the delegate at run time. A wrong count or type fails
            // here on the worker thread. Exceptions thrown by the target arrive wrapped in
            // TargetInvocationException.
            this.Method.DynamicInvoke(this.Args);
        }
    }
}
