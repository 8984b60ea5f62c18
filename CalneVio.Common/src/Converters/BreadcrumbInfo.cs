namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Selects which part of a breadcrumb entry the converter returns.
    /// </summary>
    public enum BreadcrumbInfo
    {
        Icon = 0,
        Text,
        Description,
        // Name the Documents feature (CalneVio.Documents) uses.
        ToolTipText = Description,
    }
}
