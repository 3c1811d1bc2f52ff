using System;
using System.Windows.Forms;

using Solnetro.QQ;

namespace Solnetro.Forms {
    /// <summary>
    /// 표정팩 리스트뷰 아이템
    /// </summary>
    internal class EmotionListViewItem : ListViewItem {

        /// <summary>
        /// 표정팩 아이템을 가져오거나 설정합니다.
        /// </summary>
        public EmotionItem Emotion {
            get {
                return this._emotionItem;
            }
            set {
                // A null value is ignored, keeping the previous item. Setting Emotion also
                // overwrites Text, so swapping emotions between rows swaps their captions.
                if (value != null) {
                    this._emotionItem = value;
                    this.Text = this._emotionItem.ShortCutKey;
                }
            }
        }

        /// <summary>
        /// EmotionListViewItem 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public EmotionListViewItem() : base() { }

        /// <summary>
        /// EmotionListViewItem 클래스의 새 인스턴스를 초기화 합니다.
        /// </summary>
        /// <param name="emotion">표정팩 아이템</param>
        public EmotionListViewItem(EmotionItem emotion) {
            if (emotion == null) {
                throw new ArgumentNullException("emotion", "not allow null value.");
            }
            this._emotionItem = emotion;
            this.Text = emotion.ShortCutKey;
        }

        private EmotionItem _emotionItem;
    }
}
