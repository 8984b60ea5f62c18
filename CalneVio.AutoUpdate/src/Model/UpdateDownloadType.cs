/*
 * Names four update operation stages, with explicit values 0 to 3.
 */
namespace CalneVio.AutoUpdate.Model
{
    public enum UpdateDownloadType
    {
        GETTING_UPDATE_XML = 0,
        GETTING_UPDATE_FILE_SIZE = 1,
        INSTALLING_UPDATE = 2,
        DOWNLOADING_UPDATE = 3
    }
}
