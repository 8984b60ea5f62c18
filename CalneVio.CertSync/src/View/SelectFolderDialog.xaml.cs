/*
 * Control that shows a path and lets the user pick a file or a folder through a Windows Forms
 * dialog. Its string dependency properties are set or bound from XAML. OpenFolderDialog, a routed
 * event handler, reads DialogType to choose the dialog. On OK it writes the choice into PathName
 * and pushes it through PathName's binding. On cancel PathName is left unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.CertSync.View
{
    /// <summary>
    /// Interaction logic for SelectFolderDialog.xaml
    /// </summary>
    public partial class SelectFolderDialog 
    {
        // Using a DependencyProperty as the backing store for PathName.
        public static DependencyProperty PathNameProperty =
            DependencyProperty.Register("PathName",
            typeof(string),
            typeof(SelectFolderDialog), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for ButtonText.
        public static DependencyProperty ButtonTextProperty =
            DependencyProperty.Register("ButtonText",
            typeof(string),
            typeof(SelectFolderDialog), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Description.
        public static DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description",
            typeof(string),
            typeof(SelectFolderDialog), new PropertyMetadata(null));

        /// <summary>
        /// Only the exact, case-sensitive value "File" selects the file picker. Null, empty, "file"
        /// or any other value gives the folder browser.
        /// </summary>
        public static DependencyProperty DialogTypeProperty =
            DependencyProperty.Register("DialogType",
                                        typeof (string),
                                        typeof (SelectFolderDialog), new PropertyMetadata(null));

        public static DependencyProperty DialogMinWidthProperty =
            DependencyProperty.Register("DialogMinWidth",
                                        typeof(string),
                                        typeof(SelectFolderDialog), new PropertyMetadata(null));

        public SelectFolderDialog()
        {
            InitializeComponent();
        }

        public void OpenFolderDialog(object sender, RoutedEventArgs e)
        {
            // For example, DialogType null takes the else branch, and DialogType "File" opens the
            // file picker.
            if (!string.IsNullOrEmpty(DialogType) && DialogType == "File")
            {
                using (var browseDlg = new System.Windows.Forms.OpenFileDialog())
                {
                    // With both checks on, the dialog rejects names that do not exist, so FileName
                    // refers to an existing file when OK comes back.
                    browseDlg.CheckFileExists = true;
                    browseDlg.CheckPathExists = true;
                    browseDlg.Multiselect = false;
                    browseDlg.Title = Description;
                    // There are three filter entries. The first, *.cer, is shown at first because
                    // FilterIndex starts at 1.
                    browseDlg.Filter = "cert files (*.cer)|*.cer|txt files (*.txt)|*.txt|All files (*.*)|*.*";

                    var result = browseDlg.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        PathName = browseDlg.FileName;
                        // Setting PathName alone would not reach the source under an Explicit
                        // update trigger, so the source is updated by hand. If PathName has no
                        // binding, be is null and only the local value changes.
                        var be = GetBindingExpression(PathNameProperty);
                        if (be != null)
                            be.UpdateSource();
                    }
                }
            }
            else
            {
                using (var browseDlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // In this branch ButtonText supplies the prompt. Description is used only as
                    // the file dialog's title.
                    browseDlg.Description = ButtonText;
                    // Seeding SelectedPath with the current PathName opens the browser at the path
                    // chosen before.
                    browseDlg.SelectedPath = PathName;
                    browseDlg.ShowNewFolderButton = true;

                    var result = browseDlg.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        // The chosen folder replaces PathName only on OK, so Cancel keeps the old
                        // path.
                        PathName = browseDlg.SelectedPath;
                        var be = GetBindingExpression(PathNameProperty);
                        if (be != null)
                            be.UpdateSource();
                    }
                }
            }
        }

        #region Properties
        public string PathName
        {
            // The as cast returns null for any value that is not a string, and the registered
            // default is null too. All five accessors share this behaviour.
            get { return GetValue(PathNameProperty) as string; }
            set { SetValue(PathNameProperty, value); }
        }

        public string ButtonText
        {
            get { return GetValue(ButtonTextProperty) as string; }
            set { SetValue(ButtonTextProperty, value); }
        }

        public string Description
        {
            get { return GetValue(DescriptionProperty) as string; }
            set { SetValue(DescriptionProperty, value); }
        }

        public string DialogType
        {
            get { return GetValue(DialogTypeProperty) as string; }
            set { SetValue(DialogTypeProperty, value); }
        }

        public string DialogMinWidth
        {
            get { return GetValue(DialogMinWidthProperty) as string; }
            set { SetValue(DialogMinWidthProperty, value); }
        }
        #endregion
    }
}
