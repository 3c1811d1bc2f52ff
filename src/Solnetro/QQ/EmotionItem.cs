/*
 * Models one custom emoticon. It knows its group, and through the group its file, and it reports
 * changes to its group, original image and shortcut to that file. Its ID is its key in the group's
 * Items, so changing the ID rekeys that collection first. An item without an ID takes the MD5 of
 * its original image as its ID. It can also write a 20 by 20 bitmap of its image and reorder
 * itself within its group.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace Solnetro.QQ
{
    /// <summary>
    /// 自定义表情。ID 是它在分组的 <see cref="EmotionGroup.Items"/> 中的键；
    /// 由图片文件生成的表情以文件内容的 MD5 作为 ID。
    /// </summary>
    public class EmotionItem
    {
        private static readonly Size FixedSize = new Size(20, 20);

        /// <summary>
        /// Being internal, this field lets code in the assembly set the group without the event
        /// that the Group setter raises.
        /// </summary>
        internal EmotionGroup group;
        private string id;
        private string orgFile;
        private string shortCutKey = string.Empty;

        public EmotionItem()
        { }

        /// <summary>
        /// 初始化属于指定分组的表情，但不把它加入分组的 Items。
        /// </summary>
        public EmotionItem(EmotionGroup group)
        {
            this.group = group;
        }

        /// <summary>
        /// 所属分组。更改时引发 <see cref="QQ.EmotionFile.EmotionItemGroupChanged"/>，
        /// 但不把表情加入新分组的 Items。
        /// </summary>
        public EmotionGroup Group
        {
            get { return this.group; }
            set
            {
                // The old group is kept for the event. EmotionFile is read after the assignment,
                // so the event fires only when the new group belongs to a file; moving an item to
                // a null group raises nothing.
                EmotionGroup oldGroup = this.group;
                this.group = value;
                if (this.EmotionFile != null)
                {
                    this.EmotionFile.OnEmotionItemGroupChanged(this, oldGroup);
                }
            }
        }

        public EmotionFile EmotionFile
        {
            // Null when the item has no group or its group is not in a file.
            get { return this.group == null ? null : this.group.EmotionFile; }
        }

        public string ID
        {
            get { return this.id; }
            set
            {
                if (this.group != null)
                {
                    // The collection is rekeyed before the field changes. Without a group, only
                    // the field changes.
                    this.group.Items.ChangeItemKey(this, value);
                }
                this.id = value;
            }
        }

        /// <summary>
        /// 原始图片文件。没有 ID 的表情由这个文件的内容得到 ID。
        /// </summary>
        public string OrgFile
        {
            get { return this.orgFile; }
            set
            {
                // An existing ID is kept, so replacing the image later leaves the ID alone. The
                // image file must be readable at this point, because it is read whole.
                if (this.id == null)
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        // BitConverter gives uppercase hex pairs joined by dashes, such as
                        // 0A-1B-…. Removing the dashes leaves 32 hex digits.
                        this.id = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(value))).Replace("-", "");
                    }
                }
                this.orgFile = value;
                if (this.EmotionFile != null)
                {
                    this.EmotionFile.OnEmotionItemOrgFileChanged(this);
                }
            }
        }

        public string FixFile
        { get; set; }

        /// <summary>
        /// 表情名称（表情包中的 tip）。
        /// </summary>
        public string Name
        { get; set; }

        public int MultiFrame
        { get; set; }

        public int FileIndex
        { get; set; }

        /// <summary>
        /// 快捷键，不会是 null。更改时引发 <see cref="QQ.EmotionFile.EmotionItemShortCutKeyChanged"/>。
        /// </summary>
        public string ShortCutKey
        {
            get { return this.shortCutKey; }
            set
            {
                this.shortCutKey = value ?? string.Empty;
                if (this.EmotionFile != null)
                {
                    this.EmotionFile.OnEmotionItemShortCutKeyChanged(this);
                }
            }
        }

        /// <summary>
        /// 由原始图片的第一帧生成小的静态图片，以 ID + "fixed.bmp" 保存在原始图片旁边。
        /// </summary>
        /// <returns>静态图片的路径。</returns>
        public string GetFixedImage()
        {
            // The bitmap goes next to the original image. An item with ID X whose image is in
            // folder F gets F\Xfixed.bmp.
            string fixFile = Path.Combine(Path.GetDirectoryName(this.orgFile), this.id + "fixed.bmp");
            // Bitmap(image, size) scales the image to 20 by 20. Both images are disposed before
            // returning, which releases the lock that Image.FromFile holds on the original file.
            using (Image image = Image.FromFile(this.orgFile))
            using (Bitmap fixedImage = new Bitmap(image, FixedSize))
            {
                fixedImage.Save(fixFile, ImageFormat.Bmp);
            }
            return fixFile;
        }

        public void MoveForward()
        {
            if (this.group != null)
            {
                // Forward is toward index 0. At either end the collection moves nothing and no
                // move event fires.
                this.group.Items.MoveItemForward(this.group.Items.IndexOf(this));
            }
        }

        public void MoveBack()
        {
            if (this.group != null)
            {
                this.group.Items.MoveItemBack(this.group.Items.IndexOf(this));
            }
        }
    }
}
