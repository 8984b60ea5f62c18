namespace CalneVio.Media.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// An attached dependency property that allows a default width
    /// to be set on a column definition.
    /// </summary>
    /// <remarks>
    /// Intended as a complement to CollapsibleGridPanel.  Can also
    /// be used if use of attached dependency properties are desired
    /// when dealing with column definitions.
    /// </remarks>
    public class CollapsibleGridColumn
    {
        /// <summary>
        /// Dependency property identifier.
        /// </summary>
        public static readonly DependencyProperty DefaultWidthProperty = DependencyProperty.RegisterAttached(
            DefaultWidthPropertyName,
            typeof(GridLength),
            typeof(ColumnDefinition),
            new FrameworkPropertyMetadata(new GridLength(1.0, GridUnitType.Auto)));

        /// <summary>
        /// The same name is used when registering the property, so the attached property in XAML is
        /// written as DefaultWidth.
        /// </summary>
        private const string DefaultWidthPropertyName = "DefaultWidth";

        /// <summary>
        /// Gets the collapsible grid default width.
        /// </summary>
        /// <param name="target">The object to get the default width from.</param>
        /// <returns>The collapsible grid default width.</returns>
        public static GridLength GetDefaultWidth(ColumnDefinition target)
        {
            return (GridLength)target.GetValue(DefaultWidthProperty);
        }

        /// <summary>
        /// Sets the collapsible grid default width.
        /// </summary>
        /// <param name="target">The object to set the default width.</param>
        /// <param name="value">The default width.</param>
        public static void SetDefaultWidth(ColumnDefinition target, GridLength value)
        {
            // The value is read by CollapsibleGridPanel when it resets column sizes. Unset columns
            // read as Auto width.
            target.SetValue(DefaultWidthProperty, value);
        }
    }
}
