namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// メッセージボックス種別
    /// </summary>
    public enum MessageBoxType
    {
        /// <summary>
        /// エラー
        /// </summary>
        Error,

        /// <summary>
        /// 警告
        /// </summary>
        Warning,

        /// <summary>
        /// 情報
        /// </summary>
        Info,
        Information = Info
    }
}
