using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (EditableTextBlock));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof (object), typeof (EditableTextBlock));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof (string), typeof (EditableTextBlock), new PropertyMetadata(""));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof (TextAlignment), typeof (EditableTextBlock));

        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping",
            typeof (TextWrapping), 
            typeof (EditableTextBlock),
            new PropertyMetadata(TextWrapping.NoWrap));

        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming",
            typeof (TextTrimming), 
            typeof (EditableTextBlock),
            new PropertyMetadata(TextTrimming.None));

        public static readonly DependencyProperty ShowSelectedOnDragOverProperty =
            DependencyProperty.Register("ShowSelectedOnDragOver", typeof (bool), typeof (EditableTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowSelectedProperty = DependencyProperty.Register("ShowSelected", typeof (bool), typeof (EditableTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof (bool), 
            typeof (EditableTextBlock),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof (bool), typeof (EditableTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register("TextFormat", typeof (string), typeof (EditableTextBlock), new PropertyMetadata("{0}"));

        public static readonly DependencyProperty SelectableParentTypeProperty = DependencyProperty.Register("SelectableParentType", typeof (Type), typeof (EditableTextBlock));

        private string _oldText;
        private Control _parentControl;
        private TextBox _textBox;

        public EditableTextBlock()
        {
            InitializeComponent();

            // The control must be focusable to take keyboard focus. A null FocusVisualStyle
            // suppresses the default focus rectangle.
            Focusable = true;
            FocusVisualStyle = null;

            // This only sets IsInEditMode, so it does nothing while IsEditable is false.
            EditCommand = new CommandBase(arg => IsInEditMode = true);
        }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command parameter.
        /// </summary>
        /// <value>The command parameter.</value>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text alignment.
        /// </summary>
        /// <value>The text alignment.</value>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text wrapping.
        /// </summary>
        /// <value>The text wrapping.</value>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming) GetValue( TextTrimmingProperty ); }
            set { SetValue( TextTrimmingProperty, value ); }
        }

        public bool ShowSelectedOnDragOver
        {
            get { return (bool) GetValue( ShowSelectedOnDragOverProperty ); }
            set { SetValue( ShowSelectedOnDragOverProperty, value ); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool ShowSelected
        {
            get { return (bool)GetValue(ShowSelectedProperty); }
            set { SetValue(ShowSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is currently selected 
        /// and will show a visual indication when selected. The owner of this control
        /// will maintain <see cref="IsSelected"/> based on current selection state.
        /// <see cref="ShowSelected"/> will maintain the visual indicator.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set 
            { 
                //
                // the ShowSelected visual property will
                // mirror this IsSelected property
                //
                ShowSelected = value;
                SetValue(IsSelectedProperty, value); 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is editable.
        /// </summary>
        /// <value><c>true</c> if this instance is editable; otherwise, <c>false</c>.</value>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in edit mode.
        /// You can manually set the value to put this control into edit mode. The 
        /// value will remain true until the edit is committed and then will be set to false.
        /// </summary>
        /// <value><c>true</c> if this instance is in edit mode; otherwise, <c>false</c>.</value>
        public bool IsInEditMode
        {
            // The getter reads false whenever IsEditable is false, even if true is stored. The
            // setter ignores writes that are not editable or do not change the value, so _oldText
            // is captured only on the false-to-true transition.
            get { return IsEditable && (bool) GetValue(IsInEditModeProperty); }
            set
            {
                if (IsEditable && value != IsInEditMode)
                {
                    if (value)
                    {
                        // This is the snapshot that Escape restores. It is taken only when
                        // entering edit mode, so setting true again while editing cannot overwrite
                        // the original text.
                        _oldText = Text;
                    }
                    
                    SetValue(IsInEditModeProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the text format.
        /// </summary>
        /// <value>The text format.</value>
        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set
            {
                // An empty format is replaced with "{0}" so FormattedText still shows Text. Null
                // is stored unchanged.
                if (value == "")
                    value = "{0}";

                SetValue(TextFormatProperty, value);
            }
        }

        /// <summary>
        /// Gets the text with the format applied.
        /// </summary>
        /// <value>The formatted text.</value>
        public string FormattedText
        {
            // For example, TextFormat "{0} items" with Text "5" gives "5 items".
            get { return string.Format(TextFormat, Text); }
        }

        /// <summary>
        /// This will determine what type of UserControl we highlight when a <see cref="ShowSelected"/> occurrs.
        /// </summary>
        /// <value>The type of the selectable parent.</value>
        public Type SelectableParentType
        {
            get { return (Type)GetValue(SelectableParentTypeProperty); }
            set { SetValue(SelectableParentTypeProperty, value); }
        }

        /// <summary>
        /// Gets the edit command.
        /// </summary>
        /// <value>The edit command.</value>
        public ICommand EditCommand { get; private set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Bindings, styles and SetValue calls go straight to the property store and skip the
            // IsSelected CLR setter. The mirroring is repeated here so ShowSelected follows every
            // route.
            if (e.Property.Name == "IsSelected")
            {
                ShowSelected = (bool)e.NewValue;
            }


            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Handles the Loaded event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            _textBox = (TextBox)sender;

            if (!_textBox.IsKeyboardFocused)
            {
                //
                // this will give the context menu a chance to 
                // open and keep the text box from immediately
                // closing when a cell is being edited.
                //
                _textBox.AddHandler(MouseUpEvent, new RoutedEventHandler(OnMouseUpLoadedTextBox), true);
                _textBox.AddHandler(PreviewMouseDownEvent, new RoutedEventHandler(OnPreviewMouseDownLoadedTextBox), true);
                // While captured, the next mouse press reaches the text box even outside its
                // bounds. This lets the preview handler end edit mode on a click elsewhere. Both
                // handlers are registered with handledEventsToo, so they run even when another
                // element has handled the event.
                _textBox.CaptureMouse();
                _textBox.Focus();
            }

            // Everything is selected so that typing replaces the whole text.
            _textBox.SelectAll();
        }

        private void OnPreviewMouseDownLoadedTextBox(object sender, RoutedEventArgs e)
        {
            _textBox.ReleaseMouseCapture();

            _textBox.RemoveHandler(PreviewMouseDownEvent, new RoutedEventHandler(OnPreviewMouseDownLoadedTextBox));
            _textBox.RemoveHandler(MouseUpEvent, new RoutedEventHandler(OnMouseUpLoadedTextBox));

            // The capture handlers are one-shot and are removed on first use. Edit mode stays on
            // only if the press landed over this control, so a click elsewhere commits the edit.
            IsInEditMode = IsMouseOver;
        }

        private void OnMouseUpLoadedTextBox(object sender, RoutedEventArgs args)
        {
            _textBox.ReleaseMouseCapture();
            // The release that ends the initial capture is marked handled and leaves edit mode on.
            // RemoveHandler matches on delegate equality, so a new delegate for the same method
            // and target removes the registered one.
            args.Handled = true;

            _textBox.RemoveHandler(MouseUpEvent, new RoutedEventHandler(OnMouseUpLoadedTextBox));
            _textBox.RemoveHandler(PreviewMouseDownEvent, new RoutedEventHandler(OnPreviewMouseDownLoadedTextBox));
        }

        /// <summary>
        /// Handles the Unloaded event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TextBoxUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentControl != null)
            {
                _parentControl.KeyUp -= OnKeyUp;
                _parentControl.LostFocus -= TextBoxLostFocus;
                _parentControl.MouseEnter -= OnMouseEnterParent;
                _parentControl.MouseLeave -= OnMouseLeaveParent;
                _parentControl.RemoveHandler(PreviewDragEnterEvent, new RoutedEventHandler(OnDragEnterParent));
                _parentControl.DragLeave -= OnDragLeaveParent;
                _parentControl.Drop -= OnDropParent;
                _parentControl = null;
            }

            // Unloading the edit TextBox, which happens when the template switches back, is where
            // the edit is committed. Command runs only when it is set and CanExecute allows the
            // parameter.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // This also handles LostFocus from the parent control. It does nothing while the
            // TextBox still holds keyboard focus. Otherwise edit mode stays on only while the
            // mouse is over this control.
            if (_textBox == null || !IsEditable || _textBox.IsKeyboardFocused)
                return;

            IsInEditMode = IsMouseOver;
        }

        /// <summary>
        /// Handles the KeyDown event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Return leaves edit mode and keeps the typed text. Marking the key handled stops it
            // reaching parents.
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;

                if (IsInEditMode)
                {
                    Command.Execute(CommandParameter);
                }
            }
            else if (e.Key == Key.Escape)
            {
                // The TextBox binding updates Text on every keystroke, so Escape must put the
                // snapshot back after leaving edit mode.
                IsInEditMode = false;
                Text = _oldText;
                e.Handled = true;
            }
        }

        #region Handling The Highlighting
        /// <summary>
        /// Handles the Loaded event of the TextBlock control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TextBlockLoaded(object sender, RoutedEventArgs e)
        {
            // The display TextBlock loads again each time edit mode ends, so the parent hooks are
            // attached only while none are recorded.
            if (_parentControl == null)
            {
                SetParentControl();
            }
        }

        /// <summary>
        /// Called when [mouse enter parent].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void OnMouseEnterParent(object sender, MouseEventArgs e)
        {
            ShowSelected = true;
        }

        /// <summary>
        /// Called when [mouse leave parent].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeaveParent(object sender, MouseEventArgs e)
        {
            SetHighlightState();
        }

        /// <summary>
        /// The highlight falls back to the selection state after hover, drag or drop ends.
        /// </summary>
        private void SetHighlightState()
        {
            ShowSelected = IsSelected;
        }

        /// <summary>
        /// Called when [drag enter parent].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnDragEnterParent(object sender, RoutedEventArgs e)
        {
            // The highlight shows on drag-over only when opted in or already selected. This is
            // registered with handledEventsToo, so it still runs if the parent handles
            // PreviewDragEnter.
            if (ShowSelectedOnDragOver || IsSelected)
            {
                ShowSelected = true;
            }
        }

        /// <summary>
        /// Called when [drag leave parent].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnDragLeaveParent(object sender, DragEventArgs e)
        {
            ShowSelected = IsSelected;
        }

        /// <summary>
        /// Sets the parent control.
        /// </summary>
        private void SetParentControl()
        {
            // The search starts from the logical Parent and climbs the visual tree to the first
            // element assignable to SelectableParentType. That type must be set before the
            // TextBlock loads, and it must be a Control type because of the cast below.
            var visual = Parent;
            while ((visual != null) && !SelectableParentType.IsAssignableFrom(visual.GetType()))
            {
                visual = VisualTreeHelper.GetParent(visual);
            }

            if (visual != null)
            {
                _parentControl = (Control)visual;
                _parentControl.KeyUp += OnKeyUp;
                _parentControl.LostFocus += TextBoxLostFocus;
                _parentControl.MouseEnter += OnMouseEnterParent;
                _parentControl.MouseLeave += OnMouseLeaveParent;
                _parentControl.AddHandler(PreviewDragEnterEvent, new RoutedEventHandler(OnDragEnterParent), true);
                _parentControl.DragLeave += OnDragLeaveParent;
                _parentControl.Drop += OnDropParent;
            }
        }

        /// <summary>
        /// Called when [key up].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // F2 on the highlighted parent starts editing, subject to IsEditable.
            if (e.Key == Key.F2)
            {
                IsInEditMode = true;
            }
        }

        /// <summary>
        /// Called when [drop parent].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnDropParent(object sender, DragEventArgs e)
        {
            SetHighlightState();
        }
        #endregion

        #region Overrides



        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Alt with a top-row or numpad digit, and the Alt keys themselves, pass through. Every
            // other key-up is swallowed while editing so parents do not react to typing.
            bool isAltKey = e.KeyboardDevice.Modifiers == ModifierKeys.Alt &&
                            (((int)e.SystemKey >= (int)Key.D0 && (int)e.SystemKey <= (int)Key.D9) || ((int)e.SystemKey >= (int)Key.NumPad0 && (int)e.SystemKey <= (int)Key.NumPad9)) ||
                            e.Key == Key.LeftAlt || e.Key == Key.RightAlt;

            if (IsInEditMode && !isAltKey)
            {
                e.Handled = true;
            }

            base.OnKeyUp(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A single click on an already selected item starts editing, while a double click does
            // not. The base call still runs, so normal selection handling continues.
            if (e.ClickCount == 1 && IsSelected)
            {
                IsInEditMode = true;
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            //
            // make sure that the drag/drop operation doesn't occur when
            // we are in edit mode and dragging the mouse around
            //
            if (IsInEditMode)
            {
                e.Handled = true;
            }

            base.OnMouseMove(e);
        }

        #endregion
    }
}
