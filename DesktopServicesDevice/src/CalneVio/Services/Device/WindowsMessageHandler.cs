/*
 * Runs a hidden WinForms window on its own background thread so that a subclass receives raw
 * Windows messages through HandleWindowsMessage. Start launches the thread. That thread creates
 * the window, records its handle, and runs a message loop until Terminate or a form close exits
 * it. Stop marshals Terminate onto the window's thread and then joins it, or aborts the thread if
 * that call throws.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using CalneVio.Services.Logging;

namespace CalneVio.Services.Device
{
    internal abstract partial class WindowsMessageHandler
    {
        protected IntPtr    m_hWnd;
        protected Thread    m_msgThread;
        
        protected abstract void HandleWindowsMessage( ref Message m );

        /// <summary>
        /// Returns at once if a window exists; m_hiddenWindow is assigned on the new thread, so
        /// WindowHandle stays zero until MsgThreadProc has run.
        /// </summary>
        protected void Start()
        {
            if ( m_hiddenWindow != null )
                return;

            m_msgThread = new Thread( new ThreadStart( MsgThreadProc ) );
            
            m_msgThread.Name = "DeviceNotificationEvents";
            // As a background thread, it does not keep the process alive.
            m_msgThread.IsBackground = true;
            m_msgThread.Start();
        }

        protected void Stop() 
        {
            Exception exception = null;

            if ( m_hiddenWindow == null )
                return;

            try {
                // Invoke runs Terminate on the window's own thread, where ExitThread ends that
                // thread's Application.Run.
                m_hiddenWindow.Invoke( new ThreadStart( m_hiddenWindow.Terminate ) );
            } catch ( Exception e ) {
                exception = e;
                LogService.Logger.ErrorFormat( "Error occured terminating the hidding window. ThreadAlive: {0}, Error: {1}", m_msgThread.IsAlive, exception );

                // When the invoke fails, the thread is aborted rather than joined, and m_msgThread
                // is left set.
                m_hiddenWindow = null;
                m_msgThread.Abort();
            }

            if ( exception == null )
            {
                m_hiddenWindow = null;
                // Waits until Application.Run returns in MsgThreadProc.
                m_msgThread.Join();
                m_msgThread = null;
            }
        }

        protected void MsgThreadProc()
        {
            m_hiddenWindow = new HiddenFormWindow( this );
            // Reading Handle creates the native window on this thread, so its messages are pumped
            // by this thread's message loop.
            IntPtr handle = m_hiddenWindow.Handle;
            m_hWnd = handle;

            // Runs a message loop with no main form, which lasts until ExitThread is called on
            // this thread.
            Application.Run();
        }

        protected IntPtr WindowHandle
        {
            get
            {
                return m_hWnd;
            }
        }

        // this form never becomes visible and is just used to provide a message pump
        private class HiddenFormWindow : Form
        {
            private WindowsMessageHandler   m_messageHandler;

            public HiddenFormWindow( WindowsMessageHandler messageHandler )
            {
                bool constructed = false;

                try
                {
                    m_messageHandler = messageHandler;
                    constructed = true;
                }
                finally
                {
                    if ( constructed == false )
                    {
                        Dispose( true );
                    }
                }
            }

            public void Terminate()
            {
                Application.ExitThread();
            }

            protected override void WndProc( ref Message m )
            {
                // The subclass sees each message before the default Form handling runs.
                m_messageHandler.HandleWindowsMessage( ref m );

                base.WndProc( ref m );
            }

            protected override void OnFormClosed(FormClosedEventArgs e)
            {
                base.OnFormClosed(e);
                // Closing the form also ends the message loop, just as Terminate does.
                Application.ExitThread();
            }
        }
    }
}
