namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// 更新メッセージの結果としてあり得るボタン
    /// </summary>
    public enum UpdateMessageBoxResult
    {
        /// <summary>
        /// キャンセルボタン
        /// </summary>
        Cancel = 2,

        /// <summary>
        /// 更新ボタン
        /// </summary>
        Update = 8
    }
}
