using System;
using System.Windows.Forms;

namespace iAnywhere.SyncApi.Dialogs
{
    /// <summary>
    /// This class is an internal form used by the SyncActions object when
    /// an evaluation version of the SyncAction dll is 
    /// used at runtime.
    /// </summary>
    public partial class dlgEval : Form
    {
        /// <summary>
        /// This is the constructor.
        /// </summary>
        internal dlgEval()
        {
            // Must run before Load so the labels exist when dlgEval_Load overwrites their designer
            // text.
            InitializeComponent();
        }

        private void OK_Button_Click(object sender, EventArgs e)
        {
            // Setting DialogResult lets ShowDialog callers read OK once the form closes.
            this.DialogResult = DialogResult.OK;
            this.Close(); 
        }

        private void dlgEval_Load(object sender, EventArgs e)
        {
            // Title and labels come from the host application's product name and version at
            // runtime, replacing the designer placeholder text.
            Text = Application.ProductName +
                " " + Application.ProductVersion.ToString();
            lblEval.Text = string.Format(SyncApiStrings.EvalVersion,
                Application.ProductName, Application.ProductVersion);
            lblPurchase.Text = SyncApiStrings.PurchaseLicensedVersion;
        }
    }
}
