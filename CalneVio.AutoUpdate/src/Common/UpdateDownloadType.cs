/*
 * Names the stage of an update request, so connection errors can be reported for that stage.
 */
namespace CalneVio.AutoUpdate.Common
{
    public enum UpdateDownloadType
    {
        GETTING_UPDATE_XML,
        GETTING_UPDATE_FILE_SIZE,
        INSTALLING_UPDATE,
        DOWNLOADING_UPDATE
    }
}
