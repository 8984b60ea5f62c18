/*
 * Provides an in-place text editor for list items. TextBoxEditor normally shows a TextBlock as its
 * content; while IsEditing is true it swaps in a TextBox seeded with the block's text, then swaps
 * the block back when the edit ends. Editing starts in one of three ways: F2 on the editor or on
 * the ListBoxItem that holds it, IsEditing being set, or loading an empty block in
 * AutoEditOnNewItem mode. Each of these reaches BeginEdit through OnIsEditingChanged or OnLoaded.
 * Enter or losing focus keeps the text, writing it to the block and to Text before Command runs;
 * Escape or clearing IsEditing drops it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// OnLoaded reads this mode. With AutoEditOnNewItem, IsEditing is turned on when the
    /// TextBlock's text is empty on load, or when there is no TextBlock; in that second case
    /// BeginEdit turns it off again.
    /// </summary>
    public enum EditingMode
    {
        /// <summary>Editing starts when the user asks for it (F2).</summary>
        Manual,
        /// <summary>Editing also starts by itself when the editor is created for a new item.</summary>
        AutoEditOnNewItem
    }

    /// <summary>
    /// Shows its TextBlock content and, while editing, a text box over the block's text: F2 starts
    /// editing (unless read-only), Enter keeps the text, Escape drops it.
    /// </summary>
    public class TextBoxEditor : ContentControl
    {
        public static readonly DependencyProperty EditingModeProperty =
            DependencyProperty.Register("EditingMode", typeof(EditingMode), typeof(TextBoxEditor), new PropertyMetadata(EditingMode.Manual));

        /// <summary>
        /// BeginEdit copies this style, like TextAlignment, TextWrapping and MaxLines, into the
        /// TextBox once, when it creates it. Changes made during an edit don't reach the open
        /// TextBox.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(TextBoxEditor));

        /// <summary>
        /// The style is applied when a TextBlock becomes Content (OnContentChanged), and again to
        /// the current block whenever the style changes. That includes a block parked in
        /// _displayContent during an edit.
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(TextBoxEditor), new PropertyMetadata(null, OnTextBlockStyleChanged));

        public static readonly DependencyProperty IsReadOnlyProperty =
            TextBoxBase.IsReadOnlyProperty.AddOwner(typeof(TextBoxEditor));

        public static readonly DependencyProperty TextAlignmentProperty =
            TextBlock.TextAlignmentProperty.AddOwner(typeof(TextBoxEditor));

        public static readonly DependencyProperty TextWrappingProperty =
            TextBlock.TextWrappingProperty.AddOwner(typeof(TextBoxEditor));

        public static readonly DependencyProperty MaxLinesProperty =
            TextBox.MaxLinesProperty.AddOwner(typeof(TextBoxEditor));

        /// <summary>
        /// This class sets the value with SetCurrentValue, so a two-way binding on it stays in
        /// place and its source receives the new value.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(TextBoxEditor), new PropertyMetadata(false, OnIsEditingChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBoxEditor));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(TextBoxEditor));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(TextBoxEditor));

        /// <summary>
        /// Holds the TextBlock while the TextBox replaces it as Content and is null otherwise. This
        /// is why the TextBlock property reads this field before Content.
        /// </summary>
        private object _displayContent;
        /// <summary>
        /// Non-null only while an edit is open.
        /// </summary>
        private TextBox _textBox;

        public TextBoxEditor()
        {
            // Loaded can fire again each time the editor re-enters the tree, so OnLoaded must be
            // safe to repeat.
            Loaded += OnLoaded;
        }

        public EditingMode EditingMode
        {
            get { return (EditingMode)GetValue(EditingModeProperty); }
            set { SetValue(EditingModeProperty, value); }
        }

        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
        }

        /// <summary>Turning it on starts an edit and ending the edit turns it off (bind it two-way to an item's edit flag).</summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>Takes the kept text when an edit ends with it (bind it two-way to the name).</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>Runs with CommandParameter after an edit ends keeping its text.</summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        private TextBlock TextBlock
        {
            get { return (_displayContent ?? Content) as TextBlock; }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            var textBlock = newContent as TextBlock;
            if (textBlock != null && TextBlockStyle != null)
            {
                textBlock.Style = TextBlockStyle;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F2 only sets IsEditing; OnIsEditingChanged then calls BeginEdit, which refuses and
            // resets the flag when the editor is read-only or holds no TextBlock. Handled stops
            // the key from bubbling to the ListBoxItem, so OnItemKeyDown doesn't see it again.
            if (e.Key == Key.F2 && !IsEditing)
            {
                SetCurrentValue(IsEditingProperty, true);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        private static void OnTextBlockStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = ((TextBoxEditor)d).TextBlock;
            if (textBlock != null)
            {
                textBlock.Style = (Style)e.NewValue;
            }
        }

        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextBoxEditor)d;
            // Turned on before the editor loads (a bound flag already set), the edit begins in OnLoaded.
            if ((bool)e.NewValue && editor.IsLoaded)
            {
                editor.BeginEdit();
            }
            else
            {
                // This branch runs both for false and for true before load. EndEdit(false) returns
                // at once when no TextBox is open. So turning IsEditing off from outside drops
                // typed text, and the nested call caused by EndEdit's own SetCurrentValue does
                // nothing.
                editor.EndEdit(false);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus sits on the list item that holds the editor, so F2 is taken there too.
            var item = this.GetAncestor<ListBoxItem>();
            if (item != null)
            {
                // Removing the handler first keeps repeated Loaded events from attaching it more
                // than once.
                item.KeyDown -= OnItemKeyDown;
                item.KeyDown += OnItemKeyDown;
            }
            // The _textBox check skips a second BeginEdit when the editor reloads with an edit
            // still open.
            if (IsEditing && _textBox == null)
            {
                BeginEdit();
            }
            else if (EditingMode == EditingMode.AutoEditOnNewItem && string.IsNullOrEmpty(TextBlock != null ? TextBlock.Text : null))
            {
                // IsLoaded is now true, so this runs BeginEdit through OnIsEditingChanged and also
                // pushes true to a bound flag.
                SetCurrentValue(IsEditingProperty, true);
            }
        }

        private void OnItemKeyDown(object sender, KeyEventArgs e)
        {
            // Keys reaching the item run the same F2 check, which does nothing while IsEditing is
            // true.
            OnKeyDown(e);
        }

        private void BeginEdit()
        {
            TextBlock textBlock = TextBlock;
            // Every refusal resets IsEditing, so a bound flag doesn't stay true without an open
            // TextBox.
            if (IsReadOnly || textBlock == null || _textBox != null)
            {
                SetCurrentValue(IsEditingProperty, false);
                return;
            }
            _displayContent = textBlock;
            _textBox = new TextBox
            {
                Text = textBlock.Text,
                Style = TextBoxStyle,
                TextAlignment = TextAlignment,
                TextWrapping = TextWrapping,
                MaxLines = MaxLines
            };
            _textBox.KeyDown += OnTextBoxKeyDown;
            // Clicking away keeps the text. If this also fires after Enter or Escape, EndEdit has
            // already cleared _textBox and returns.
            _textBox.LostKeyboardFocus += (s, args) => EndEdit(true);
            Content = _textBox;
            // Focus waits for Loaded because the new TextBox isn't in the tree until Content is
            // applied. SelectAll lets typing replace the old text at once.
            _textBox.Loaded += (s, args) =>
            {
                _textBox.Focus();
                _textBox.SelectAll();
            };
        }

        private void EndEdit(bool keepText)
        {
            TextBox textBox = _textBox;
            if (textBox == null)
            {
                return;
            }
            // Clearing both fields before Content changes makes nested calls stop at the null
            // check. These come from LostKeyboardFocus and from OnIsEditingChanged.
            _textBox = null;
            var textBlock = (TextBlock)_displayContent;
            _displayContent = null;
            if (keepText)
            {
                // SetCurrentValue keeps any binding on the block's Text. Writing Text as well
                // pushes the value to a two-way bound name.
                textBlock.SetCurrentValue(TextBlock.TextProperty, textBox.Text);
                SetCurrentValue(TextProperty, textBox.Text);
            }
            Content = textBlock;
            SetCurrentValue(IsEditingProperty, false);
            // Example: typing "Holiday" and pressing Enter shows "Holiday" in the block, sets Text
            // to "Holiday" and turns IsEditing off. Only then does Command execute with
            // CommandParameter, even if the text is unchanged.
            if (keepText && Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Enter and Escape handled keeps them from bubbling on to the list item.
            if (e.Key == Key.Enter)
            {
                EndEdit(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                EndEdit(false);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Holds a (read-only) TextBlock where the views place editors.
    /// </summary>
    public class TextBlockEditor : ContentControl
    {
    }
}
