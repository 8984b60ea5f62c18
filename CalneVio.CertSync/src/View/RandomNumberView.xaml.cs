using System.Windows.Controls;

namespace CalneVio.CertSync.View
{
    /// <summary>
    /// Interaction logic for RandomNumberview.xaml
    /// </summary>
    public partial class RandomNumberView
    {
        /// <summary>
        /// Has no logic beyond loading its markup.
        /// </summary>
        public RandomNumberView()
        {
            InitializeComponent();
        }
    }
}
