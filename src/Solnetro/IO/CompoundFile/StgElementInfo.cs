/*
 * Holds the name and kind (storage or stream) of one entry listed by Storage.GetChildElementsInfo,
 * set only by the constructor.
 */
namespace Solnetro.IO.CompoundFile
{
    /// <summary>
    /// 复合文件中一个元素（存储对象或流）的信息。
    /// </summary>
    public class StgElementInfo
    {
        public string Name
        { get; private set; }

        public StgElementType StgType
        { get; private set; }

        public StgElementInfo(string name, StgElementType stgType)
        {
            this.Name = name;
            this.StgType = stgType;
        }
    }
}
