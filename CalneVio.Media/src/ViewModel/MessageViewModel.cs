using System.Windows.Input;
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.ViewModel
{
	/// <summary>
	/// Message view-model.
	/// </summary>
	public class MessageViewModel : ViewModelBase
	{
		/// <summary>
		/// Create message view-model.
		/// </summary>
		/// 
		/// <param name="title">
		/// The message title.
		/// </param>
		/// 
		/// <param name="message">
		/// The message.
		/// </param>
		///
		public MessageViewModel ( string title, string message )
			:
			this ( title, message, null, null )
		{
			// Repeats what the chained constructor already set, so LinkText and LinkCommand stay
			// null here.
			Title = title;
			Message = message;
		}

		/// <summary>
		/// Create message view-model.
		/// </summary>
		/// 
		/// <param name="title">
		/// The message title.
		/// </param>
		/// 
		/// <param name="message">
		/// The message.
		/// </param>
		/// 
		/// <param name="linkText">
		/// The link text.
		/// </param>
		/// 
		/// <param name="linkCommand">
		/// The link command.
		/// </param>
		public MessageViewModel ( string title, string message, string linkText, ICommand linkCommand )
		{
			// Values are fixed at construction; the private setters raise no change notification,
			// so a bound view will not see later changes.
			Title = title;
			Message = message;
			// Link text and command may be null, meaning the message shows no link.
			LinkText = linkText;
			LinkCommand = linkCommand;
		}

		/// <summary>
		/// Gets message title.
		/// </summary>
		public string Title { get; private set; }

		/// <summary>
		/// Gets message.
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Gets link text.
		/// </summary>
		public string LinkText { get; private set; }

		/// <summary>
		/// Gets link command.
		/// </summary>
		public ICommand LinkCommand { get; private set; }
	}
}
