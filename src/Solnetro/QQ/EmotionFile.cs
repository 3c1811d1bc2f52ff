/*
 * Loads, edits and writes emoticon packages kept in storage files. Every image is extracted to a
 * per-group folder under a temp directory, and after that the code works only with those extracted
 * paths. Open passes each path to OpenFile, which sends .EIP files (a text config of groups and
 * faces plus one stream per image) to OpenEip, and .EIF and .DB files, read by storage layout
 * alone, to OpenOther; each parsed group lands in Groups. The keyed group and item collections
 * nested in EmotionFile call back into their owner to keep the shortcut-key map in step and to
 * raise the change events whose argument types are declared first. SaveAsPackage rebuilds a
 * package from the extracted files and a regenerated config, and SaveAsImage copies the original
 * images out. The progress counters totalFileLength, fileLength and openedFileLength are shared by
 * opens and bulk adds; Open and the bulk AddImageAsEmotion set them back to zero before returning,
 * which the next run relies on.
 */
namespace Solnetro.QQ
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
    using System.Security.Permissions;
	using System.Text;
	using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Solnetro.Util;
    using Solnetro.IO;
    using Solnetro.IO.CompoundFile;


	#region EventArgs and Handlers
    #region Progress
    public partial class ProgressCompletedEventArgs : ProgressEventArgs
	{
        /// <summary>
        /// Time the finished operation took; EmotionFile fills it from the DateTime.Now readings
        /// taken before and after the work.
        /// </summary>
        public TimeSpan ElapsedTime
        { get; private set; }

#region Constructor
		/// <summary>
		/// Chains with 0 and a zero-length TimeSpan, the same (count, elapsed) argument shape that
		/// OnEmotionOpenCompleted and the other completion raisers pass.
		/// </summary>
		public ProgressCompletedEventArgs()
			: this(0, new TimeSpan())
		{ }

        /// <summary>
        /// Percentage, item count and user state go to the base ProgressEventArgs; only the elapsed
        /// time is stored here.
        /// </summary>
        public ProgressCompletedEventArgs(int percentage, int itemCount, object userState, TimeSpan elapsedTime)
            : base(percentage, itemCount, userState)
        {
            ElapsedTime = elapsedTime;
        }
#endregion
    }

    /// <summary>
    /// Signature of the three completion events of EmotionFile: EmotionOpenCompleted,
    /// EmotionSaveCompleted and ImageSaveCompleted.
    /// </summary>
    public delegate void ProgressCompletedEventHandler(object sender, ProgressCompletedEventArgs e);
    #endregion

    #region EmotionGroup
    public delegate void EmotionGroupInsertedEventHandler(object sender, EmotionGroupInsertedEventArgs e);
    public class EmotionGroupInsertedEventArgs : EmotionGroupEventArgs
    {
        /// <summary>
        /// Position passed to EmotionGroupCollection.Insert, which only accepts an index already
        /// occupied, from 0 to Count - 1, so it never equals the count before insertion.
        /// </summary>
        public int Index
        { get; private set; }


        public EmotionGroupInsertedEventArgs()
            : this(0, null)
        { }

        public EmotionGroupInsertedEventArgs(int index, EmotionGroup emotionGroup)
            : base(emotionGroup)
        {
            Index = index;
        }
    }

    public delegate void EmotionGroupEventHandler(object sender, EmotionGroupEventArgs e);
    public class EmotionGroupEventArgs : EventArgs
    {
        /// <summary>
        /// Group the event concerns; for EmotionItemsCleared it is the group whose items were
        /// emptied, and for item-list events it is the collection's group.
        /// </summary>
        public EmotionGroup EmotionGroup
        { get; private set; }


        public EmotionGroupEventArgs()
            : this(null)
        { }

        public EmotionGroupEventArgs(EmotionGroup emotionGroup)
            : base()
        {
            EmotionGroup = emotionGroup;
        }
    }

    public delegate void EmotionGroupRenameEventHandler(object sender, EmotionGroupRenamedEventArgs e);
    public partial class EmotionGroupRenamedEventArgs : EmotionGroupEventArgs
    {
        /// <summary>
        /// Passes no group and an empty old name; OnEmotionGroupRenamed supplies the real group and
        /// the name it had before.
        /// </summary>
        public EmotionGroupRenamedEventArgs()
            : this(null, string.Empty)
        { }
    }
    #endregion

    #region EmotionItem
    public delegate void EmotionItemInsertedEventHandler(object sender, EmotionItemInsertedEventArgs e);
    public class EmotionItemInsertedEventArgs : EmotionItemEventArgs
    {
        /// <summary>
        /// Index passed to EmotionItemCollection.Insert, which only accepts an index already
        /// occupied, from 0 to Count - 1.
        /// </summary>
        public int Index
        { get; private set; }

        public EmotionItemInsertedEventArgs()
            : this(0, null)
        { }

        public EmotionItemInsertedEventArgs(int index, EmotionItem emotionItem)
            : base(emotionItem)
        {
            Index = index;
        }
    }

    public delegate void EmotionItemsEventHandler(object sender, EmotionItemsEventArgs e);
    public class EmotionItemsEventArgs : EmotionGroupEventArgs
    {
        /// <summary>
        /// Items affected by one call; Add, AddRange, Remove and RemoveRange put only the items
        /// that actually went in or out here, so the list can be empty, for example when Add
        /// rejects a duplicate ID.
        /// </summary>
        public List<EmotionItem> EmotionItems
        { get; private set; }


        public EmotionItemsEventArgs()
            : this(null, null)
        { }

        public EmotionItemsEventArgs(EmotionGroup emotionGroup, List<EmotionItem> emotionItems)
            : base(emotionGroup)
        {
            EmotionItems = emotionItems;
        }
    }

    public delegate void EmotionItemGroupChangedEventHandler(object sender, EmotionItemGroupChangedEventArgs e);
    public class EmotionItemGroupChangedEventArgs : EmotionItemEventArgs
    {
        /// <summary>
        /// Group the item belonged to before the move, captured when the event is built.
        /// </summary>
        public EmotionGroup OldGroup
        { get; private set; }

        /// <summary>
        /// Read live from the item, so it gives the item's group at the moment a handler reads it,
        /// not a value stored with the event.
        /// </summary>
        public EmotionGroup NewGroup
        {
            get { return this.EmotionItem.Group; }
        }


        public EmotionItemGroupChangedEventArgs()
            : this(null, null)
        { }

        public EmotionItemGroupChangedEventArgs(EmotionItem emotionItem, EmotionGroup oldGroup)
            : base(emotionItem)
        {
            OldGroup = oldGroup;
        }
    }

    public delegate void EmotionItemEventHandler(object sender, EmotionItemEventArgs e);
    public class EmotionItemEventArgs : EventArgs
    {
        public EmotionItem EmotionItem
        { get; private set; }


        public EmotionItemEventArgs()
            : this(null)
        { }

        public EmotionItemEventArgs(EmotionItem emotionItem)
            : base()
        {
            EmotionItem = emotionItem;
        }
    }
    #endregion
	#endregion


    /// <summary>
    /// Owns the group list, the shortcut-key index and the temp folder that holds every extracted
    /// image; the images it manages are referenced by path into that folder.
    /// </summary>
    public class EmotionFile
    {
        /// <summary>
        /// Names of the config storage, the config stream inside it and the image storage at the
        /// top level of an .EIP package; OpenEip reads and SaveAsPackage writes these same names,
        /// so they must stay in step.
        /// </summary>
        private static string EIP_CONFIG = "config";
        private static string EIP_CONFIG_FILE_NAME = "Face.Xml";
        private static string EIP_FILES = "Files";

        /// <summary>
        /// Absolute path fixed at construction; group subfolders are created here and extracted or
        /// added image paths point into it.
        /// </summary>
        private readonly string tempFolder;
        /// <summary>
        /// Progress denominator: the byte size of the files being opened, or the number of images
        /// in a bulk AddImageAsEmotion.
        /// </summary>
        private long totalFileLength = 0;
        /// <summary>
        /// Progress numerator, changed only through the FileLength property so that it never goes
        /// down.
        /// </summary>
        private long fileLength = 0;
        /// <summary>
        /// Running total of the sizes of the files handed to OpenFile so far; each reader assigns
        /// it to FileLength when done, so progress reaches that file's end mark even when fewer
        /// stream bytes were counted.
        /// </summary>
        private long openedFileLength = 0;
        /// <summary>
        /// Created on first read of Groups; SaveAsPackage(string) reads this field directly and so
        /// sees null until then.
        /// </summary>
        private EmotionGroupCollection groups = null;
        /// <summary>
        /// Maps each registered shortcut key to the item that holds it; EmotionGroupCollection
        /// fills and drains it as groups are added and removed.
        /// </summary>
        private Dictionary<string, EmotionItem> itemsWithShortCutKey = null;
        /// <summary>
        /// Patterns for the Face.Xml text, built once per instance in the constructor and used only
        /// by ReadEipConfigFile.
        /// </summary>
        private Regex reLineBreak;
        private Regex reGroup;
        private Regex reEmotion;
        private Regex reProperty;
        private Regex reImageFile;


        #region Events
        /// <summary>
        /// 打开表符文件时进度改变通知
        /// </summary>
        public event ProgressChangedEventHandler EmotionOpenProgressChanged;
        /// <summary>
        /// 保存表符文件时进度改变通知
        /// </summary>
        public event ProgressChangedEventHandler EmotionSaveProgressChanged;

        /// <summary>
        /// 打开表符文件进度报告完成时通知
        /// </summary>
        public event ProgressCompletedEventHandler EmotionOpenCompleted;
        /// <summary>
        /// 保存表符文件进度报告完成时通知
        /// </summary>
        public event ProgressCompletedEventHandler EmotionSaveCompleted;
        /// <summary>
        /// 提取表符时进度改变通知
        /// </summary>
        public event ProgressChangedEventHandler ImageSaveProgressChanged;
        /// <summary>
        /// 提取表符进度报告完成时通知
        /// </summary>
        public event ProgressCompletedEventHandler ImageSaveCompleted;

        #region EmotionGroup
        /// <summary>
        /// Group events are raised by EmotionGroupCollection through the internal On methods below,
        /// and only when the collection has an owner.
        /// </summary>
        public event EmotionGroupEventHandler EmotionGroupAdded;
        public event EmotionGroupInsertedEventHandler EmotionGroupInserted;
        public event EmotionGroupEventHandler EmotionGroupRemoved;
        public event EmotionGroupEventHandler EmotionGroupMovedForward;
        public event EmotionGroupEventHandler EmotionGroupMovedBack;
        public event EmotionGroupRenameEventHandler EmotionGroupRenamed;
        public event EventHandler EmotionGroupsCleared;
        #endregion

        #region EmotionItem
        /// <summary>
        /// Item events are raised by EmotionItemCollection and by code in this class through the
        /// internal On methods below.
        /// </summary>
        public event EmotionItemEventHandler EmotionItemShortCutKeyChanged;
        public event EmotionItemGroupChangedEventHandler EmotionItemGroupChanged;
        public event EmotionItemEventHandler EmotionItemOrgFileChanged;
        public event EmotionItemsEventHandler EmotionItemAdded;
        public event EmotionItemInsertedEventHandler EmotionItemInserted;
        public event EmotionItemsEventHandler EmotionItemRemoved;
        public event EmotionItemEventHandler EmotionItemMovedBack;
        public event EmotionItemEventHandler EmotionItemMovedForward;
        public event EmotionGroupEventHandler EmotionItemsCleared;
        #endregion
        #endregion


        #region Properties
        /// <summary>
        /// Created lazily and bound to this instance, so groups added through it get this
        /// EmotionFile as owner and register their shortcut keys here.
        /// </summary>
        public EmotionGroupCollection Groups
        {
            get
            {
                if (groups == null)
                {
                    groups = new EmotionGroupCollection(this);
                }
                return groups;
            }
        }

        /// <summary>
        /// Recounted on every read by summing Items.Count over all groups; Open and the bulk
        /// AddImageAsEmotion read it before and after their work to report how many emotions were
        /// added.
        /// </summary>
        public int EmotionCount
        {
            get
            {
                int count = 0;
                foreach (EmotionGroup gp in Groups)
                {
                    count += gp.Items.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// Lazy so callers never see null; ContainShortCutKey goes through here, which is why
        /// MoveItemToEmotionFile can use the field right after calling it.
        /// </summary>
        internal Dictionary<string, EmotionItem> ItemsWithShortCutKey
        {
            get
            {
                if (itemsWithShortCutKey == null)
                {
                    itemsWithShortCutKey = new Dictionary<string, EmotionItem>();
                }
                return itemsWithShortCutKey;
            }
        }
        #endregion

        #region Constructors
		/// <summary>
		/// 通过 "temp" 文件夹初始化 <see cref="EmotionFile"/> 类的新实例。
		/// </summary>
		public EmotionFile()
			: this("temp")
		{  }

		/// <summary>
		/// 通过指定的指定文件夹初始化 <see cref="EmotionFile"/> 类的新实例。
		/// </summary>
        /// <param name="tempFolder">临时文件夹绝对路径</param>
		public EmotionFile(string tempFolder)
		{
            // The folder argument is checked before anything touches the disk.
            Solnetro.Util.Validation.CheckForEmptyString("tempFolder", tempFolder);

            // The folder is created before its path is made absolute; a relative name such as the
            // default temp resolves against the current directory, so a different working
            // directory gives a different folder.
            IOUtils.CreateFolder(tempFolder);
            
            // Stored absolute so later Path.Combine calls yield full paths even if the current
            // directory changes afterwards.
            this.tempFolder = Path.GetFullPath(tempFolder);
            
            // Precompile all regexes for performance
            reLineBreak = new Regex(@"\r|\n", RegexOptions.Compiled);
            // Matches one group block in the config after line breaks are stripped; for a
            // CUSTOMFACEGROUP element group 1 captures its name attribute, which must come first,
            // while a plain CUSTOMFACE block leaves group 1 out so its value is empty. The lazy
            // .*? ends each match at the first closing tag, so blocks cannot nest.
            reGroup = new Regex(@"<CUSTOMFACE(?:GROUP name=""(.*?)"")?.*?</CUSTOMFACE(?:GROUP)?>", RegexOptions.Compiled);
            // One FACE element per match, searched only inside a single group match.
            reEmotion = new Regex(@"<FACE .*?</FACE>", RegexOptions.Compiled);
            // Captures the value of each name="value" attribute; ReadEipConfigFile relies on their
            // order inside a FACE element.
            reProperty = new Regex(@"\S+=""(.*?)""", RegexOptions.Compiled);
            // Captures the text of each FILE element, up to the start of its closing tag.
            reImageFile = new Regex("<FILE.*?>(.*?)</FILE", RegexOptions.Compiled);
		}
		#endregion

        #region Common Private Method
        private void OpenFile(string path)
        {
            // Invalid paths and non-storage files are skipped without error, so Open on such a
            // path adds nothing but still raises EmotionOpenCompleted with a count of 0.
            if (!IOUtils.IsValidFilePath(path))
            { return; }

            if (!StorageFile.IsStorageFile(path))
            { return; }

            FileInfo fi = new FileInfo(path);
            // Dispatch on the upper-cased extension: .EIP carries a config stream, while .EIF and
            // .DB are read by storage layout alone; any other extension is ignored.
            switch (fi.Extension.ToUpper())
            {
                case ".EIP":
                    OpenEip(path);
                    break;
                case ".EIF":            //Open other format emotion file
                case ".DB":                
                    OpenOther(path);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Internal raisers like this one let the collections and item classes fire the public
        /// events, which C# lets only the declaring class invoke directly.
        /// </summary>
        internal void OnEmotionItemOrgFileChanged(EmotionItem emotionItem)
        {
            if (EmotionItemOrgFileChanged != null)
            {
                EmotionItemEventArgs e = new EmotionItemEventArgs(emotionItem);
                EmotionItemOrgFileChanged(this, e);
            }
        }

        internal void OnEmotionItemGroupChanged(EmotionItem emotionItem, EmotionGroup oldGroup)
        {
            if (EmotionItemGroupChanged != null)
            {
                EmotionItemGroupChangedEventArgs e = new EmotionItemGroupChangedEventArgs(emotionItem, oldGroup);
                EmotionItemGroupChanged(this, e);
            }
        }
        #endregion

        #region Open
        #region Open OtherFile
        private void OpenOther(string path)
        {
            if (!IOUtils.IsValidFilePath(path))
            { return; }

            // Every extracted group folder hangs off the temp folder.
            string fileDir = tempFolder + Path.DirectorySeparatorChar;

            using (Storage otherFile = StorageFile.OpenStorageFile(path))
            {
                if (otherFile == null)
                { return; }

                // Each top-level child storage becomes one group; top-level streams are not read.
                List<StgElementInfo> elements = otherFile.GetChildElementsInfo();
                foreach (StgElementInfo element in elements)
                {
                    if (element.StgType != StgElementType.Storage)
                    { continue; }

                    using (Storage storage = otherFile.OpenStorage(element.Name))
                    {
                        List<StgElementInfo> childElements = storage.GetChildElementsInfo();
                        // An empty storage produces no group at all.
                        if (childElements.Count == 0)
                        { continue; }

                        EmotionGroup emotionGroup = null;
                        string filePath;
                        // Storage 0 becomes the unnamed default group, extracted into the 默认
                        // folder; any other storage becomes a group named by the file's storage
                        // name followed by the child name, with a folder of the same name.
                        if (element.Name == "0")
                        {
                            emotionGroup = new EmotionGroup("");
                            filePath = fileDir + "默认" + Path.DirectorySeparatorChar;
                        }
                        else
                        {
                            emotionGroup = new EmotionGroup(otherFile.Name + element.Name);
                            filePath = fileDir + otherFile.Name + element.Name + Path.DirectorySeparatorChar;
                        }

                        IOUtils.CreateFolder(filePath);

                        int count = 0;
                        // Pairing assumes half the streams are fixed images and that all plain
                        // streams come first: plain streams create items in order, and the first
                        // fixed stream resets count to 0. For children a, b, afix, bfix: a and b
                        // become items 0 and 1, count reaches 2 = half_count at afix and resets,
                        // so afix goes to item 0 and bfix to item 1.
                        int half_count = childElements.Count / 2;
                        foreach (StgElementInfo childElement in childElements)
                        {
                            using (StorageStream stream = storage.OpenStream(childElement.Name))
                            {
                                // A stream name containing the text fix is saved with it changed
                                // to fixed, and FixFile records that changed path.
                                string newFilePath = filePath + childElement.Name.Replace("fix", "fixed");

                                IOUtils.WriteStreamToFile(newFilePath, stream);

                                if (childElement.Name.Contains("fix"))
                                {
                                    if (count == half_count)
                                    { count = 0; }

                                    emotionGroup.Items[count].FixFile = newFilePath;
                                }
                                else
                                {
                                    EmotionItem emotionItem = new EmotionItem(emotionGroup);
                                    emotionItem.OrgFile = newFilePath;

                                    // A failing Add is shown to the user through
                                    // Helper.ShowMessage and skipped, so the rest of the storage
                                    // still loads.
                                    try
                                    {
                                        emotionGroup.Items.Add(emotionItem);
                                    }
                                    catch (Exception ex)
                                    {
                                        Helper.ShowMessage(null, ex.Message);
                                    }
                                }
                                ++count;
                                // Counts extracted bytes toward progress; FileLength ignores any
                                // value that is not larger than before.
                                FileLength += stream.Length;
                            }
                        }

                        // The group is added only after all its streams are on disk, so
                        // EmotionGroupAdded handlers can read the files.
                        Groups.Add(emotionGroup);
                    }
                }
            }

            // Moves progress to this file's end mark as accumulated in openedFileLength.
            FileLength = openedFileLength;
        }
        #endregion

        #region Open Eip file
        private void OpenEip(string path)
        {
            if (!IOUtils.IsValidFilePath(path))
            { return; }

            string dir = tempFolder + Path.DirectorySeparatorChar;

            using (Storage eipFile = StorageFile.OpenStorageFile(path))
            {
                if (eipFile == null)
                { return; }

                List<EmotionGroup> emotionGroups = null;

                // The config is read first because it lists the groups, the items and the target
                // paths that the extraction below fills in.
                using (Storage eipConfig = eipFile.RecurOpenStorage(EIP_CONFIG))
                {
                    if (eipConfig != null)
                    {
                        using (StorageStream stream = eipConfig.OpenStream(EIP_CONFIG_FILE_NAME))
                        {
                            if (stream != null)
                            {
                                string text;
                                IOUtils.ReadStreamToString(stream, out text);

                                // ReadEipConfigFile leaves text unchanged even though it takes it
                                // by ref.
                                emotionGroups = ReadEipConfigFile(ref text);

                                FileLength += stream.Length;
                            }
                        }
                    }
                }

                using (Storage eipFiles = eipFile.RecurOpenStorage(EIP_FILES))
                {
                    // Without a readable config nothing is extracted or added, even if image
                    // streams exist.
                    if (eipFiles != null && emotionGroups != null)
                    {
                        Storage storage;
                        string dirInt;
                        foreach (EmotionGroup emotionGroup in emotionGroups)
                        {
                            // The unnamed group's streams sit directly in the Files storage and
                            // named groups use a child storage of the same name; dirInt only makes
                            // sure a folder exists, as the files themselves go to the OrgFile and
                            // FixFile paths built by ReadEipConfigFile.
                            if (emotionGroup.Name == string.Empty)
                            {
                                dirInt = dir + "默认";
                                storage = eipFiles;
                            }
                            else
                            {
                                dirInt = dir + emotionGroup.Name;
                                storage = eipFiles.RecurOpenStorage(emotionGroup.Name);
                            }

                            IOUtils.CreateFolder(dirInt);

                            foreach (EmotionItem emotionItem in emotionGroup.Items)
                            {
                                // Stream names come from FileIndex in the config: the original is
                                // the bare number and the fixed image is the number followed by
                                // Fixed, for example 3 and 3Fixed.
                                using (StorageStream org = storage.OpenStream(emotionItem.FileIndex.ToString()))
                                {
                                    IOUtils.WriteStreamToFile(emotionItem.OrgFile, org);

                                    FileLength += org.Length;
                                }

                                using (StorageStream fix =
                                            storage.OpenStream(string.Format("{0}Fixed", emotionItem.FileIndex)))
                                {
                                    IOUtils.WriteStreamToFile(emotionItem.FixFile, fix);

                                    FileLength += fix.Length;
                                }
                            }

                            // Only child storages opened here are disposed; the Files storage
                            // belongs to the using block above.
                            if (storage != eipFiles)
                            {
                                storage.Dispose();
                            }

                            // Groups.Add registers the items' shortcut keys; an item whose key is
                            // already taken has its key cleared.
                            Groups.Add(emotionGroup);
                        }
                    }
                }
            }

            FileLength = openedFileLength;
        }

        private List<EmotionGroup> ReadEipConfigFile(ref string content)
        {
            // Null or empty text yields null, which OpenEip treats as having no config.
            if (string.IsNullOrEmpty(content))
            { return null; }

            List<EmotionGroup> emotionGroups = new List<EmotionGroup>();

            // Line breaks are removed so the . in the patterns, which does not match a newline,
            // can span a whole multi-line element.
            string reContent = reLineBreak.Replace(content, "");                               
            MatchCollection gpMatches = reGroup.Matches(reContent);
            foreach (Match gpMatch in gpMatches)
            {
                // Group 1 is empty for a plain CUSTOMFACE block, which gives the unnamed group.
                EmotionGroup emotionGroup = new EmotionGroup(gpMatch.Groups[1].Value);

                MatchCollection emotionMatches = reEmotion.Matches(gpMatch.Value);
                foreach (Match emotionMatch in emotionMatches)
                {
                    MatchCollection itemProps = reProperty.Matches(emotionMatch.Value);
                    // A FACE needs exactly five attributes, read by position as id, shortcut, tip,
                    // multiframe and FileIndex, the order SaveAsPackage writes; with any other
                    // count the face is skipped.
                    if (itemProps.Count != 5)
                    { continue; }

                    EmotionItem emotionItem = new EmotionItem(emotionGroup);
                    emotionItem.ID = itemProps[0].Groups[1].Value;
                    emotionItem.ShortCutKey = itemProps[1].Groups[1].Value;
                    emotionItem.Name = itemProps[2].Groups[1].Value;
                    // Convert.ToInt32 throws FormatException for non-numeric multiframe or
                    // FileIndex text, which ends the whole open.
                    emotionItem.MultiFrame = Convert.ToInt32(itemProps[3].Groups[1].Value);
                    emotionItem.FileIndex = Convert.ToInt32(itemProps[4].Groups[1].Value);

                    MatchCollection fileMatches = reImageFile.Matches(emotionMatch.Value);
                    // Exactly two FILE elements are needed, the original first and the fixed image
                    // second; otherwise the face is skipped.
                    if (fileMatches.Count != 2)
                    { continue; }

                    // The name keeps the config text with the ID removed and the ID put in front:
                    // for ID A1, text A1.gif becomes .gif and then A1.gif, and A1fixed.bmp stays
                    // A1fixed.bmp; the folder is the group's ToString() under the temp folder.
                    emotionItem.OrgFile = Path.Combine(tempFolder, emotionGroup.ToString(), 
                                emotionItem.ID + fileMatches[0].Groups[1].Value.Replace(emotionItem.ID, ""));
                    emotionItem.FixFile = Path.Combine(tempFolder, emotionGroup.ToString(),
                                emotionItem.ID + fileMatches[1].Groups[1].Value.Replace(emotionItem.ID, ""));

                    emotionGroup.Items.Add(emotionItem);
                }

                emotionGroups.Add(emotionGroup);
            }

            return emotionGroups;
        }
        #endregion

        public void Open(string path)
        {
            // Both ends of the progress range are this file's size, so the reader's final
            // FileLength = openedFileLength reports full progress.
            openedFileLength = totalFileLength = IOUtils.GetFileLength(path);
            // Snapshot so the completion event counts only what this call added, for example 10
            // before and 25 after gives 15.
            int orgCount = EmotionCount;

            DateTime start = DateTime.Now;

            OpenFile(path);

            DateTime end = DateTime.Now;
            // Counters go back to zero so the next Open or bulk add starts its progress from
            // scratch.
            totalFileLength = fileLength = openedFileLength = 0;

            if (EmotionOpenCompleted != null)
            { OnEmotionOpenCompleted(EmotionCount - orgCount, end - start); }
        }

        public void Open(string[] paths)
        {
            // Sums all sizes first so progress runs once from start to end across every file; it
            // adds to totalFileLength and so relies on it being zero on entry.
            foreach (string path in paths)
            {
                totalFileLength += IOUtils.GetFileLength(path);
            }

            int orgCount = EmotionCount;

            DateTime start = DateTime.Now;

            foreach (string path in paths)
            {
                // openedFileLength becomes the cumulative size up to and including this file, the
                // end mark each reader assigns to FileLength when it finishes; with files of 400
                // and 600 bytes the marks are 400 and then 1000 out of 1000.
                openedFileLength += IOUtils.GetFileLength(path);
                OpenFile(path);
            }

            DateTime end = DateTime.Now;
            totalFileLength = fileLength = openedFileLength = 0;

            if (EmotionOpenCompleted != null)
            { OnEmotionOpenCompleted(EmotionCount - orgCount, end - start); }
        }

        private long FileLength
        {
            get { return fileLength; }
            set
            {
                // Only increases are stored and reported, so progress never moves backwards and
                // repeated values raise nothing; the percentage comes from
                // Helper.ComputePercentage of fileLength against totalFileLength.
                if (value > fileLength)
                {
                    fileLength = value;
                    OnEmotionOpenProgressChanged(Helper.ComputePercentage(fileLength, totalFileLength), null);
                }
            }
        }
        #endregion

        #region IO Method
        public bool ContainShortCutKey(string key)
        {
            // Null or empty keys throw ArgumentNullException instead of returning false, so
            // callers must check emptiness first, as MoveItemToEmotionFile does.
            if (string.IsNullOrEmpty(key))
            { throw new ArgumentNullException("key", @"不允许null或空字符串"); }

            return ItemsWithShortCutKey.ContainsKey(key);
        }

        public void ChangeShortCutKey(string key, EmotionItem item)
        {
            if (string.IsNullOrEmpty(key))
            { throw new ArgumentNullException("key", @"不允许值为null或空字符串"); }

            if (item == null)
            { throw new ArgumentNullException("item", @"不允许null值"); }

            // An existing mapping for key is overwritten so the key now resolves to item, and the
            // item's ShortCutKey is set after the map is updated.
            if (ItemsWithShortCutKey.ContainsKey(key))
            { itemsWithShortCutKey[key] = item; }
            else
            { ItemsWithShortCutKey.Add(key, item); }

            item.ShortCutKey = key;
        }

        public void SaveAsPackage(string path)
        {
            // Uses the field, so if Groups has never been read the main overload receives null and
            // writes nothing.
            SaveAsPackage(path, groups);
        }

        public void SaveAsPackage(string path, EmotionGroup emotionGroup)
        {
            // A single group is wrapped in a one-element list for the main overload.
            if (emotionGroup == null)
            {  throw new ArgumentNullException("emotionGroup", @"不能为null值"); }

            List<EmotionGroup> emotionGroups = new List<EmotionGroup>(1);
            emotionGroups.Add(emotionGroup);

            SaveAsPackage(path, emotionGroups);
        }

        public void SaveAsPackage(string path, string groupName, IEnumerable<EmotionItem> emotionItems)
        {
            if(groupName == null)
            { throw new ArgumentNullException("groupName", @"不能为null值"); }

            // The group takes copies, so the items stay in the groups that hold them.
            EmotionGroup emotionGroup = new EmotionGroup(groupName);
            // FileIndex is not copied because the main overload renumbers each item from 0 anyway;
            // ToList materializes the copies, since AddRange enumerates its argument twice and
            // would otherwise build two different sets.
            emotionGroup.Items.AddRange(emotionItems.Select(item => new EmotionItem
                {
                    ID = item.ID, OrgFile = item.OrgFile, FixFile = item.FixFile, Name = item.Name,
                    ShortCutKey = item.ShortCutKey, MultiFrame = item.MultiFrame
                }).ToList());

            List<EmotionGroup> emotionGroups = new List<EmotionGroup>(1);
            emotionGroups.Add(emotionGroup);

            SaveAsPackage(path, emotionGroups);
        }

        public void SaveAsPackage(string path, IEnumerable<EmotionGroup> emotionGroups)
        {
            int emotionCount = 0;

            // A null or empty path throws; a null or empty group list returns without creating any
            // file.
            if (string.IsNullOrEmpty(path))
            { throw new ArgumentNullException("path", @"不允许为null值"); }

            if (emotionGroups == null || emotionGroups.Count() == 0)
            { return; }

            // The total item count is the progress denominator, and progress is reported once per
            // written item: for 3 items, 1 of 3, 2 of 3, then 3 of 3.
            int totalItems = 0, current = 0;
            foreach (EmotionGroup emotionGroup in emotionGroups)
            {
                totalItems += emotionGroup.Items.Count;
            }

            DateTime dt = DateTime.Now;
            // The package's folder is created first so the storage file can be created inside it.
            IOUtils.CreateFolder(Path.GetDirectoryName(path));
            // Every storage here is created transacted, and the commits run from the inner
            // storages out: Files, then the config storage, and the root last.
            using (Storage eipFile = StorageFile.CreateStorageFile(path, StorageCreateMode.Create,
                                                                          StorageOpenMode.ReadWrite,
                                                                          StorageShareMode.ShareExclusive,
                                                                          StorageTransactedMode.Transacted))
            {
                // Face.Xml text built alongside the streams; its shape must stay what
                // ReadEipConfigFile parses.
                StringBuilder configure = new StringBuilder("<FACESETTING>\r\n");
                using (Storage files = eipFile.CreateStorage(EIP_FILES, StorageCreateMode.Create, 
                                                                        StorageOpenMode.ReadWrite, 
                                                                        StorageTransactedMode.Transacted))
                {
                    foreach (EmotionGroup emotionGroup in emotionGroups)
                    {
                        emotionCount += emotionGroup.Items.Count;

                        Storage curFiles = null;
                        // The unnamed group is written as a CUSTOMFACE element with its streams
                        // straight in Files; a named group becomes CUSTOMFACEGROUP with name as
                        // its first attribute and its streams in a child storage of that name,
                        // matching how OpenEip looks them up.
                        if (emotionGroup.Name == string.Empty)
                        {
                            configure.AppendFormat("<CUSTOMFACE version=\"{0}\" count=\"{1}\">\r\n",
                                                            emotionGroup.Version, emotionGroup.Items.Count);
                            curFiles = files;
                        }
                        else
                        {
                            configure.AppendFormat("<CUSTOMFACEGROUP name=\"{0}\" version=\"{1}\" count=\"{2}\">\r\n",
                                                                emotionGroup.Name, emotionGroup.Version,
                                                                emotionGroup.Items.Count);
                            curFiles = files.CreateStorage(emotionGroup.Name, StorageCreateMode.Create,
                                                                              StorageOpenMode.ReadWrite,
                                                                              StorageTransactedMode.Transacted);
                        }

                        for (int i = 0; i < emotionGroup.Items.Count; ++i)
                        {
                            EmotionItem emotionItem = emotionGroup.Items[i];
                            // Each item's FileIndex is overwritten with its position in this
                            // group, so numbering restarts at 0 in every group and the items
                            // passed in are changed.
                            emotionItem.FileIndex = i;
                            // Streams are named by FileIndex; the original image's bytes go into
                            // the bare-number stream.
                            using (StorageStream org = curFiles.CreateStream(string.Format("{0}", emotionItem.FileIndex)))
                            {
                                if (org != null)
                                {
                                    // Whole images are read into memory; File.ReadAllBytes throws
                                    // if the extracted file is missing.
                                    byte[] data = File.ReadAllBytes(emotionItem.OrgFile);
                                    org.Write(data, 0, data.Length);
                                }
                            }

                            using (StorageStream fix =  curFiles.CreateStream(string.Format("{0}fixed", emotionItem.FileIndex)))
                            {
                                if (fix != null)
                                {
                                    byte[] data = File.ReadAllBytes(emotionItem.FixFile);
                                    fix.Write(data, 0, data.Length);
                                }
                            }

                            // For ID A1, FileIndex 0, an OrgFile ending .gif and a FixFile ending
                            // .bmp, this writes a FACE with id, shortcut, tip, multiframe and
                            // FileIndex in that order, then FILE ORG text A1.gif and FILE FIXED
                            // text A1fixed.bmp; reading strips A1 from those texts and puts it
                            // back in front.
                            configure.AppendFormat("<FACE id=\"{0}\" shortcut=\"{1}\" tip=\"{2}\" multiframe=\"{3}\" FileIndex=\"{4}\">\r\n" +
                                                    "<FILE ORG>{0}{5}</FILE ORG>\r\n" +
                                                    "<FILE FIXED>{0}fixed{6}</FILE FIXED>\r\n" +
                                                    "</FACE>\r\n",
                                                    emotionItem.ID, emotionItem.ShortCutKey,
                                                    emotionItem.Name, emotionItem.MultiFrame,
                                                    emotionItem.FileIndex,
                                                    Path.GetExtension(emotionItem.OrgFile),
                                                    Path.GetExtension(emotionItem.FixFile));

                            OnEmotionSaveProgressChanged(Helper.ComputePercentage(++current, totalItems), null);
                        }

                        // Child storages are disposed per group; Files is disposed by its own
                        // using block.
                        if (curFiles != files)
                        {
                            curFiles.Dispose();
                        }

                        configure.Append(emotionGroup.Name == string.Empty ? "</CUSTOMFACE>\r\n  " :
                                                "</CUSTOMFACEGROUP>\r\n");
                    }

                    files.Commit();
                }

                configure.Append("</FACESETTING>\r\n");
                using (Storage eipConfig = eipFile.CreateStorage(EIP_CONFIG, StorageCreateMode.Create,
                                                                              StorageOpenMode.ReadWrite,
                                                                              StorageTransactedMode.Transacted))
                {
                    using (StorageStream configFile = eipConfig.CreateStream(EIP_CONFIG_FILE_NAME))
                    {
                        if (configFile != null)
                        {
                            // The config text is encoded with Encoding.Default, so its bytes
                            // depend on the machine's default encoding and reading it back must
                            // use a matching decoding.
                            byte[] data = Encoding.Default.GetBytes(configure.ToString());
                            configFile.Write(data, 0, data.Length);
                        }
                    }

                    eipConfig.Commit();
                }

                eipFile.Commit();
            }

            DateTime end = DateTime.Now;
            // Completion reports the number of items written and the time since just before the
            // package folder was created.
            if (EmotionSaveCompleted != null)
            { OnEmotionSaveCompleted(emotionCount, end - dt); }
        }

        /// <summary>
        /// Flattens the original files of every group, in group order, for a copy that keeps each
        /// file name.
        /// </summary>
        public void SaveAsImage(string folder)
        {
            List<string> orgFiles = new List<string>();
            foreach (EmotionGroup emotionGroup in Groups)
            {
                string[] emotions = new string[emotionGroup.Items.Count];
                int count = 0;
                foreach (EmotionItem emotionItem in emotionGroup.Items)
                {
                    emotions[count++] = emotionItem.OrgFile;
                }
                orgFiles.AddRange(emotions);
            }

            SaveAsImage(folder, orgFiles);
        }

        public void SaveAsImage(string folder, EmotionGroup group)
        {
            string[] emotions = new string[group.Items.Count];
            int count = 0;
            foreach (EmotionItem emotionItem in group.Items)
            {
                emotions[count++] = emotionItem.OrgFile;
            }

            SaveAsImage(folder, emotions);
        }

        /// <summary>
        /// emotions is enumerated twice, once by Count() and once by foreach, so a lazy sequence
        /// must yield the same items both times.
        /// </summary>
        public void SaveAsImage(string folder, IEnumerable<EmotionItem> emotions)
        {
            string[] emotionFiles = new string[emotions.Count()];
            int count = 0;

            foreach (EmotionItem emotionItem in emotions)
            {
                emotionFiles[count++] = emotionItem.OrgFile;
            }

            SaveAsImage(folder, emotionFiles);
        }

        /// <summary>
        /// Renaming variant of the whole-file export: the same flattening, but target names come
        /// from the prefix and a running number.
        /// </summary>
        public void SaveAsImage(string folder, string fileIndexFormat, string newPrefixString)
        {
            List<string> orgFiles = new List<string>();
            foreach (EmotionGroup emotionGroup in Groups)
            {
                string[] emotions = new string[emotionGroup.Items.Count];
                int count = 0;
                foreach (EmotionItem emotionItem in emotionGroup.Items)
                {
                    emotions[count++] = emotionItem.OrgFile;
                }
                orgFiles.AddRange(emotions);
            }

            SaveAsImage(folder, fileIndexFormat, newPrefixString, orgFiles);
        }

        public void SaveAsImage(string folder, string fileIndexFormat, string newPrefixString, EmotionGroup group)
        {
            string[] emotions = new string[group.Items.Count];
            int count = 0;
            foreach (EmotionItem emotionItem in group.Items)
            {
                emotions[count++] = emotionItem.OrgFile;
            }

            SaveAsImage(folder, fileIndexFormat, newPrefixString, emotions);
        }

        public void SaveAsImage(string folder, string fileIndexFormat, string newPrefixString, IEnumerable<EmotionItem> emotions)
        {
            string[] emotionFiles = new string[emotions.Count()];
            int count = 0;

            foreach (EmotionItem emotionItem in emotions)
            {
                emotionFiles[count++] = emotionItem.OrgFile;
            }

            SaveAsImage(folder, fileIndexFormat, newPrefixString, emotionFiles);
        }        
        
        private void SaveAsImage(string folder, IEnumerable<string> filePaths)
        {
            IOUtils.CreateFolder(folder);

            string newFilePath;
            int totalFiles = filePaths.Count(), current = 0;
            DateTime start = DateTime.Now;
            foreach (string orgFile in filePaths)
            {
                // Only the file name is kept, so originals with the same name in different groups
                // map to the same target path.
                newFilePath = Path.Combine(folder, Path.GetFileName(orgFile));

                IOUtils.CopyFile(orgFile, newFilePath);

                OnImageSaveProgressChanged(Helper.ComputePercentage(++current, totalFiles), null);
            }
            DateTime end = DateTime.Now;

            // Completion always reports the number of paths passed in.
            OnImageSaveCompleted(totalFiles, end - start);
        }

        private void SaveAsImage(string folder, string fileIndexFormat, string newPrefixString, IEnumerable<string> filePaths)
        {
            IOUtils.CreateFolder(folder);

            string newFilePath;
            // The length of fileIndexFormat sets the zero padding and its numeric value the first
            // number: 007 gives format D3 starting at 7, so files are named prefix007.ext,
            // prefix008.ext and so on; a number needing more digits is printed in full, such as
            // 1000.
            string formatString = string.Format("D{0}", fileIndexFormat.Length);
            // Convert.ToInt32 throws FormatException if the format text is not a number, before
            // any file is copied.
            int fileIndex = Convert.ToInt32(fileIndexFormat);
            int totalFiles = filePaths.Count(), current = 0;
            DateTime start = DateTime.Now;
            foreach (string orgFile in filePaths)
            {
                // The extension comes from each original file, so mixed image types keep their own
                // extensions.
                newFilePath = Path.Combine(folder, string.Format("{0}{1}{2}", newPrefixString,
                                                            (fileIndex++).ToString(formatString),
                                                            Path.GetExtension(orgFile)));

                IOUtils.CopyFile(orgFile, newFilePath);

                OnImageSaveProgressChanged(Helper.ComputePercentage(++current, totalFiles), null);
            }
            DateTime end = DateTime.Now;

            OnImageSaveCompleted(totalFiles, end - start);
        }
        #endregion

        #region Clear
        public void ClearTemp()
        {
            // Removes the temp folder and everything extracted into it; any failure, such as a
            // file still in use, is swallowed, so the folder may remain in whole or in part. Items
            // still pointing into it then refer to files that may no longer exist.
            try
            {
                Directory.Delete(tempFolder, true);
            }
            catch (Exception)
            { }
        }
        #endregion

        public EmotionItem AddImageAsEmotion(string imagePath, EmotionGroup emotionGroup)
        {
            if (emotionGroup == null)
            { throw new ArgumentNullException("emotionGroup", "不允许null值"); }

            // A missing source returns null rather than throwing; the group argument is checked
            // before that.
            if (!File.Exists(imagePath))
            { return null; }

            // The target folder is named from the group's ToString(), the same naming
            // ReadEipConfigFile uses for extracted paths.
            string dir = Path.Combine(tempFolder, emotionGroup.ToString());
            string orgFile = Path.Combine(dir, Path.GetFileName(imagePath));

            if (!Directory.Exists(dir))
            { IOUtils.CreateFolder(dir); }

            // Overwrites any file of the same name already in the group folder.
            File.Copy(imagePath, orgFile, true);

            // This method does not call emotionGroup.Items.Add; the item is returned to the
            // caller.
            EmotionItem emotion = new EmotionItem(emotionGroup);
            emotion.OrgFile = orgFile;
            emotion.FixFile = emotion.GetFixedImage();

            return emotion;
        }

        public void AddImageAsEmotion(string[] imagePaths, EmotionGroup emotionGroup)
        {
            if (emotionGroup == null)
            { throw new ArgumentNullException("emotionGroup", "不允许null值"); }

            string dir = Path.Combine(tempFolder, emotionGroup.ToString());
            if (!Directory.Exists(dir))
            { IOUtils.CreateFolder(dir); }

            string orgFile;
            // Items are collected first and added in one AddRange, so listeners get a single
            // EmotionItemAdded listing every accepted item.
            EmotionItem[] emotions = new EmotionItem[imagePaths.Count()];
            int count = 0, orgCount = EmotionCount;
            DateTime start = DateTime.Now;
            // Progress reuses the open counters with one unit per image: for 4 images FileLength
            // goes 1, 2, 3, 4 out of 4 and EmotionOpenProgressChanged fires each time.
            totalFileLength = imagePaths.Count();
            foreach (string imagePath in imagePaths)
            {
                orgFile = Path.Combine(dir, Path.GetFileName(imagePath));

                IOUtils.CopyFile(imagePath, orgFile);

                // Created without a group; AddRange moves it into this collection's group when it
                // accepts it.
                EmotionItem emotion = new EmotionItem();
                emotion.OrgFile = orgFile;
                emotion.FixFile = emotion.GetFixedImage();
                emotions[count++] = emotion;

                FileLength += 1;
            }
            emotionGroup.Items.AddRange(emotions);
            DateTime end = DateTime.Now;
            // openedFileLength is not used here, so zeroing these two restores the shared
            // counters.
            totalFileLength = fileLength = 0;

            // Reports through EmotionOpenCompleted, the same event Open uses, with the number of
            // emotions actually added; items AddRange rejects for a duplicate ID are not counted.
            if (EmotionOpenCompleted != null)
            { OnEmotionOpenCompleted(EmotionCount - orgCount, end - start); }
        }

        #region OnEvent(...)
        #region Progress
        /// <summary>
        /// 引发 <see cref="EmotionFile.EmotionOpenProgressChanged"/> 事件。
        /// </summary>
        /// <param name="percentage">进度百分比。</param>
        /// <param name="userState">异步操作的唯一用户标识。</param>
        private void OnEmotionOpenProgressChanged(int percentage, object userState)
        {
            // Each raiser checks for subscribers and builds its event arguments only when there is
            // at least one.
            if (EmotionOpenProgressChanged != null)
            {
                ProgressChangedEventArgs e = new ProgressChangedEventArgs(percentage, userState);
                EmotionOpenProgressChanged(this, e);
            }            
        }

        /// <summary>
        /// 引发 <see cref="EmotionSaveProgressChanged"/> 事件。
        /// </summary>
        /// <param name="percentage">进度百分比。</param>
        /// <param name="userState">异步操作的唯一用户标识。</param>
        private void OnEmotionSaveProgressChanged(int percentage, object userState)
        {
            if (EmotionSaveProgressChanged != null)
            {
                ProgressChangedEventArgs e = new ProgressChangedEventArgs(percentage, userState);
                EmotionSaveProgressChanged(this, e);
            }
        }

        /// <summary>
        /// 引发 <see cref="EmotionFile.ImageSaveProgressChanged"/> 事件。
        /// </summary>
        /// <param name="percentage">进度百分比。</param>
        /// <param name="userState">异步操作的唯一用户标识。</param>
        private void OnImageSaveProgressChanged(int percentage, object userState)
        {
            if (ImageSaveProgressChanged != null)
            {
                ProgressChangedEventArgs e = new ProgressChangedEventArgs(percentage, userState);
                ImageSaveProgressChanged(this, e);
            }
        }

        /// <summary>
        /// 引发 <see cref="EmotionFile.EmotionOpenCompleted"/> 事件。
        /// </summary>
        /// <param name="emotionCount">表符数量。</param>
        /// <param name="time">所用时间。</param>
        private void OnEmotionOpenCompleted(int emotionCount, TimeSpan time)
        {
            if (EmotionOpenCompleted != null)
            {
                ProgressCompletedEventArgs e = new ProgressCompletedEventArgs(emotionCount, time);
                EmotionOpenCompleted(this, e);
            }
        }

        /// <summary>
        /// 引发 <see cref="EmotionSaveCompleted"/> 事件。
        /// </summary>
        /// <param name="emotionCount">表符数量。</param>
        /// <param name="time">所用时间。</param>
        private void OnEmotionSaveCompleted(int emotionCount, TimeSpan time)
        {
            if (EmotionSaveCompleted != null)
            {
                ProgressCompletedEventArgs e = new ProgressCompletedEventArgs(emotionCount, time);
                EmotionSaveCompleted(this, e);
            }
        }

        /// <summary>
        /// 引发 <see cref="EmotionFile.ImageSaveCompleted"/> 事件。
        /// </summary>
        /// <param name="imageCount">图片数量。</param>
        /// <param name="time">所用时间。</param>
        private void OnImageSaveCompleted(int imageCount, TimeSpan time)
        {
            if (ImageSaveCompleted != null)
            {
                ProgressCompletedEventArgs e = new ProgressCompletedEventArgs(imageCount, time);
                ImageSaveCompleted(this, e);
            }
        }
        #endregion

        #region EmotionGroup
        internal void OnEmotionGroupAdded(EmotionGroup emotionGroup)
        {
            if (EmotionGroupAdded != null)
            {
                EmotionGroupEventArgs e = new EmotionGroupEventArgs(emotionGroup);
                EmotionGroupAdded(this, e);
            }
        }

        internal void OnEmotionGroupRenamed(EmotionGroup emotionGroup, string oldName)
        {
            if (EmotionGroupRenamed != null)
            {
                EmotionGroupRenamedEventArgs e = new EmotionGroupRenamedEventArgs(emotionGroup, oldName);
                EmotionGroupRenamed(this, e);
            }
        }

        internal void OnEmotionGroupMovedBack(EmotionGroup emotionGroup)
        {
            if (EmotionGroupMovedBack != null)
            {
                EmotionGroupEventArgs e = new EmotionGroupEventArgs(emotionGroup);
                EmotionGroupMovedBack(this, e);
            }
        }

        internal void OnEmotionGroupMovedForward(EmotionGroup emotionGroup)
        {
            if (EmotionGroupMovedForward != null)
            {
                EmotionGroupEventArgs e = new EmotionGroupEventArgs(emotionGroup);
                EmotionGroupMovedForward(this, e);
            }
        }

        internal void OnEmotionGroupRemoved(EmotionGroup emotionGroup)
        {
            if (EmotionGroupRemoved != null)
            {
                EmotionGroupEventArgs e = new EmotionGroupEventArgs(emotionGroup);
                EmotionGroupRemoved(this, e);
            }
        }

        internal void OnEmotionGroupCleared()
        {
            if (EmotionGroupsCleared != null)
            {
                EventArgs e = new EventArgs();
                EmotionGroupsCleared(this, e);
            }
        }

        internal void OnEmotionGroupInserted(int index, EmotionGroup group)
        {
            if (EmotionGroupInserted != null)
            {
                EmotionGroupInsertedEventArgs e = new EmotionGroupInsertedEventArgs(index, group);
                EmotionGroupInserted(this, e);
            }
        }
        #endregion

        #region EmotionItem
        internal void OnEmotionItemShortCutKeyChanged(EmotionItem emotionItem)
        {
            if (EmotionItemShortCutKeyChanged != null)
            {
                EmotionItemEventArgs e = new EmotionItemEventArgs(emotionItem);
                EmotionItemShortCutKeyChanged(this, e);
            }
        }

        internal void OnEmotionItemAdded(EmotionGroup group, List<EmotionItem> emotionItems)
        {
            if (EmotionItemAdded != null)
            {
                EmotionItemsEventArgs e = new EmotionItemsEventArgs(group, emotionItems);
                EmotionItemAdded(this, e);
            }
        }
        internal void OnEmotionItemMovedBack(EmotionItem emotionItem)
        {
            if (EmotionItemMovedBack != null)
            {
                EmotionItemEventArgs e = new EmotionItemEventArgs(emotionItem);
                EmotionItemMovedBack(this, e);
            }
        }

        internal void OnEmotionItemMovedForward(EmotionItem emotionItem)
        {
            if (EmotionItemMovedForward != null)
            {
                EmotionItemEventArgs e = new EmotionItemEventArgs(emotionItem);
                EmotionItemMovedForward(this, e);
            }
        }

        internal void OnEmotionItemRemoved(EmotionGroup group, List<EmotionItem> emotionItems)
        {
            if (EmotionItemRemoved != null)
            {
                EmotionItemsEventArgs e = new EmotionItemsEventArgs(group, emotionItems);
                EmotionItemRemoved(this, e);
            }
        }

        internal void OnEmotionItemsCleared(EmotionGroup emotionGroup)
        {
            if (EmotionItemsCleared != null)
            {
                EmotionGroupEventArgs e = new EmotionGroupEventArgs(emotionGroup);
                EmotionItemsCleared(this, e);
            }
        }

        internal void OnEmotionItemInserted(int index, EmotionItem item)
        {
            if (EmotionItemInserted != null)
            {
                EmotionItemInsertedEventArgs e = new EmotionItemInsertedEventArgs(index, item);
                EmotionItemInserted(this, e);
            }
        }
        #endregion
        #endregion


        #region Class EmotionGroupCollection
        /// <summary>
        /// Use System.Collections.ObjectModel.KeyedCollection&lt;TKey, TItem&gt; 
        /// instead of System.Collections.ObjectModel.Collection&lt;T&gt;, because the key of element need changing 
        /// frequently
        /// </summary>
        public class EmotionGroupCollection : KeyedCollection<string, EmotionGroup>
        {
            /// <summary>
            /// Owner whose shortcut map and events this collection updates; every method that
            /// raises an event checks it for null first.
            /// </summary>
            internal EmotionFile EmotionFile
            { get; private set; }

            internal EmotionGroupCollection(EmotionFile owner)
            {
                EmotionFile = owner;
            }

            /// <summary>
            /// Groups are keyed by name, so one collection holds at most one group per name, and
            /// the unnamed group is keyed by its empty name.
            /// </summary>
            protected override string GetKeyForItem(EmotionGroup item)
            {
                return item.Name;
            }

            /// <summary>
            /// A group's name change has to go through here, because KeyedCollection keeps its own
            /// key lookup and would otherwise still find the group under the old name; a name
            /// already in use throws ArgumentException.
            /// </summary>
            internal new void ChangeItemKey(EmotionGroup item, string newKey)
            {
                if (Contains(newKey))
                {
                    throw new ArgumentException("键值已经存在", "item");
                }
                base.ChangeItemKey(item, newKey);
            }

            /// <summary>
            /// A group not yet stored is appended, gets this owner, has its shortcut keys
            /// registered and raises EmotionGroupAdded; when Contains(item) is already true its
            /// items are appended to the stored group with that name instead, and no group event
            /// fires. base.Add throws ArgumentException if another stored group already uses the
            /// name.
            /// </summary>
            public new void Add(EmotionGroup item)
            {
                if (item == null)
                { return; }

                item.EmotionFile = EmotionFile;

                if (!Contains(item))
                {
                    base.Add(item);

                    if (EmotionFile != null)
                    {
                        MoveItemToEmotionFile(item);

                        EmotionFile.OnEmotionGroupAdded(item);
                    }
                }
                else
                {
                    base[item.Name].Items.AddRange(item.Items.ToArray());
                }
            }

            /// <summary>
            /// Creates an empty group by name; an existing name is ignored, and with no items there
            /// are no shortcut keys to register.
            /// </summary>
            public void Add(string key)
            {
                if (!Contains(key))
                {
                    EmotionGroup item = new EmotionGroup(key);
                    item.EmotionFile = EmotionFile;
                    base.Add(item);

                    if (EmotionFile != null)
                    {
                        EmotionFile.OnEmotionGroupAdded(item);
                    }
                }
            }

            public void AddRange(IEnumerable<EmotionGroup> items)
            {
                foreach (EmotionGroup item in items)
                {
                    Add(item);
                }
            }

            /// <summary>
            /// Empties the list and raises EmotionGroupsCleared once; no per-group removed events
            /// are raised.
            /// </summary>
            public new void Clear()
            {
                base.Clear();

                if (EmotionFile != null)
                {
                    EmotionFile.OnEmotionGroupCleared();
                }
            }

            /// <summary>
            /// Shortcut keys of the removed group's items leave the owner's map before
            /// EmotionGroupRemoved is raised.
            /// </summary>
            public new bool Remove(EmotionGroup item)
            {
                bool ret = base.Remove(item);

                if (EmotionFile != null)
                {
                    if (ret)
                    {
                        MoveItemFromEmotionFile(item);

                        EmotionFile.OnEmotionGroupRemoved(item);
                    }
                }

                return ret;
            }

            /// <summary>
            /// The group is fetched before removal so its items can still be unregistered
            /// afterwards.
            /// </summary>
            public new bool Remove(string key)
            {
                bool ret = false;
                if (Contains(key))
                {
                    EmotionGroup item = base[key];
                    ret = base.Remove(key);
                    if (EmotionFile != null)
                    {
                        if (ret)
                        {
                            MoveItemFromEmotionFile(item);

                            EmotionFile.OnEmotionGroupRemoved(item);
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// Out-of-range indexes return null instead of throwing.
            /// </summary>
            public new EmotionGroup RemoveAt(int index)
            {
                if (index >= 0 && index < Count)
                {
                    EmotionGroup item = this[index];
                    base.RemoveAt(index);
                    if (EmotionFile != null)
                    {
                        MoveItemFromEmotionFile(item);

                        EmotionFile.OnEmotionGroupRemoved(item);
                    }

                    return item;
                }
                return null;
            }

            public void RemoveRange(IEnumerable<EmotionGroup> items)
            {
                foreach (EmotionGroup item in items)
                {
                    Remove(item);
                }
            }

            /// <summary>
            /// Only the index of an existing group is accepted, 0 to Count - 1, so inserting at the
            /// end is ignored and needs Add; a duplicate name makes base.Insert throw
            /// ArgumentException.
            /// </summary>
            public new void Insert(int index, EmotionGroup item)
            {
                if (item == null)
                { return; }

                if (index >= 0 && index < Count)
                {
                    item.EmotionFile = EmotionFile;
                    
                    base.Insert(index, item);

                    if (EmotionFile != null)
                    {
                        MoveItemToEmotionFile(item);

                        EmotionFile.OnEmotionGroupInserted(index, item);
                    }
                }
            }

            #region Emotion Item Specific Section
            /// <summary>
            /// Registers each item's shortcut key in the owner's map; an item whose key is already
            /// registered, for example by a group loaded earlier, has its key cleared instead.
            /// ContainShortCutKey runs first and creates the map, so the field is not null at the
            /// Add call.
            /// </summary>
            private void MoveItemToEmotionFile(EmotionGroup group)
            {
                foreach (EmotionItem item in group.Items)
                {
                    if (!string.IsNullOrEmpty(item.ShortCutKey))
                    {
                        if (EmotionFile.ContainShortCutKey(item.ShortCutKey))
                        {
                            item.ShortCutKey = string.Empty;
                        }
                        else
                        {
                            EmotionFile.itemsWithShortCutKey.Add(item.ShortCutKey, item);
                        }
                    }
                }
            }

            /// <summary>
            /// Removes each item's key from the map if present, whichever item that key currently
            /// points to.
            /// </summary>
            private void MoveItemFromEmotionFile(EmotionGroup group)
            {
                foreach (EmotionItem item in group.Items)
                {
                    if (!string.IsNullOrEmpty(item.ShortCutKey) && 
                        EmotionFile.ItemsWithShortCutKey.ContainsKey(item.ShortCutKey))
                    {
                        EmotionFile.ItemsWithShortCutKey.Remove(item.ShortCutKey);
                    }
                }
            }
            #endregion

            /// <summary>
            /// Swaps the group at index with the next one through the base RemoveAt and Insert,
            /// which skip the methods hidden here, so no removed or inserted events and no
            /// shortcut-map changes happen, only EmotionGroupMovedBack. Valid for 0 to Count - 2:
            /// with 4 groups, index 1 moves to 2 and index 3 is ignored.
            /// </summary>
            internal void MoveItemBack(int index)
            {
                if (index > -1 && index < Count - 1)
                {
                    int toIndex = index + 1;
                    EmotionGroup item = this[index];
                    base.RemoveAt(index);
                    base.Insert(toIndex, item);

                    if (EmotionFile != null)
                    {
                        EmotionFile.OnEmotionGroupMovedBack(item);
                    }
                }
            }

            /// <summary>
            /// Mirror of MoveItemBack: an index from 1 to Count - 1 moves one place toward the
            /// front, and index 0 is ignored.
            /// </summary>
            internal void MoveItemForward(int index)
            {
                if (index > 0 && index < Count)
                {
                    int toIndex = index - 1;
                    EmotionGroup item = this[index];
                    base.RemoveAt(index);
                    base.Insert(toIndex, item);

                    if (EmotionFile != null)
                    {
                        EmotionFile.OnEmotionGroupMovedForward(item);
                    }
                }
            }
        }
        #endregion

        #region Class EmotionItemCollection
        /// <summary>
        /// Use System.Collections.ObjectModel.KeyedCollection&lt;TKey, TItem&gt; 
        /// instead of System.Collections.ObjectModel.Collection&lt;T&gt;, because the key of element need changing 
        /// frequently
        /// </summary>
        public class EmotionItemCollection : KeyedCollection<string, EmotionItem>
        {
            /// <summary>
            /// Owner used only to raise item events; while it is null the collection raises none.
            /// </summary>
            internal EmotionFile EmotionFile
            { get; set; }

            /// <summary>
            /// Group every item accepted by AddItem is moved into.
            /// </summary>
            internal EmotionGroup EmotionGroup
            { get; set; }

            internal EmotionItemCollection(EmotionFile owner, EmotionGroup group)
                : this(owner)
            {
                // The group is required here, although the one-argument constructor leaves it
                // null.
                if (group == null)
                {
                    throw new ArgumentNullException("group", "不允许null值");
                }

                EmotionGroup = group;
            }

            internal EmotionItemCollection(EmotionFile owner)
            {
                EmotionFile = owner;
            }

            /// <summary>
            /// Items are keyed by ID, so each ID appears at most once in a collection.
            /// </summary>
            protected override string GetKeyForItem(EmotionItem item)
            {
                return item.ID;
            }

            /// <summary>
            /// Like the group version, but after the duplicate check a key change for an item not
            /// in this collection is ignored.
            /// </summary>
            internal new void ChangeItemKey(EmotionItem item, string newKey)
            {
                if (Contains(newKey))
                {
                    throw new ArgumentException("键值已经存在", "item");
                }

                if (base.Contains(item))
                {
                    base.ChangeItemKey(item, newKey);
                }
            }

            /// <summary>
            /// Shared by Add and AddRange: rejects null and duplicate IDs, and moves the item out
            /// of its previous group's collection before storing it here.
            /// </summary>
            private bool AddItem(EmotionItem item)
            {
                if (item == null)
                {
                    return false;
                }

                if (!Contains(item.ID))
                {
                    MoveToGroup(item, EmotionGroup);
                    base.Add(item);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// EmotionItemAdded is raised even when the item was rejected, in which case the list
            /// is empty.
            /// </summary>
            public new void Add(EmotionItem item)
            {
                List<EmotionItem> items = new List<EmotionItem>(1);
                if (AddItem(item))
                {
                    items.Add(item);
                }

                if (EmotionFile != null)
                {
                    EmotionFile.OnEmotionItemAdded(EmotionGroup, items);
                }
            }

            /// <summary>
            /// items is enumerated twice, once to copy and once to add, so it must yield the same
            /// objects both times; rejected items are dropped from the copy, so for three items
            /// with one duplicate ID the event lists two.
            /// </summary>
            public void AddRange(IEnumerable<EmotionItem> items)
            {
                List<EmotionItem> emotionItems = new List<EmotionItem>(items);
                foreach (EmotionItem item in items)
                {
                    if (!AddItem(item))
                    {
                        emotionItems.Remove(item);
                    }
                }

                if (EmotionFile != null)
                {
                    EmotionFile.OnEmotionItemAdded(EmotionGroup, emotionItems);
                }
            }

            /// <summary>
            /// Raises EmotionItemsCleared with this collection's group once the items are gone.
            /// </summary>
            public new void Clear()
            {
                base.Clear();

                if (EmotionFile != null)
                {
                    EmotionFile.OnEmotionItemsCleared(EmotionGroup);
                }
            }

            /// <summary>
            /// Raises EmotionItemRemoved with a one-item list only if the item was actually
            /// removed.
            /// </summary>
            public new bool Remove(EmotionItem item)
            {
                bool ret = base.Remove(item);

                if (EmotionFile != null)
                {
                    if (ret)
                    {
                        List<EmotionItem> items = new List<EmotionItem>(1);
                        items.Add(item);
                        EmotionFile.OnEmotionItemRemoved(EmotionGroup, items);
                    }
                }

                return ret;
            }

            /// <summary>
            /// The item is looked up by ID first so the event can carry the object itself.
            /// </summary>
            public new bool Remove(string key)
            {
                bool ret = false;

                if (Contains(key))
                {
                    EmotionItem item = base[key];
                    ret = base.Remove(key);

                    if (EmotionFile != null)
                    {
                        if (ret)
                        {
                            List<EmotionItem> items = new List<EmotionItem>(1);
                            items.Add(item);
                            EmotionFile.OnEmotionItemRemoved(EmotionGroup, items);
                        }
                    }
                }

                return ret;
            }

            /// <summary>
            /// Out-of-range indexes are ignored without an event.
            /// </summary>
            public new void RemoveAt(int index)
            {
                if (index >= 0 && index < Count)
                {
                    EmotionItem item = this[index];
                    base.RemoveAt(index);

                    if (EmotionFile != null)
                    {
                        List<EmotionItem> items = new List<EmotionItem>(1);
                        items.Add(item);
                        EmotionFile.OnEmotionItemRemoved(EmotionGroup, items);
                    }
                }
            }

            /// <summary>
            /// Uses base.Remove so one EmotionItemRemoved carries every removed item instead of one
            /// event each; items not found are dropped from that list.
            /// </summary>
            public void RemoveRange(IEnumerable<EmotionItem> items)
            {
                List<EmotionItem> emotionItems = new List<EmotionItem>(items);
                foreach (EmotionItem item in items)
                {
                    if (!base.Remove(item))
                    {
                        emotionItems.Remove(item);
                    }
                }

                if (EmotionFile != null)
                {
                    EmotionFile.OnEmotionItemRemoved(EmotionGroup, emotionItems);
                }
            }

            /// <summary>
            /// Same index rule as the group Insert, 0 to Count - 1. It sets item.Group directly
            /// instead of calling MoveToGroup, and a duplicate ID makes base.Insert throw
            /// ArgumentException.
            /// </summary>
            public new void Insert(int index, EmotionItem item)
            {
                if (index >= 0 && index < Count)
                {
                    item.Group = EmotionGroup;

                    base.Insert(index, item);

                    if (EmotionFile != null)
                    {
                        EmotionFile.OnEmotionItemInserted(index, item);
                    }
                }
            }

            /// <summary>
            /// When the group differs, writes the group field directly and then removes the item
            /// from its old group's collection, which can raise EmotionItemRemoved there before
            /// this add raises EmotionItemAdded; with no old group only the field is set, and an
            /// item already in newGroup is left alone.
            /// </summary>
            private void MoveToGroup(EmotionItem item, EmotionGroup newGroup)
            {
                EmotionGroup oldGroup = item.Group;

                if (newGroup != oldGroup)
                {
                    item.group = newGroup;
                    if (oldGroup != null)
                    {
                        oldGroup.Items.Remove(item);
                    }
                }
            }

            /// <summary>
            /// Same swap as the group version: the base calls leave the item's group and IDs
            /// untouched and only EmotionItemMovedBack is raised; valid for 0 to Count - 2.
            /// </summary>
            internal void MoveItemBack(int index)
            {
                if (index > -1 && index < Count - 1)
                {
                    int toIndex = index + 1;
                    EmotionItem item = this[index];
                    base.RemoveAt(index);
                    base.Insert(toIndex, item);

                    if (EmotionFile != null)
                    {
                        EmotionFile.OnEmotionItemMovedBack(item);
                    }
                }
            }

            /// <summary>
            /// Moves one place toward the front through the base calls; index 0 is ignored and only
            /// EmotionItemMovedForward is raised.
            /// </summary>
            internal void MoveItemForward(int index)
            {
                if (index > 0 && index < Count)
                {
                    int toIndex = index - 1;
                    EmotionItem item = this[index];
                    base.RemoveAt(index);
                    base.Insert(toIndex, item);

                    if (EmotionFile != null)
                    {
                        EmotionFile.OnEmotionItemMovedForward(item);
                    }
                }
            }
        }
        #endregion
    }
}
