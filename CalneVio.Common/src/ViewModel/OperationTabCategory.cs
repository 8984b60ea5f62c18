namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// オペレーションタブのカテゴリ
    /// </summary>
    public enum OperationTabCategory
    {
        /// <summary>
        /// タスク
        /// </summary>
        Tasks,

        /// <summary>
        /// ライブラリ
        /// </summary>
        Library,

        /// <summary>
        /// 未分類
        /// </summary>
        Uncategorized,
        Sync = Tasks,
        MediaLibrary = Library,
        Software,
        Developer
    }
}
