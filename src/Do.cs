using JALRAVIO.Entity;

namespace JALRAVIO.AOIStagePart
{
    /// <summary>
    /// 处理队列中的元素
    /// </summary>
    public delegate void DoHandler(Cell cell);
    /// <summary>
    /// 图片类型
    /// </summary>
    public enum ImageType
    {
        png,
        jpg,
        /// <summary>
        /// hobj saves the HALCON object in its own serialized format instead of a common picture
        /// file.
        /// </summary>
        hobj
    }

    /// <summary>
    /// 新消息
    /// </summary>
    public delegate void NewMessageHandle(string msg);

    /// <summary>
    /// 运行方式
    /// </summary>
    public enum RunWay
    {
        /// <summary>
        /// First member, so it is the zero default for an unset RunWay.
        /// </summary>
        secquence,
        parallel
    }
}
