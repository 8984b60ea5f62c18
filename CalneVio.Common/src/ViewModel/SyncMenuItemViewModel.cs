/*
 * Describes one sync menu entry: a command, its label, an image type mapped to a language resource
 * image, and an automation id. Command, Label and ImageType are aliases over SyncCommand,
 * SyncString and the image type field, so object initializers and constructors fill the same
 * state.
 */
using System;
using System.Windows.Input;
using CalneVio.Common.Resources;

namespace CalneVio.Common.ViewModel
{
    public class SyncMenuItemViewModel : ViewModelBase
    {
        private SyncMenuItemImageType _menuType;

        /// <summary>
        /// Leaves SyncMenuItemAutomationId null, while the three-argument overload sets it to an
        /// empty string.
        /// </summary>
        public SyncMenuItemViewModel(ICommand syncCommand, string syncString)
        {
            SyncString = syncString;
            SyncCommand = syncCommand;
            _menuType = SyncMenuItemImageType.None;
        }

        public SyncMenuItemViewModel(ICommand syncCommand, string syncString, SyncMenuItemImageType menuItemImageType)
            : this(syncCommand, syncString)
        {
            _menuType = menuItemImageType;
            SyncMenuItemAutomationId = string.Empty;
        }

        public SyncMenuItemViewModel(ICommand syncCommand, string syncString, SyncMenuItemImageType menuItemImageType, string automationId)
            : this(syncCommand, syncString)
        {
            _menuType = menuItemImageType;
            SyncMenuItemAutomationId = automationId;
        }

        /// <summary>For object initializers (Command, Label, ImageType), as the add-in sync module builds its items.</summary>
        public SyncMenuItemViewModel()
        {
        }

        /// <summary>
        /// Reads and writes SyncCommand; this property has no storage of its own.
        /// </summary>
        public ICommand Command { get { return SyncCommand; } set { SyncCommand = value; } }

        public string Label { get { return SyncString; } set { SyncString = value; } }

        public SyncMenuItemImageType ImageType { get { return _menuType; } set { _menuType = value; } }

        public ICommand SyncCommand { get; set; }

        public string SyncString { get; set; }

        public string SyncMenuItemAutomationId { get; set; }

        public object ImageSource
        {
            get
            {
                // Worked out on every read. Enum values not listed here throw
                // ArgumentOutOfRangeException rather than returning null.
                switch (_menuType)
                {
                    case SyncMenuItemImageType.None:
                        return null;

                    case SyncMenuItemImageType.Sync:
                        return Language.SyncAllImg;

                    case SyncMenuItemImageType.Import:
                        return Language.ImportImg;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
