using System;

namespace CalneVio.CertSync.ViewModel
{
    /// <summary>
    /// States of the password entry window
    /// </summary>   
    [Flags]
    public enum PasswordState
    {
        /// <summary>
        /// Status Ok
        /// </summary>
        Ok         = 0,
        
        /// <summary>
        /// Last try status
        /// </summary>
        LastTry    = 1 << 0,
        
        /// <summary>
        /// Wipe Status 
        /// </summary>
        Wipe       = 1 << 1,
        
        /// <summary>
        /// Caps on status 
        /// </summary>
        CapsOn     = 1 << 2,
        
        /// <summary>
        /// Mismatch status
        /// </summary>
        Mismatch   = 1 << 3,
        
        /// <summary>
        /// Too Short status
        /// </summary>
        TooShort   = 1 << 4,
        
        /// <summary>
        /// Cyclic status
        /// </summary>
        Cyclic     = 1 << 5,

        // Names the password prompts test for the same states.
        MinimumCharactersNotMet = TooShort,
        CyclicPassword = Cyclic,
        DifferentPasswords = Mismatch,
        Wrong = Mismatch,
        Incorrect = Mismatch,
        Missing = TooShort,
        NotReady = CapsOn,
        Invalid = LastTry,
    }
}
