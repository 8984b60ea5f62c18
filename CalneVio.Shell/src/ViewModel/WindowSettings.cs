/*
 * Keeps the main window's bounds and state in a "MainWindowSettings" section of the user
 * configuration. The constructor gets the configuration service and manager from the window's
 * Unity container. Reload loads or creates five settings, caches them in fields, and fills
 * Position and State from them. Save writes Position and State back through those cached settings,
 * so it does nothing until a Reload has found the section.
 */
using System.Windows;
using Microsoft.Practices.Unity;
using CalneVio.Services.Configuration;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    public class WindowSettings
    {
        private Window _window;
        private ConfigurationService _configurationService;
        private ConfigurationManager _configurationManager;
        private ConfigurationSection _mainWindowSettingsSection;
        private ConfigurationSetting _positionLeft;
        private ConfigurationSetting _positionTop;
        private ConfigurationSetting _positionWidth;
        private ConfigurationSetting _positionHeight;
        private ConfigurationSetting _state;

        public WindowSettings(Window window)
        {
            _window = window;
            // The cast throws InvalidCastException if the window passed in is not a MainWindow.
            _configurationService = ((MainWindow)_window).UnityContainer.Resolve<ConfigurationService>();
            _configurationManager = ((MainWindow)_window).UnityContainer.Resolve<ConfigurationManager>();
        }

        public Rect Position { get; set; }

        public WindowState State { get; set; }

        public void Reload()
        {
            // Only this method assigns the setting fields that Save checks, so it must run before
            // any Save.
            _mainWindowSettingsSection = _configurationManager.LoadOrCreateConfigurationSection(_configurationManager.UserConfiguration, "MainWindowSettings");
            if (_mainWindowSettingsSection != null)
            {
                _positionLeft = _configurationManager.LoadOrCreateConfigurationSetting(_mainWindowSettingsSection, "left", 0);
                _positionTop = _configurationManager.LoadOrCreateConfigurationSetting(_mainWindowSettingsSection, "top", 0);
                _positionWidth = _configurationManager.LoadOrCreateConfigurationSetting(_mainWindowSettingsSection, "width", 0);
                _positionHeight = _configurationManager.LoadOrCreateConfigurationSetting(_mainWindowSettingsSection, "height", 0);
                _state = _configurationManager.LoadOrCreateConfigurationSetting(_mainWindowSettingsSection, "state", 0);

                double left = _positionLeft.GetValue(0D);
                double top = _positionTop.GetValue(0D);
                double width = _positionWidth.GetValue(0D);
                double height = _positionHeight.GetValue(0D);

                // A freshly created section holds all zeros, so it becomes Rect.Empty rather than
                // a zero-sized rectangle at the origin. For example, left 0, top 0, width 0,
                // height 0 gives Rect.Empty, while left 0, top 0, width 800, height 600 gives a
                // real rectangle.
                if (left == 0 && top == 0 && width == 0 && height == 0)
                {
                    Position = Rect.Empty;
                }
                else
                {
                    Position = new Rect(left, top, width, height);
                }

                // The state is stored as an int, and the default 0 casts to WindowState.Normal.
                State = ((WindowState)_state.GetValue(0));
            }
            else
            {
                Position = Rect.Empty;
                State = WindowState.Normal;
            }
        }

        public void Save()
        { 
            LogService.Logger.InfoFormat("Save the Desktop main window position.");

            // If Reload never ran or found no section, the fields are null and nothing is written.
            if (_positionLeft != null && _positionTop != null && _positionWidth != null && _positionHeight != null && _state != null)
            {
                // Rect.Empty has infinite position and negative infinite size, so it is stored as
                // zeros, which Reload maps back to Rect.Empty.
                if (Position == Rect.Empty)
                {
                    _positionLeft.SetValue(0D);
                    _positionTop.SetValue(0D);
                    _positionWidth.SetValue(0D);
                    _positionHeight.SetValue(0D);
                }
                else
                {
                    _positionLeft.SetValue(Position.Left);
                    _positionTop.SetValue(Position.Top);
                    _positionWidth.SetValue(Position.Width);
                    _positionHeight.SetValue(Position.Height);
                }

                _state.SetValue((int)State);

                // The manager commits the changed values before the service saves the
                // configuration.
                _configurationManager.Commit();
                _configurationService.SaveConfiguration();
            }
        }
    }
}
