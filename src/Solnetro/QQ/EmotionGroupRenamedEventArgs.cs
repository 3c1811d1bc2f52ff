/*
 * Describes a group rename: an empty old name becomes a fixed default label, and the new name is
 * read from group.ToString().
 */
namespace Solnetro.QQ {
    public partial class EmotionGroupRenamedEventArgs : EmotionGroupEventArgs {
        public string OldName { get; private set; }
        public string NewName { get; private set; }

        public EmotionGroupRenamedEventArgs(EmotionGroup group, string oldName) : base(group) {
            this.OldName = oldName == string.Empty ? "默认" : oldName;
            this.NewName = group.ToString();
        }
    }
}
