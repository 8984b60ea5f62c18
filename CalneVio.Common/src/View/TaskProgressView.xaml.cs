/*
 * Modal progress window for a set of TaskViewModel tasks, bound to a TaskProgressViewModel that
 * runs them. The tasks start on the window's first activation, not at construction. When the view
 * model raises Completed, focus moves to the close button. If the run was cancelled or auto-close
 * was requested, the dialog then ends with DialogResult false for a cancel and true otherwise. The
 * cancel click handler disables the button and shows the cancelling text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for TaskProgressView.xaml
    /// </summary>
    public partial class TaskProgressView : Window
    {
        private readonly TaskProgressViewModel _viewModel;
        private bool _autoCloseOnTasksComplete;
        /// <summary>
        /// Makes OnActivated call Run only once per open, because the window is activated again
        /// each time it regains focus.
        /// </summary>
        private bool _windowOpen;

        public TaskProgressView()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                throw new InvalidOperationException("This constructor is only intended to be used by designer");
            }
        }

        /// <summary>
        /// Tasks are cancellable unless the four-argument overload says otherwise.
        /// </summary>
        public TaskProgressView(IEnumerable<TaskViewModel> taskViewModels, string description, bool autoCloseOnTasksComplete)
            : this(taskViewModels, description, autoCloseOnTasksComplete, true)
        {
        }

        public TaskProgressView(IEnumerable<TaskViewModel> taskViewModels, string description, bool autoCloseOnTasksComplete, bool isCancellable)
            : this(new TaskProgressViewModel(taskViewModels, description, isCancellable))
        {
            // Set after the chained constructor returns. When the window is built straight from a
            // view model this stays false, so that path closes itself only on cancel.
            _autoCloseOnTasksComplete = autoCloseOnTasksComplete;
        }

        public TaskProgressView(TaskProgressViewModel viewModel)
        {
            InitializeComponent();

            _windowOpen = false;
            _viewModel = viewModel;
            _viewModel.Completed += OnCompleted;
            DataContext = _viewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.ResetWindow(this, WinStyle.NO_ICON | WinStyle.NO_CLOSE);

            //Changing the focus to cancel button
            CancelButton.Focus();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!_windowOpen)
            {
                _windowOpen = true;
                _viewModel.Run();
            }
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            CloseButton.Focus();
            if (_viewModel.IsCancelled || _autoCloseOnTasksComplete)
            {
                _windowOpen = false;
                // Setting DialogResult closes the window and requires it to have been shown with
                // ShowDialog.
                DialogResult = (_viewModel.IsCancelled) ? false : true;
            }
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            Button cancelButton = sender as Button;
            if (cancelButton == null)
            {
                return;
            }

            cancelButton.IsEnabled = false;
            cancelButton.Content = CalneVio.Common.Resources.Language.Cancelling;
        }
    }
}
