using System;
using System.ComponentModel;


namespace CalneVioHelper.Common
{
    /// <summary>
    /// RIM的桌面助手主程序窗口需要实现的接口，主要是供文件监控之类的功能使用。
    /// </summary>
    public interface IDesktopHelperWindow
    {
        /// <summary>
        /// RIM桌面助手退出事件
        /// </summary>
        event EventHandler<CancelEventArgs> Exiting;

        /// <summary>
        /// 应用程序退出事件
        /// </summary>
        event EventHandler ApplicationExit;
    }
}
