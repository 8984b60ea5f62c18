/*
 * Code-behind that, whenever its data context becomes an IComputerFsdsViewModel, gives that view
 * model a copy-only drop effect and then has it build its drag-and-drop handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Torrora.Application.Logging;
using CalneVio.Media.ViewModel.FileSystem;

namespace CalneVio.Media.View.FileSystem
{
    public partial class ComputerFsdsView : UserControl
    {
        public ComputerFsdsView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var parentViewModel = e.NewValue as IComputerFsdsViewModel;
            if (parentViewModel != null)
            {
                // DropEffects is assigned before CreateDragDropHandlers is called; a null context
                // or one of any other type is ignored.
                parentViewModel.DropEffects = () => DragDropEffects.Copy;
                parentViewModel.CreateDragDropHandlers();
            }
        }
    }
}
