namespace Solnetro.Util
{
    /// <summary>
    /// 无参数的通用委托，用于跨线程调用。
    /// </summary>
    public delegate void SolnetroDelegate();

    /// <summary>
    /// 一个参数的通用委托，用于跨线程调用。
    /// </summary>
    public delegate void SolnetroDelegate<T>(T arg);

    /// <summary>
    /// 三个参数的通用委托，用于跨线程调用。
    /// </summary>
    public delegate void SolnetroDelegate<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}
