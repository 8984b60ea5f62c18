using System;
using System.Windows;
using System.Windows.Input;
using CalneVio.Common.Dialogs;
using CalneVio.Services.BesIntegration.ViewModel;

namespace CalneVio.Services.BesIntegration.View
{
    /// <summary>
    /// Feeds each mouse position (with the time of the move) to the view model; closes with OK once it has all its
    /// bytes, or with the result of the button pressed.
    /// </summary>
    public partial class CollectEntropyView : Window
    {
        private readonly CollectEntropyViewModel _viewModel;

        public CollectEntropyView(CollectEntropyViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _viewModel.CloseNow += (sender, e) => Close();
            DataContext = viewModel;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(this);
            byte[] entropy = new byte[8];
            BitConverter.GetBytes((short)position.X).CopyTo(entropy, 0);
            BitConverter.GetBytes((short)position.Y).CopyTo(entropy, 2);
            BitConverter.GetBytes(Environment.TickCount).CopyTo(entropy, 4);
            if (!_viewModel.AddEntropyBytes(entropy))
            {
                _viewModel.Result = MessageBoxResult.OK;
                Close();
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Result = (MessageBoxResult)((DialogButton)((FrameworkElement)sender).DataContext).Result;
            Close();
        }
    }
}
