using System;

namespace Torrora.Media.Sync
{
    /// <summary>The device asks for its password; a handler of the request sets Password (empty: none given).</summary>
    public class PasswordRequestEventArgs : EventArgs
    {
        public string Password { get; set; }
    }
}
