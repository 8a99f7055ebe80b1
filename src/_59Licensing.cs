/*
 * Carries no state; its static constructor only runs _59UpRun.Startup before the type is first
 * used.
 */
namespace _59UploadControl
{
    /// <summary>
    /// 描述客户授权机制的类 
    /// </summary>
    internal class _59Licensing
    {
        public _59Licensing()
        {
        }

        static _59Licensing()
        {
            _59UpRun.Startup();
        }
    }
}
