using System.Windows;
using System.Windows.Controls;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// Class PasswordExtensions.
    /// </summary>
    public class PasswordExtensions
    {
        /// <summary>
        /// The bound password property
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordExtensions),
            new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        /// <summary>
        /// The bind password property
        /// </summary>
        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordExtensions),
            new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// The updating password property
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordExtensions));

        /// <summary>
        /// Called when [bound password changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be bound, so
            // BoundPassword mirrors it. This runs when BoundPassword changes, either from a
            // binding or from HandlePasswordChanged.
            var box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                // If BoundPassword gets a value before BindPassword is true, that value never
                // reaches the box, because turning BindPassword on only subscribes and copies
                // nothing.
                return;
            }

            // avoid recursive updating by unsubscribing
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string)e.NewValue;

            // The flag is true when the change came from the box itself, so the value is not
            // written back into the box.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            // now, look for changes
            box.PasswordChanged += HandlePasswordChanged;
        }

        /// <summary>
        /// Called when [bind password changed].
        /// </summary>
        /// <param name="dp">The d p.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            // The callback fires only when the value changes, so each box carries at most one
            // PasswordChanged handler from here.
            var wasBound = (bool)e.OldValue;
            var needToBind = (bool)e.NewValue;

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        /// <summary>
        /// Handles the password changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            // This handler is only attached to PasswordBoxes, by the callbacks above.
            var box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            // The flag is an attached property, so each box tracks its own update. It defaults to
            // false because it is registered without metadata.
            SetUpdatingPassword(box, false);
        }

        /// <summary>
        /// Sets the bind password.
        /// </summary>
        /// <param name="dp">The d p.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        /// <summary>
        /// Gets the bind password.
        /// </summary>
        /// <param name="dp">The d p.</param>
        /// <returns><c>true</c> if the password is bound, <c>false</c> otherwise.</returns>
        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        /// <summary>
        /// Gets the bound password.
        /// </summary>
        /// <param name="dp">The d p.</param>
        /// <returns>System.String.</returns>
        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        /// <summary>
        /// Sets the bound password.
        /// </summary>
        /// <param name="dp">The d p.</param>
        /// <param name="value">The value.</param>
        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        /// <summary>
        /// Gets the updating password.
        /// </summary>
        /// <param name="dp">The d p.</param>
        /// <returns><c>true</c> if the password is being updated, <c>false</c> otherwise.</returns>
        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        /// <summary>
        /// Sets the updating password.
        /// </summary>
        /// <param name="dp">The d p.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
