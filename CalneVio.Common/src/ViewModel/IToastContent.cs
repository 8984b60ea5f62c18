using System;
using System.Windows.Controls;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// インターフェースです
    /// </summary>
    public interface IToastContent
    {
        /// <summary>
        /// コンテンツの可用性が変化した際に発生するイベント
        /// </summary>
        event EventHandler ContentAvailabilityChanged;

        /// <summary>
        /// コンテンツの可用性
        /// </summary>
        bool ContentAvailable { get; }

        /// <summary>
        /// Toast表示用のリージョン名
        /// </summary>
        string ToastViewRegionName { get; }

        /// <summary>
        /// Toastとして表示する共通ツールの要素
        /// </summary>
        object ToastView { get; }
    }
}
