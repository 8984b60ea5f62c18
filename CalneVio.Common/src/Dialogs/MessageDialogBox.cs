using System;
using System.Windows;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// Class MessageDialogBox.
    /// </summary>
    public class MessageDialogBox
    {
        /// <summary>
        /// Converts a MessageBoxImage Enum to the Desktop Common image library.
        /// </summary>
        /// <param name="image">The message box image.</param>
        /// <returns>System.String.</returns>
        public static string MessageBoxImageToDesktopImage(MessageBoxImage image)
        {
            // Maps each image to a pack URI inside this assembly. Aliases share values, so Hand
            // and Stop map to the error icon and Exclamation to the warning icon. Question, None
            // and anything else fall back to the info icon.
            switch (image)
            {
                case MessageBoxImage.Error:
                    return "/CalneVio.Common;component/Resources/error.png";

                case MessageBoxImage.Warning:
                    return "/CalneVio.Common;component/Resources/warning.png";

                case MessageBoxImage.Information:
                default:
                    return "/CalneVio.Common;component/Resources/info.png";
            }
        }

        /// <summary>
        /// Presents a dialog that may optionally contain an icon and a set of push buttons.
        /// </summary>
        /// <param name="title">A string that specifies the title bar caption of the desktop dialog.</param>
        /// <param name="headerText">A string that specifies the message to be displayed in the header.</param>
        /// <param name="contentText">A string that specifies the message to be displayed in the content area.</param>
        /// <param name="image">One of the <see cref="MessageBoxResult"/> values, which specifies the icon that is displayed.</param>
        /// <param name="button">One of the <see cref="MessageBoxButton"/> values, which specifies which button or buttons are displayed.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value, which specifies which message box button is clicked by the user.</returns>
        public static MessageBoxResult ShowMessage(string title, string headerText, string contentText, MessageBoxImage image, MessageBoxButton button)
        {
            // Converts the enum to an icon path and defers to the string overload.
            return ShowMessage(title, headerText, contentText, MessageBoxImageToDesktopImage(image), button);
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="headerText">The header text.</param>
        /// <param name="contentText">The content text.</param>
        /// <param name="image">The image.</param>
        /// <param name="button">The button.</param>
        /// <returns>MessageBoxResult.</returns>
        public static MessageBoxResult ShowMessage(string title, string headerText, string contentText, string image, MessageBoxButton button)
        {
            // Header text becomes MessageText and content text becomes ExplanationText, the same
            // mapping every overload uses.
            var viewModel = new DesktopMessageBoxViewModel(button);

            viewModel.Image = image;
            viewModel.Title = title;
            viewModel.MessageText = headerText;
            viewModel.ExplanationText = contentText;

            // Synchronous: this blocks the calling thread until the box closes, and gives
            // MessageBoxResult.None when the box was not accepted.
            return DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopMessageBox(viewModel);
        }

        /// <summary>
        /// Shows the message with an OK button (the Shell's support tools report their results this way).
        /// </summary>
        public static MessageBoxResult ShowMessage(string title, string headerText, string contentText, MessageBoxImage image)
        {
            return ShowMessage(title, headerText, contentText, image, MessageBoxButton.OK);
        }

        /// <summary>
        /// Shows the message with an image path and an OK button.
        /// </summary>
        public static MessageBoxResult ShowMessage(string title, string headerText, string contentText, string image)
        {
            return ShowMessage(title, headerText, contentText, image, MessageBoxButton.OK);
        }

        /// <summary>
        /// Shows the message with links and an OK button.
        /// </summary>
        public static MessageBoxResult ShowMessage(string title, string headerText, string contentText, Link[] links, string image)
        {
            return ShowMessage(title, headerText, contentText, links, image, MessageBoxButton.OK);
        }

        /// <summary>
        /// Provides a set of links and navigation actions that may be
        /// taken by the user when the dialog is invoked.
        /// </summary>
        public class Link
        {
            /// <summary>
            /// The _text
            /// </summary>
            internal string _text;
            /// <summary>
            /// The _action
            /// </summary>
            internal Action _action;
            /// <summary>
            /// The _close
            /// </summary>
            internal bool _close;

            /// <summary>
            /// Initializes a new instance of the <see cref="Link"/> class.
            /// </summary>
            /// <param name="linkText">The link text.</param>
            /// <param name="action">The action.</param>
            /// <param name="close">if set to <c>true</c> [close].</param>
            public Link(string linkText, Action action, bool close)
            {
                // The values are kept in internal fields, so only code in this assembly reads
                // them.
                _text = linkText;
                _action = action;
                _close = close;
            }
        }

        /// <summary>
        /// Presents a dialog containing a set of Link objects.
        /// </summary>
        /// <param name="title">A string that specifies the title bar caption of the desktop dialog.</param>
        /// <param name="headerText">A string that specifies the message to be displayed in the header.</param>
        /// <param name="contentText">A string that specifies the message to be displayed in the content area.</param>
        /// <param name="links">A <see cref="Link"/> is an object that contains a set of links available to the user.</param>
        /// <param name="image">One of the <see cref="MessageBoxResult"/> values, which specifies the icon that is displayed.</param>
        /// <param name="button">One of the <see cref="MessageBoxButton"/> values, which specifies which button or buttons are displayed.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value, which specifies which message box button is clicked by the user.</returns>
        public static MessageBoxResult ShowMessage(string title, string headerText, string contentText, Link[] links, MessageBoxImage image, MessageBoxButton button)
        {
            var viewModel = new DesktopMessageBoxViewModel(button);

            viewModel.Image = MessageBoxImageToDesktopImage(image);
            viewModel.Title = title;
            viewModel.MessageText = headerText;
            viewModel.ExplanationText = contentText;

            // A null links array throws NullReferenceException here, and an empty one adds no
            // links.
            foreach (var link in links)
            {
                // A true close flag maps to CloseDialog, and false maps to StayOpen.
                viewModel.Link(link._text, link._action, link._close ? FollowLinkOptions.CloseDialog : FollowLinkOptions.StayOpen);
            }

            return DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopMessageBox(viewModel);
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="headerText">The header text.</param>
        /// <param name="contentText">The content text.</param>
        /// <param name="links">The links.</param>
        /// <param name="image">The image.</param>
        /// <param name="button">The button.</param>
        /// <returns>MessageBoxResult.</returns>
        public static MessageBoxResult ShowMessage(string title, string headerText, string contentText, Link[] links, string image, MessageBoxButton button)
        {
            // Same as the enum overload, except the image path is passed through unchanged.
            var viewModel = new DesktopMessageBoxViewModel(button);

            viewModel.Image = image;
            viewModel.Title = title;
            viewModel.MessageText = headerText;
            viewModel.ExplanationText = contentText;

            foreach (var link in links)
            {
                viewModel.Link(link._text, link._action, link._close ? FollowLinkOptions.CloseDialog : FollowLinkOptions.StayOpen);
            }

            return DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopMessageBox(viewModel);
        }

        /// <summary>
        /// Presents a dialog that contains one or custom buttons.
        /// </summary>
        /// <param name="title">A string that specifies the title bar caption of the desktop dialog.</param>
        /// <param name="headerText">A string that specifies the message to be displayed in the header.</param>
        /// <param name="contentText">A string that specifies the message to be displayed in the content area.</param>
        /// <param name="image">One of the <see cref="MessageBoxResult"/> values, which specifies the icon that is displayed.</param>
        /// <param name="buttons">An array of one or more <see cref="DialogButton"/> which specify which button or buttons are displayed.</param>
        /// <returns>A dialog button which is clicked by the user.</returns>
        public static object ShowMessage(string title, string headerText, string contentText, MessageBoxImage image, DialogButton[] buttons)
        {
            // This uses a plain dialog view model, so the result is whatever the view model holds,
            // not a MessageBoxResult.
            var viewModel = new DesktopDialogViewModel();

            viewModel.Image = MessageBoxImageToDesktopImage(image);
            // A null buttons array throws here. Otherwise each button is added to the view model's
            // own collection.
            foreach (var b in buttons)
            {
                viewModel.Buttons.Add(b);
            }

            viewModel.Title = title;
            viewModel.MessageText = headerText;
            viewModel.ExplanationText = contentText;

            // Null when the dialog is not accepted, which callers must allow for.
            return DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopDialog(viewModel);
        }

        /// <summary>
        /// Shows the content (a view model with its view) in a message box with the standard buttons.
        /// </summary>
        public static MessageBoxResult ShowContent(string title, string headerText, object content, MessageBoxImage image, MessageBoxButton button)
        {
            return ShowContent(title, headerText, content, image, button, double.NaN, double.NaN);
        }

        public static MessageBoxResult ShowContent(string title, string headerText, object content, MessageBoxImage image, MessageBoxButton button, double width, double height)
        {
            var viewModel = new DesktopMessageBoxViewModel(button);

            viewModel.Image = MessageBoxImageToDesktopImage(image);
            viewModel.Title = title;
            viewModel.MessageText = headerText;
            viewModel.CustomContent = content;
            viewModel.Width = width;
            viewModel.Height = height;

            return DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopMessageBox(viewModel);
        }

        /// <summary>
        /// Shows the content with the given buttons; the result is the clicked button's result, or
        /// null when the dialog was not accepted.
        /// </summary>
        public static object ShowContent(string title, string headerText, object content, MessageBoxImage image, DialogButton[] buttons)
        {
            return ShowContent(title, headerText, content, image, buttons, double.NaN, double.NaN);
        }

        public static object ShowContent(string title, string headerText, object content, MessageBoxImage image, DialogButton[] buttons, double width, double height)
        {
            var viewModel = new DesktopDialogViewModel();

            viewModel.Image = MessageBoxImageToDesktopImage(image);
            foreach (var b in buttons)
            {
                viewModel.Buttons.Add(b);
            }

            viewModel.Title = title;
            viewModel.MessageText = headerText;
            viewModel.CustomContent = content;
            viewModel.Width = width;
            viewModel.Height = height;

            return DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopDialog(viewModel);
        }

    }
}
