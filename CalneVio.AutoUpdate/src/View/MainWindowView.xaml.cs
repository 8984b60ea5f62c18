/*
 * Code-behind for the main window, which swallows Tab key presses made with Control held so the
 * window's tabs are not cycled by keyboard.
 */
namespace CalneVio.AutoUpdate.View
{
	using System.Windows;
	using System.Windows.Input;

	using CalneVio.AutoUpdate.Model;
	using CalneVio.AutoUpdate.ViewModel;
	using CalneVio.AutoUpdate.Resources;

	using Keyboard = System.Windows.Input.Keyboard;

	public partial class MainWindowView
	{
		public MainWindowView()
		{
			this.InitializeComponent();
		}

		private void HandleKeyDownEvent(object sender, KeyEventArgs e)
		{
			// disable ctrl+shift+tab and ctrl+tab cycling thru tabs
			if ((e.Key == Key.Tab && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))) ||
			    (e.Key == Key.Tab && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)))
			{
				// Any Tab with Control held matches, with or without Shift; marking it handled
				// stops the key event from being routed further.
				e.Handled = true;
			}
		}
	}
}
