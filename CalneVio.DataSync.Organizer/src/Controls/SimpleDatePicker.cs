/*
 * Date entry control split into year, month and day text boxes plus increment and decrement
 * buttons, holding the chosen date in SelectedDateTime bounded by MinDateTime and MaxDateTime.
 * Typed characters are intercepted, merged into the box text, clamped and written to SelectedYear,
 * SelectedMonth or SelectedDay, and each of those rebuilds a clamped date in SetNewDateTime and
 * assigns SelectedDateTime. A SelectedDateTime change flows back, copying its parts into the three
 * part properties while isUpdatingTime suppresses SetNewDateTime, then raises the bubbling
 * SelectedDateTimeChanged event. Up and Down keys and the buttons step whichever box last got
 * focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace CalneVio.DataSync.Organizer.Controls
{
    [TemplatePart(Name = "PART_IncrementValue", Type = typeof(System.Windows.Controls.Primitives.ButtonBase))]
    [TemplatePart(Name = "PART_DecrementValue", Type = typeof(System.Windows.Controls.Primitives.ButtonBase))]
    [TemplatePart(Name = "PART_Day", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Year", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Month", Type = typeof(TextBox))]
    public class SimpleDatePicker : Control
    {
        /// <summary>
        /// Template parts found in OnApplyTemplate; they stay null until a template is applied.
        /// </summary>
        private TextBox _year;
        private TextBox _month;
        private TextBox _day;

        /// <summary>
        /// Box that last got focus or mouse capture; IncrementDecrementDateTime steps the day
        /// whenever this is null or the day box.
        /// </summary>
        private TextBox currentlySelectedTextBox;
        /// <summary>
        /// Mirrors of MinDateTime and MaxDateTime, kept in step by their change callbacks and read
        /// by the clamping code instead of the dependency properties.
        /// </summary>
        private DateTime MinDateTimeValue = DateTime.MinValue;
        private DateTime MaxDateTimeValue = DateTime.MaxValue;

        public DateTime MinDateTime
        {
            get { return (DateTime)GetValue(MinDateTimeProperty); }
            set { SetValue(MinDateTimeProperty, value); }
        }
        /// <summary>
        /// Copies the new minimum into MinDateTimeValue and re-runs coercion, so a selection of
        /// 2019-06-01 becomes 2020-01-01 when the minimum is raised to 2020-01-01.
        /// </summary>
        public static readonly DependencyProperty MinDateTimeProperty =
            DependencyProperty.Register("MinDateTime", typeof(DateTime), typeof(SimpleDatePicker), new UIPropertyMetadata(DateTime.MinValue, new PropertyChangedCallback((sender, e) =>
            {
                SimpleDatePicker datePicker = (SimpleDatePicker)sender;
                datePicker.MinDateTimeValue = datePicker.MinDateTime;
                datePicker.CoerceValue(SelectedDateTimeProperty);
            })));

        public DateTime MaxDateTime
        {
            get { return (DateTime)GetValue(MaxDateTimeProperty); }
            set { SetValue(MaxDateTimeProperty, value); }
        }
        /// <summary>
        /// Same as the minimum: copies into MaxDateTimeValue, then re-coerces so a selection above
        /// the new maximum is lowered to it.
        /// </summary>
        public static readonly DependencyProperty MaxDateTimeProperty =
            DependencyProperty.Register("MaxDateTime", typeof(DateTime), typeof(SimpleDatePicker), new UIPropertyMetadata(DateTime.MaxValue, new PropertyChangedCallback((sender, e) =>
            {
                SimpleDatePicker datePicker = (SimpleDatePicker)sender;
                datePicker.MaxDateTimeValue = datePicker.MaxDateTime;
                datePicker.CoerceValue(SelectedDateTimeProperty);
            })));

        public DateTime SelectedDateTime
        {
            get { return (DateTime)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }

        /// <summary>
        /// Defaults to new DateTime(), which is 0001-01-01; each assignment passes through
        /// ForceValidSelectedDateTime before the change callback runs.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty =
            DependencyProperty.Register("SelectedDateTime", typeof(DateTime), typeof(SimpleDatePicker), new UIPropertyMetadata(new DateTime(), new PropertyChangedCallback(SelectedDateTimePropertyChanged), new CoerceValueCallback(ForceValidSelectedDateTime)));

        /// <summary>
        /// Checks to see if the selected date time is valid with the given borders
        /// </summary>
        private static object ForceValidSelectedDateTime(DependencyObject sender, object value)
        {
            // Compares against the dependency properties, time of day included, e.g. with a
            // maximum of 2030-12-31 an incoming 2031-03-01 comes back as 2030-12-31; values inside
            // the range pass through unchanged.
            SimpleDatePicker datePicker = sender as SimpleDatePicker;
            DateTime newDateTime = (DateTime)value;
            if (newDateTime < datePicker.MinDateTime)
            {
                return datePicker.MinDateTime;
            }
            else if (newDateTime > datePicker.MaxDateTime)
            {
                return datePicker.MaxDateTime;
            }
            else
            {
                return newDateTime;
            }
        }

        /// <summary>
        /// Notifies the control user to update the SelectedTime
        /// </summary>
        private static void SelectedDateTimePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // oldDateTime holds the incoming value and newDateTime the previous one; the parts are
            // synced from oldDateTime, and the event reports the current SelectedDateTime as new
            // and newDateTime as old.
            var picker = sender as SimpleDatePicker;
            var oldDateTime = ((DateTime)e.NewValue);
            var newDateTime = ((DateTime)e.OldValue);
            // The flag is raised so each part assignment below reaches SetNewDateTime and returns
            // at once; otherwise setting the year first would rebuild a date from the new year and
            // the stale month and day, assign it, and re-enter this callback mid-sync.
            if (!picker.isUpdatingTime)
            {
                picker.BeginUpdateSelectedTime();
                if (picker.SelectedYear != oldDateTime.Year)
                {
                    picker.SelectedYear = oldDateTime.Year;
                }
                if (picker.SelectedMonth != oldDateTime.Month)
                {
                    picker.SelectedMonth = oldDateTime.Month;
                }
                if (picker.SelectedDay != oldDateTime.Day)
                {
                    picker.SelectedDay = oldDateTime.Day;
                }
                // The flag is cleared before the event is raised, so a handler that sets the date
                // again goes through the normal rebuild path.
                picker.EndUpdateSelectedTime();
                picker.OnDateTimeSelectedChanged(picker.SelectedDateTime, newDateTime);
            }
        }

        public int SelectedYear
        {
            get { return (int)GetValue(SelectedYearProperty); }
            set { SetValue(SelectedYearProperty, value); }
        }

        /// <summary>
        /// The default 0 lies outside every valid year; SetNewDateTime clamps it to the minimum
        /// year before building a date, and any change rebuilds SelectedDateTime unless
        /// isUpdatingTime is set.
        /// </summary>
        public static readonly DependencyProperty SelectedYearProperty =
            DependencyProperty.Register("SelectedYear", typeof(int), typeof(SimpleDatePicker), new UIPropertyMetadata(0, new PropertyChangedCallback((sender, e) => { SetNewDateTime((SimpleDatePicker)sender); })));

        public int SelectedMonth
        {
            get { return (int)GetValue(SelectedMonthProperty); }
            set { SetValue(SelectedMonthProperty, value); }
        }

        /// <summary>
        /// Month and day use the same callback, so each single part edit produces a full date
        /// rebuild.
        /// </summary>
        public static readonly DependencyProperty SelectedMonthProperty =
            DependencyProperty.Register("SelectedMonth", typeof(int), typeof(SimpleDatePicker), new UIPropertyMetadata(0, new PropertyChangedCallback(
            (sender, e) => { SetNewDateTime((SimpleDatePicker)sender); })));

        public int SelectedDay
        {
            get { return (int)GetValue(SelectedDayProperty); }
            set { SetValue(SelectedDayProperty, value); }
        }

        public static readonly DependencyProperty SelectedDayProperty =
            DependencyProperty.Register("SelectedDay", typeof(int), typeof(SimpleDatePicker), new UIPropertyMetadata(0, new PropertyChangedCallback(
            (sender, e) => { SetNewDateTime((SimpleDatePicker)sender); })));

        /// <summary>
        /// Bubbling routed event raised from SelectedDateTimePropertyChanged after the parts are
        /// synced, carrying DateTimeSelectedChangedRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent SelectedDateTimeChangedEvent = EventManager.RegisterRoutedEvent("SelectedDateTimeChanged", RoutingStrategy.Bubble, typeof(DateTimeSelectedChangedEventHandler), typeof(SimpleDatePicker));

        public event DateTimeSelectedChangedEventHandler SelectedDateTimeChanged
        {
            add { AddHandler(SelectedDateTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedDateTimeChangedEvent, value); }
        }

        /// <summary>
        /// True only between BeginUpdateSelectedTime and EndUpdateSelectedTime; while set, part
        /// changes do not rebuild SelectedDateTime and SelectedDateTime changes do not resync the
        /// parts.
        /// </summary>
        private bool isUpdatingTime;

        static SimpleDatePicker()
        {
            // Makes the control use the theme style keyed by its own type, whose template must
            // supply the five named parts.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleDatePicker), new FrameworkPropertyMetadata(typeof(SimpleDatePicker)));
        }
        public override void OnApplyTemplate()
        {
            // Each lookup is dereferenced at once, so the template must supply every part with the
            // stated type. Each box handles typing in PreviewTextInput, edits and arrows in KeyUp,
            // and records itself as the step target on focus or mouse capture.
            _year = this.GetTemplateChild("PART_Year") as TextBox;
            _year.PreviewTextInput += YearTextChanged;
            _year.KeyUp += YearKeyUp;
            _year.GotFocus += TextGotFocus;
            _year.GotMouseCapture += TextGotFocus;

            _month = this.GetTemplateChild("PART_Month") as TextBox;
            _month.PreviewTextInput += MonthTextChanged;
            _month.KeyUp += MonthKeyUp;
            _month.GotFocus += TextGotFocus;
            _month.GotMouseCapture += TextGotFocus;

            _day = this.GetTemplateChild("PART_Day") as TextBox;
            _day.PreviewTextInput += DayTextChanged;
            _day.KeyUp += DayKeyUp;
            _day.GotFocus += TextGotFocus;
            _day.GotMouseCapture += TextGotFocus;

            System.Windows.Controls.Primitives.ButtonBase increment = this.GetTemplateChild("PART_IncrementValue") as System.Windows.Controls.Primitives.ButtonBase;
            increment.Click += IncrementDateTime;

            System.Windows.Controls.Primitives.ButtonBase decrement = this.GetTemplateChild("PART_DecrementValue") as System.Windows.Controls.Primitives.ButtonBase;
            decrement.Click += DecrementDateTime;
        }

        private void TextGotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all makes the next typed character replace the whole value, since the text
            // input handlers first delete the selection.
            TextBox senderBox = (TextBox)sender;
            currentlySelectedTextBox = senderBox;
            senderBox.SelectAll();
        }

        private void YearTextChanged(object sender, TextCompositionEventArgs e)
        {
            // Order matters: drop the selection, keep the caret, merge the character, clamp and
            // assign the year, restore the caret, then advance or hand focus to the month box.
            // Marking the event handled stops the TextBox from inserting the character itself.
            TrimSelectedText(_year);
            int caretIndex = _year.CaretIndex;
            string newText = AdjustText(_year, e.Text, 4, true);
            ValidateAndSetYear(newText);
            _year.CaretIndex = caretIndex;
            AdjustCaretIndexOrMoveToNeighbour(_year, _month, 4);
            e.Handled = true;
        }

        private void MonthTextChanged(object sender, TextCompositionEventArgs e)
        {
            TrimSelectedText(_month);
            int caretIndex = _month.CaretIndex;
            // Month and day are not zero padded, so a first digit "1" stands as month 1 until a
            // second digit arrives.
            string newText = AdjustText(_month, e.Text, 2, false);
            ValidateAndSetMonth(newText);
            _month.CaretIndex = caretIndex;
            AdjustCaretIndexOrMoveToNeighbour(_month, _day, 2);
            e.Handled = true;
        }

        private void DayTextChanged(object sender, TextCompositionEventArgs e)
        {
            TrimSelectedText(_day);
            int caretIndex = _day.CaretIndex;
            string newText = AdjustText(_day, e.Text, 2, false);
            ValidateAndSetDay(newText);
            _day.CaretIndex = caretIndex;
            // Day has no right-hand neighbour, so once its caret reaches the last position focus
            // stays here.
            AdjustCaretIndexOrMoveToNeighbour(_day, null, 2);
            e.Handled = true;
        }

        /// <summary>
        /// Returns true only for Up and Down, after stepping the focused part, so the KeyUp
        /// handlers skip re-reading the text for those keys.
        /// </summary>
        private bool IncrementDecrementTime(Key selectedKey)
        {
            if (selectedKey == Key.Up)
            {
                IncrementDecrementDateTime(true);
            }
            else if (selectedKey == Key.Down)
            {
                IncrementDecrementDateTime(false);
            }
            else
            {
                return false;
            }
            return true;
        }

        private void YearKeyUp(object sender, KeyEventArgs e)
        {
            // In all three KeyUp handlers, Left or Right at the text edge moves focus first; any
            // key other than Up or Down, including Backspace and Delete which raise no text input,
            // makes the current text be clamped and assigned.
            TryFocusNeighbourControl(_year, null, _month, e.Key);
            if (!IncrementDecrementTime(e.Key))
            {
                ValidateAndSetYear(_year.Text);
            }
        }

        private void MonthKeyUp(object sender, KeyEventArgs e)
        {
            TryFocusNeighbourControl(_month, _year, _day, e.Key);
            if (!IncrementDecrementTime(e.Key))
            {
                ValidateAndSetMonth(_month.Text);
            }
        }

        private void DayKeyUp(object sender, KeyEventArgs e)
        {
            TryFocusNeighbourControl(_day, _month, null, e.Key);
            if (!IncrementDecrementTime(e.Key))
            {
                ValidateAndSetDay(_day.Text);
            }
        }

        private void DecrementDateTime(object sender, RoutedEventArgs e)
        {
            IncrementDecrementDateTime(false);
        }

        private void IncrementDateTime(object sender, RoutedEventArgs e)
        {
            IncrementDecrementDateTime(true);
        }

        /// <summary>
        /// Steps from the box text and stops at the bounds instead of wrapping, e.g. month "12"
        /// incremented stays 12 and day "1" decremented stays 1; year bounds are the min and max
        /// years and day bounds the selected month's length.
        /// </summary>
        private void IncrementDecrementDateTime(bool increment)
        {
            if (_year == currentlySelectedTextBox)
            {
                SelectedYear = MathUtil.IncrementDecrementNumber(_year.Text, MinDateTimeValue.Year, MaxDateTimeValue.Year, increment);
            }
            else if (_month == currentlySelectedTextBox)
            {
                SelectedMonth = MathUtil.IncrementDecrementNumber(_month.Text, 1, 12, increment);
            }
            else
            {
                SelectedDay = MathUtil.IncrementDecrementNumber(_day.Text, 1, DaysInSelectedMonth(), increment);
            }
        }

        private int ValidateAndSetYear(string text)
        {
            // Unparseable text gives 0, which is assigned as is; SetNewDateTime then treats that
            // year as the minimum year.
            int validatedValue = MathUtil.ValidateNumber(text, MinDateTimeValue.Year, MaxDateTimeValue.Year);
            SelectedYear = validatedValue;
            return validatedValue;
        }

        private int ValidateAndSetMonth(string text)
        {
            int validatedValue = MathUtil.ValidateNumber(text, 1, 12);
            SelectedMonth = validatedValue;
            return validatedValue;
        }

        private int ValidateAndSetDay(string text)
        {
            // The upper day bound follows the current year and month, e.g. 31 typed while February
            // 2023 is selected becomes 28.
            int validatedValue = MathUtil.ValidateNumber(text, 1, DaysInSelectedMonth());
            SelectedDay = validatedValue;
            return validatedValue;
        }

        private int DaysInSelectedMonth()
        {
            // Both parts are clamped first because DateTime.DaysInMonth throws for a month outside
            // 1..12 or a year outside 1..9999, and the part properties may still hold 0.
            int year = MathUtil.ValidateNumber(SelectedYear, MinDateTimeValue.Year, MaxDateTimeValue.Year);
            int month = MathUtil.ValidateNumber(SelectedMonth, 1, 12);
            return DateTime.DaysInMonth(year, month);
        }

        private static void TryFocusNeighbourControl(TextBox currentControl, TextBox leftControl, TextBox rightControl, Key keyPressed)
        {
            // Left moves only from caret 0 and Right only from the end of the text, so arrows
            // inside a value still move the caret; a null neighbour means there is nowhere to go.
            if (keyPressed == Key.Left)
            {
                if (leftControl != null)
                {
                    if (currentControl.CaretIndex == 0)
                    {
                        leftControl.Focus();
                    }
                }
            }
            else if (keyPressed == Key.Right)
            {
                if (rightControl != null)
                {
                    if (currentControl.CaretIndex == currentControl.Text.Length)
                    {
                        rightControl.Focus();
                    }
                }
            }
        }

        private static string AdjustText(TextBox textBox, string newText, int maxLength, bool zeroPadded)
        {
            // A full box is edited in place: the character at the caret, or the last one when the
            // caret is at or past the end, is replaced by the first typed character, e.g. "12"
            // with caret 2 and "5" gives "15".
            if (textBox.Text.Length == maxLength)
            {
                int caretIndex = textBox.CaretIndex;
                if (caretIndex >= maxLength - 1)
                {
                    caretIndex = maxLength - 1;
                }
                char[] txtArr = textBox.Text.ToCharArray();
                txtArr[caretIndex] = newText[0];
                return new String(txtArr);
            }

            // Otherwise the character goes in front when the caret is at 0 and is appended for any
            // other caret position.
            string text = textBox.CaretIndex == 0 ? newText + textBox.Text : textBox.Text + newText;
            if (zeroPadded)
            {
                // Year text is right-padded with zeros, so "2" becomes "2000" and "19" becomes
                // "1900".
                text = text.PadRight(maxLength, '0');
            }
            return text;
        }

        private static void AdjustCaretIndexOrMoveToNeighbour(TextBox current, TextBox neighbour, int maxLength)
        {
            // Once the caret reaches the last position, e.g. index 1 of a 2-digit month, focus
            // moves to the neighbour, whose focus handler selects all its text; otherwise the
            // caret moves one step right.
            if (current.CaretIndex >= maxLength - 1)
            {
                if (neighbour != null)
                {
                    neighbour.Focus();
                    return;
                }
            }
            else
            {
                current.CaretIndex = current.CaretIndex + 1;
            }
        }

        private static void TrimSelectedText(TextBox textBox)
        {
            // After select-all on focus this leaves an empty box, so AdjustText sees length 0 and
            // the typed character starts a fresh value.
            if (textBox.SelectionLength > 0)
            {
                textBox.Text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            }
        }

        private static void SetNewDateTime(SimpleDatePicker timePicker)
        {
            // Ignored while the parts are being synced from SelectedDateTime.
            if (!timePicker.isUpdatingTime)
            {
                // Parts are clamped in the order year, month, day so DaysInMonth and the DateTime
                // constructor get valid values, e.g. year 2023, month 2, day 31 builds 2023-02-28,
                // and parts 0, 0, 0 build January 1 of the minimum year.
                int year = MathUtil.ValidateNumber(timePicker.SelectedYear, timePicker.MinDateTimeValue.Year, timePicker.MaxDateTimeValue.Year);
                int month = MathUtil.ValidateNumber(timePicker.SelectedMonth, 1, 12);
                int day = MathUtil.ValidateNumber(timePicker.SelectedDay, 1, DateTime.DaysInMonth(year, month));
                DateTime newTime = new DateTime(year, month, day);
                // The built date is at midnight, so a minimum with a later time on the same date
                // still pulls it up to the minimum itself.
                if (newTime < timePicker.MinDateTimeValue)
                {
                    newTime = timePicker.MinDateTimeValue;
                }
                else if (newTime > timePicker.MaxDateTimeValue)
                {
                    newTime = timePicker.MaxDateTimeValue;
                }
                // Assigns only when the date differs; the assignment then drives
                // SelectedDateTimePropertyChanged, which resyncs the parts and raises the event.
                if (timePicker.SelectedDateTime != newTime)
                {
                    timePicker.SelectedDateTime = newTime;
                }
            }
        }

        private void BeginUpdateSelectedTime()
        {
            this.isUpdatingTime = true;
        }

        private void EndUpdateSelectedTime()
        {
            this.isUpdatingTime = false;
        }

        private void OnDateTimeSelectedChanged(DateTime newDateTime, DateTime oldDateTime)
        {
            // Fills the args with the new and old dates and raises them from this control so they
            // bubble up the element tree.
            DateTimeSelectedChangedRoutedEventArgs args = new DateTimeSelectedChangedRoutedEventArgs(SelectedDateTimeChangedEvent);
            args.NewDateTime = newDateTime;
            args.OldDateTime = oldDateTime;
            this.RaiseEvent(args);
        }
    }

    /// <summary>
    /// Carries both dates of a SelectedDateTime change; the routed event it is raised with is
    /// passed to the RoutedEventArgs base.
    /// </summary>
    public class DateTimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public DateTime NewDateTime { get; set; }
        public DateTime OldDateTime { get; set; }
        public DateTimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
    }
}
