namespace _59UploadControl
{
    /// <summary>
    /// 每个应用程序域的启动钩子，各类型的静态构造函数都会调用它
    /// </summary>
    internal static class _59UpRun
    {
        /// <summary>
        /// 本组件没有需要在应用程序域内只做一次的工作；可按任意顺序多次调用，从不抛出异常
        /// </summary>
        internal static void Startup()
        {
        }
    }
}
