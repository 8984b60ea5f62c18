using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// ViewModel base class for all settings view models.
    /// </summary>
    internal abstract class TranslatorSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Is this V/M valid? Typically used to determine if the V/M successfully retreived its settings from the C/M. (false by default)
        /// </summary>
        public virtual bool IsValid { get; protected set; }

        /// <summary>
        /// Is the user allowed to perform a conflict configuration operation? (false by default)
        /// </summary>
        public virtual bool IsTranslatorInteraction { get; protected set; }

        /// <summary>
        /// One more more settings have been modified. (false by default)
        /// </summary>
        public virtual bool IsModified { get; protected set; }

        /// <summary>
        /// Allows the caller to initialize/reset/refresh this ViewModel using the specified settings Model.
        /// </summary>
        /// <param name="Config">The settings Model to use for initialization.</param>
        public virtual void Initialize(IAdvancedSynchConfiguration Config)
        {
            // Base behaviour only marks the view model as initialized. Overrides should still set
            // this so that VerifyInitialized passes.
            IsInitialized = true;
        }

        /// <summary>
        /// Checks the settings for valid information.
        /// </summary>
        /// <returns>True if the settings are valid, false otherwise (and the reason for being invalid returned).</returns>
        public virtual bool ValidateSettings(ref string errorMessage, ref string errorDetails)
        {
            // The base accepts every setting. Overrides fill errorMessage and errorDetails only
            // when they return false.
            return true;
        }

        /// <summary>
        /// A command that applies the settings.
        /// </summary>
        public virtual CommandBase ApplyCommand { get; protected set; }

        /// <summary>
        /// A command that cancels the settings changes.
        /// </summary>
        public virtual CommandBase CancelCommand { get; protected set; }

        /// <summary>
        /// Has <see cref="Initialize"/> been called once on this V/M?
        /// </summary>
        public virtual bool IsInitialized { get; protected set; }

        /// <summary>
        /// A convenience method to determine if <see cref="Initialize"/> has been called, should be called at the start of all non-Initialize methods (if very important).
        /// </summary>
        /// <remarks>If this method returns false, then <see cref="_component"/> and <see cref="_endpoint"/> are not valid and this V/M cannot handle Apply/Cancel actions.</remarks>
        protected virtual bool VerifyInitialized()
        {
            // Callers use a false result to skip Apply or Cancel work, because _endpoint and
            // _component may not be set yet.
            if (!IsInitialized)
            {
                LogService.Logger.Error("TranslatorSettingViewModel has not been initialized and methods are being called on it!");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Retrieves the <see cref="Endpoint"/> that is current set to be acted upon.
        /// </summary>
        protected Endpoint? _endpoint;

        /// <summary>
        /// Retrieves the <see cref="PiCategory"/> that is current set to be acted upon.
        /// </summary>
        protected PiCategory _component;
    }
}
