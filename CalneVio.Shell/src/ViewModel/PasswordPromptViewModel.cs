/*
 * View model for a device password prompt; it derives the warning state, icon, messages and button
 * text from a PasswordState. The attempt-counting constructor caches the largest remaining-attempt
 * count per device PIN in static fields, so a later prompt for the same device can show the total
 * even when no maximum is passed. The State and IsError setters raise change notifications for the
 * properties derived from them.
 */
using System;
using System.Security;
using System.Windows.Input;
using System.Windows.Forms;

using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Services.Device;
using CalneVio.Common.ViewModel;

using CalneVio.Shell.Resources;

namespace CalneVio.Shell.ViewModel
{
  internal class PasswordPromptViewModel : ViewModelBase
  {
    /// <summary>
    /// Shared by all instances: the PIN of the device whose maximum count is cached in
    /// _totalAttempts.
    /// </summary>
    private static uint _pin;
    private static uint _totalAttempts;

    public bool IsActive;
    private bool _isError;
    private PasswordState _state;
    SecureString _password;


    public PasswordPromptViewModel(IDevice device, uint attemptsLeft, uint attemptsMax)
    {
        Device = device;
        RemainingAttempts = attemptsLeft;

        //if first attempt since unlock, find the max
        if (attemptsMax == 0)
        {
            //check to see if we know the maxAttempts
            if((device.PIN != _pin) || (_totalAttempts < attemptsLeft))
            {
                // A different device, or a higher remaining count than the one cached, resets the
                // cache. For example, a first prompt with 10 left caches 10, and a later prompt
                // with 9 left keeps 10.
                _totalAttempts = attemptsLeft;
                _pin = device.PIN;
            }
            attemptsMax = _totalAttempts;
        }
        // TotalAttempts is static, so every instance shares this value.
        TotalAttempts = attemptsMax;

        if (RemainingAttempts == 1)
            State = PasswordState.LastTry;
        else if (RemainingAttempts == 0)
            State = PasswordState.Wipe;
        else
            State = PasswordState.Ok;

        // On handhelds only the wipe state counts as an error; on other devices the last try is an
        // error as well.
        if (Device.DeviceClass == DeviceClassType.HandHeld)
        {
            IsError = State == PasswordState.Wipe;
        }
        else
        {
            IsError = (State != PasswordState.Ok);
        }
        // Shows the current attempt number: with 10 in total and 9 remaining it formats 10 - 9 + 1
        // = 2 of 10.
        AttemptsRemaining = String.Format(Language.AttemptsRemaining, (TotalAttempts - RemainingAttempts + 1), TotalAttempts);
        ResetErrorCommand = new CommandBase(arg => 
                                            {
                                                IsError = false;
                                                HandleCapsLock();
                                            });
    }


    /// <summary>
    /// Sets only the state, device and error flag; no attempt counts are computed and
    /// ResetErrorCommand is not created.
    /// </summary>
    public PasswordPromptViewModel(IDevice device, PasswordState state)
    {
        State = state;
        Device = device;
        IsError = State != PasswordState.Ok;
    }


    public IDevice Device { get; private set; }
    public static uint TotalAttempts { get; private set; }
    public uint RemainingAttempts { get; private set; }
    public ICommand ResetErrorCommand { get; private set; }

    public bool CanResetError
    {
        get { return IsError && State == PasswordState.LastTry; }
        // The setter ignores its value and only raises a change notification; the getter
        // recomputes from IsError and State.
        set { OnPropertyChanged("CanResetError"); }
    }

    public bool IsError
    {
        get { return _isError; }
        set
        {
            _isError = value;
            // Assigning CanResetError only triggers its change notification.
            CanResetError = !(value);
            OnPropertyChanged("IsError");
        }
    }

    public bool IsCapsLockOn { get { return Control.IsKeyLocked(Keys.CapsLock); } }
    public string CancelButtonContent { get { return State == PasswordState.Wipe ? Language.Close : Language.Cancel; } }

    public PasswordState State 
    {
        get { return _state; }
        set 
        { 
            _state = value;
            // Only ErrorMessage and OKButtonEnabled are notified when the state changes.
            OnPropertyChanged("ErrorMessage");
            OnPropertyChanged("OKButtonEnabled");
        } 
    }

    public string PasswordPromptTitle { get { return Language.PasswordPromptTitle; } }

    public SecureString Password
    {
        get { return _password; }
        set 
        {
            _password = value;
            // Once assigned, the secure string is made read-only.
            _password.MakeReadOnly();
        }
    }

    public string AttemptsRemaining { get; set; }
    public string Image { get { return State == PasswordState.Wipe ? "/CalneVio;Component/Resources/Error.png" : // Resource file
                                       State == PasswordState.LastTry ? "/CalneVio;Component/Resources/warning.png" :
						 			 	    "../Resources/Lock.png"; } }

    public string CapsOnWarning { get { return IsCapsLockOn ? Language.CapsLockOn : null; } }
    public string ErrorMessage
    {
        get
        {
            switch (State)
            {
                case PasswordState.Ok:
                    return null;
                case PasswordState.Wipe:
                    return Language.DeviceWipeInitiated;
                case PasswordState.LastTry:
                    return Language.AttempsExceeded;
                case PasswordState.UnlockOnDevice:
                    return Language.UnlockDevice;
                default:
                    break;
            }
            return null;
        }
    }

    /// <summary>
    /// True only in the Wipe state.
    /// </summary>
    public bool OKButtonEnabled { get { return (State == PasswordState.Wipe) ? true : false; } }

    public void HandleCapsLock()
    {
        OnPropertyChanged("IsCapsLockOn");
        OnPropertyChanged("CapsOnWarning");
    }


  }

}
