namespace Solnetro.IO.CompoundFile
{
    /// <summary>
    /// 创建存储对象的方式。
    /// </summary>
    public enum StorageCreateMode
    {
        /// <summary>
        /// 创建新的存储对象，同名文件被覆盖。
        /// </summary>
        Create
    }

    /// <summary>
    /// 存储对象的访问方式。
    /// </summary>
    public enum StorageOpenMode
    {
        ReadWrite
    }

    /// <summary>
    /// 存储文件的共享方式。
    /// </summary>
    public enum StorageShareMode
    {
        ShareExclusive
    }

    /// <summary>
    /// 存储对象的事务方式。Transacted 的文件在 Commit 时才写入。
    /// </summary>
    public enum StorageTransactedMode
    {
        Direct,
        Transacted
    }

    /// <summary>
    /// 复合文件中元素的类型。
    /// </summary>
    public enum StgElementType
    {
        Storage,
        Stream
    }
}
