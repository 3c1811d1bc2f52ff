using System;
using Solnetro.Util;
namespace Solnetro.QQ {
    /// <summary>
    /// 진행 완료 이벤트 정보
    /// </summary>
    public partial class ProgressCompletedEventArgs {
        /// <summary>
        /// 표정아이템 개수
        /// </summary>
        public int EmotionCount { get; private set; }

        /// <summary>
        /// 소요 시간
        /// </summary>
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// ProgressCompletedEventArgs 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="emotionCount">표정아이템 개수</param>
        /// <param name="time">소요 시간</param>
        public ProgressCompletedEventArgs(int emotionCount, TimeSpan time)
            : this(100, emotionCount, null, time) {
            // Checks the count against a lower limit of 0 before storing it. Time is stored
            // unchecked, and ElapsedTime holds the same value.
            Solnetro.Util.Validation.CheckValueMinLimit<int>(
                "itemCount", emotionCount, 0);
            this.EmotionCount = emotionCount;
            this.Time = time;
        }
    }
}
