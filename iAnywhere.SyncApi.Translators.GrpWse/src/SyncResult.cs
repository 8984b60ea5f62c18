namespace iAnywhere.SyncApi.Translators.GrpWse
{
    /// <summary>
    /// Result codes the GroupWise providers compare the configuration calls' error codes with.
    /// </summary>
    internal enum SyncResult
    {
        SUCCESS = ErrorID.Success,
    }
}
