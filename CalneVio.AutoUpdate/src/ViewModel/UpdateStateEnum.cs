/*
 * States of the updater, from the initial state through checking, downloading, installing and
 * completion, plus error and on-startup states; each has an explicit value.
 */
namespace CalneVio.AutoUpdate.ViewModel
{
    public enum UpdateStateEnum
    {
        INITIAL_STATE = 0,
        CHECKING_FOR_UPDATES = 1,
        NO_UPDATES_AVAILABLE = 2,
        ERROR_GETTING_UPDATE = 3,
        ERROR_DOWNLOADING_UPDATE = 4,
        UPDATE_AVAILABLE = 5,
        DOWNLOADING_UPDATE = 6,
        RESTART_PROMPT = 7,
        INSTALLING_UPDATE = 8,
        INSTALLATION_COMPLETE = 9,
        ERROR_ANOTHER_VERSION_INSTALLED = 10,
        ERROR_INSTALLER_RUNNING = 11,
        ERROR_DISK_FULL = 12,
        UPDATE_IN_PROGRESS = 13,
        DOWNLOADING_ON_STARTUP = 14,
        INSTALLING_ON_STARTUP = 15
    }
}
