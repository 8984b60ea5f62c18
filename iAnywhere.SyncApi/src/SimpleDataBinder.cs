using System.Windows.Forms;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// The SimpleDataBinder class is an example of how the user interface application can bind its
    /// properties to SyncAPI properties. No internal API properties are overwritten.
    /// </summary>
    /// <example>
    /// This code sample is the constructor from the C# sample application UserControl.cs. This example assumes you read the <see cref="ActiveProfile"/> constructor discussion and are not providing a default dataset file.
    /// 
    /// This example populates the UserName UI text box, which is defined in the properties window of the UserControl.cs sample. Since the UserName text box is provided a name, the data binding is considered simple. This means the user name text box simply reflects the current user name in the active profile.
    /// 
    /// <code>
    /// SimpleDataBinder.BindField(activeProfileUserNameTextBox, "Text", activeProfile, "LoginUserName");
    /// </code>
    /// 
    /// </example>

    public class SimpleDataBinder
    {
        /// <summary>
        /// Initialize the user interface with the current SyncAPI stored properties.
        /// </summary>
        /// <param name="control">The UI element.</param>
        /// <param name="propertyName">The UI property to populate.</param>
        /// <param name="dataSource">The SyncObject containing the source properties.</param>
        /// <param name="dataMember">The SyncAPI property to retrieve.</param>
        public static void BindField(Control control, string propertyName, object dataSource, string dataMember)
        {
            // Remove any existing bindings for this control
            for (int i = control.DataBindings.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps the indexes of unvisited bindings valid while items are
                // removed.
                Binding bindings = control.DataBindings[i];
                // Only bindings for the same target property are dropped; bindings on other
                // properties of the control stay, so the new Add does not meet an existing binding
                // for that property.
                if (bindings.PropertyName == propertyName)
                {
                    // Removing the old binding first matters because DataBindings.Add throws when
                    // the property is already bound.
                    control.DataBindings.Remove(bindings);
                }

            }

            // Add the new binding.
            control.DataBindings.Add(propertyName, dataSource, dataMember);
        }
    }
}
