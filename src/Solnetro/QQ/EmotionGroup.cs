/*
 * Models an emoticon group that is keyed by name inside an EmotionFile's Groups. Renaming goes
 * through that collection and reports the old name, and moves shift the group's index. Equality
 * and hashing use the name alone. The group's Items collection is told which file the group
 * belongs to, so that changes to emoticons can reach that file.
 */
namespace Solnetro.QQ
{
    /// <summary>
    /// 表情分组。名称是它在 <see cref="EmotionFile.Groups"/> 中的键，空名称表示默认分组；
    /// 名称相同的分组视为相等。
    /// </summary>
    public class EmotionGroup
    {
        private string name;
        private EmotionFile emotionFile;

        public EmotionGroup(string name)
        {
            this.name = name;
            // Items starts with no file; the EmotionFile setter supplies one later.
            this.Items = new EmotionFile.EmotionItemCollection(null, this);
        }

        /// <summary>
        /// 分组名称。更改名称即重命名分组，已经存在的名称会被拒绝。
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                string oldName = this.name;
                if (this.emotionFile != null)
                {
                    // The key changes before the field does. If the collection refuses the name
                    // (an ArgumentException for a name already in use), the name stays as it was
                    // and no rename event is raised.
                    this.emotionFile.Groups.ChangeItemKey(this, value);
                }
                this.name = value;
                if (this.emotionFile != null)
                {
                    this.emotionFile.OnEmotionGroupRenamed(this, oldName);
                }
            }
        }

        public EmotionFile.EmotionItemCollection Items
        { get; private set; }

        /// <summary>
        /// 分组所属的表情文件，同时交给 <see cref="Items"/>，使表情的更改引发文件的事件。
        /// </summary>
        public EmotionFile EmotionFile
        {
            get { return this.emotionFile; }
            set
            {
                this.emotionFile = value;
                this.Items.EmotionFile = value;
            }
        }

        /// <summary>
        /// 写入表情包的分组版本。
        /// </summary>
        public int Version
        {
            // This constant appears as version="1" in each group element of the saved config.
            get { return 1; }
        }

        public void MoveForward()
        {
            if (this.emotionFile != null)
            {
                // Forward is toward index 0, so the second group moved forward becomes the first.
                this.emotionFile.Groups.MoveItemForward(this.emotionFile.Groups.IndexOf(this));
            }
        }

        public void MoveBack()
        {
            if (this.emotionFile != null)
            {
                this.emotionFile.Groups.MoveItemBack(this.emotionFile.Groups.IndexOf(this));
            }
        }

        public override bool Equals(object obj)
        {
            EmotionGroup other = obj as EmotionGroup;
            return other != null && other.name == this.name;
        }

        public override int GetHashCode()
        {
            return this.name == null ? 0 : this.name.GetHashCode();
        }

        public override string ToString()
        {
            // The default group's empty name shows as 默认, which is also the caption of its tab.
            return this.name == string.Empty ? "默认" : this.name;
        }
    }
}
