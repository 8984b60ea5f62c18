/*
 * Builds OK/Cancel warning dialogs whose "don't show again" choice is a bool in the user
 * configuration's IPModem section. The base class resolves the configuration objects from the
 * container, loads or creates the setting named by the subclass, and adds the two buttons.
 * Subclasses only fill in the texts. ShowView shows the dialog modally with a fresh check box, and
 * it writes the setting back only after an OK with the box ticked.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.Dialogs;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using Microsoft.Practices.Unity;
using CommonResource = CalneVio.Common.Resources;
using Resource = CalneVio.IPModem.Resources;

namespace CalneVio.IPModem.ViewModel
{
    /// <summary>
    /// An OK/Cancel message the user can choose not to see again; the choice is one of the user's IP modem settings,
    /// kept when the message is confirmed.
    /// </summary>
    public abstract class IPModemMessageViewModel : DesktopDialogViewModel
    {
        private readonly ConfigurationService _configurationService;
        private readonly ConfigurationSetting _dontShowSetting;

        protected IPModemMessageViewModel(IUnityContainer unityContainer, string dontShowSettingName)
        {
            _configurationService = unityContainer.Resolve<ConfigurationService>();
            ConfigurationManager configurationManager = unityContainer.Resolve<ConfigurationManager>();
            // The section and the setting are created when absent, and the setting starts at
            // false.
            ConfigurationSection section = configurationManager.LoadOrCreateConfigurationSection(configurationManager.UserConfiguration, "IPModem");
            _dontShowSetting = configurationManager.LoadOrCreateConfigurationSetting<bool>(section, dontShowSettingName, false);

            Title = CommonResource.Language.ProductName;
            Image = @"/CalneVio.Common;component/Resources/warning.png";
            Buttons.Add(new DialogButton(Resource.Language.IPModemOk, MessageBoxResult.OK, true));
            Buttons.Add(new DialogButton(Resource.Language.IPModemCancel, MessageBoxResult.Cancel, false, true));
        }

        public bool DontShowMessage
        {
            get { return _dontShowSetting.GetValue<bool>(false); }
        }

        /// <summary>
        /// Modal; true when confirmed, false otherwise.
        /// </summary>
        public bool? ShowView(Window owner)
        {
            // A new check box is made on each call, so it always opens unticked; its state is read
            // after the dialog closes.
            CheckBox dontShow = new CheckBox { Content = Resource.Language.IPModemDontShowMessage };
            ExplanationContent = dontShow;
            DesktopDialogWindow window = new DesktopDialogWindow(this);
            window.Owner = owner;
            window.ShowDialog();

            // The type test keeps the cast from throwing when Result holds no MessageBoxResult,
            // such as null. Anything but OK counts as not confirmed.
            bool confirmed = Result is MessageBoxResult && (MessageBoxResult)Result == MessageBoxResult.OK;
            if (confirmed && dontShow.IsChecked == true)
            {
                // The value is set and committed before the service writes the configuration. An
                // unticked box never sets the setting back to false.
                _dontShowSetting.SetValue<bool>(true);
                _dontShowSetting.Commit();
                _configurationService.SaveConfiguration();
            }

            return confirmed;
        }
    }

    /// <summary>
    /// Asks before the program exits and closes the connection.
    /// </summary>
    public class CloseViewModel : IPModemMessageViewModel
    {
        public CloseViewModel(IUnityContainer unityContainer)
            : base(unityContainer, "DontShowCloseMessage")
        {
            MessageText = Resource.Language.IPModemCloseConnection;
            ExplanationText = Resource.Language.IPModemCloseConnectionInfo;
        }
    }

    /// <summary>
    /// Tells that a connection starts (the device asks to accept it).
    /// </summary>
    public class IPModemStartConnectionViewModel : IPModemMessageViewModel
    {
        public IPModemStartConnectionViewModel(IUnityContainer unityContainer)
            : base(unityContainer, "DontShowStartConnectionMessage")
        {
            // Replaces the product-name title that the base constructor set.
            Title = Resource.Language.IPModemStartConnectionTitle;
            MessageText = Resource.Language.IPModemStartConnectionHeader;
            ExplanationText = Resource.Language.IPModemStartConnectionDes;
        }
    }
}
