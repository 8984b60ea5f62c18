namespace CalneVio.Common.Utils
{
    using System.Windows.Input;

    /// <summary>
    /// Utilities for handling key state.
    /// </summary>
    public class KeyboardUtils
    {
        /// <summary>
        /// Is the shift key down.
        /// </summary>
        public static bool IsShiftDown
        {
            // Either the left or the right key counts.
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }

        /// <summary>
        /// Is the control key down.
        /// </summary>
        public static bool IsCtrlDown
        {
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }

        /// <summary>
        /// Is a control or shift key down.
        /// </summary>
        public static bool IsShiftOrCtrlDown
        {
            get { return IsShiftDown || IsCtrlDown; }
        }
    }
}
