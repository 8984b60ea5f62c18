using System;

namespace Torrora.Media.Source
{
    using System.Threading;

    /// <summary>
    /// Arguments to help pass to user when they register for the ApplicationUtilities NewProcess event.
    /// </summary>
    public class ApplicationMonitorEventArgs : EventArgs
    {
        #region Private member variables

        /// <summary>
        /// Both values are stored as given, with no null check.
        /// </summary>
        private readonly EventArgs _wmiEventArgs;
        private readonly ThreadStart _method;

        #endregion 

        #region Constructor parameters
        /// <summary>
        /// Constructor to encapsulate information the user will receive after they register.
        /// </summary>
        /// <param name="wmiEventArgs">The event information from the WMI event handler that it passes to the ApplicationUtilities object.</param>
        /// <param name="method">
        ///                        The method that will be fired if the application is ran and currently running
        /// </param>
        public ApplicationMonitorEventArgs(EventArgs wmiEventArgs, ThreadStart method)
        {
            // The WMI event data is kept as given, so a handler can inspect the raw notification.
            this._wmiEventArgs = wmiEventArgs;
            // This delegate is only stored. This class never invokes it.
            _method = method;
        } 
        #endregion

        #region External features

        /// <summary>
        /// Public property. Gets the method supplied as a delegate in the constructor.
        /// </summary>
        public ThreadStart Method
        {
            get
            {
                return this._method;
            }
        }

        /// <summary>
        /// Public property. Gets the WMI EventArgs supplied as a paramter in the constructor.
        /// </summary>
        public EventArgs WmiEventArgs
        {
            get
            {
                return this._wmiEventArgs;
            }
        }
        #endregion
    }
}
