namespace Torrora.Media.Sync
{
    /// <summary>Category and check ids of the code-analysis rules that SuppressMessage attributes name.</summary>
    internal static class FxCopRuleSuppressions
    {
        public const string NAMING = "Microsoft.Naming";
        public const string IDENTIFIER_SHOULD_NOT_HAVE_INCORRECT_PREFIX = "CA1722:IdentifiersShouldNotHaveIncorrectPrefix";
    }
}
