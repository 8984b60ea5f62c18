/*
 * Wraps a transaction path string together with a filesystem path object for it. The string
 * constructor builds a FolderPath or FilePath depending on the folder flag. The other constructor
 * reuses an existing path and takes its OriginalPath as the string. FullPath returns the path
 * object and ToString returns the string.
 */
using Torrora.Common.Filesystem;

namespace Torrora.Media.DataAccess.Accessors
{
public class AbsoluteTransactionPath : ITransactionPath
{
    private readonly bool _isFolder;
    private readonly IFullPath _realPath;
    private readonly string _transactionPath;

    public AbsoluteTransactionPath(string transactionPath, bool isFolder)
    {
        _transactionPath = transactionPath;
        _isFolder = isFolder;
        _realPath = CreateRealPath();
    }

    public AbsoluteTransactionPath(IFullPath realPath)
    {
        // The folder flag is set to false here but is read only by CreateRealPath, which this
        // constructor does not call.
        _transactionPath = realPath.OriginalPath;
        _isFolder = false;
        _realPath = realPath;
    }

    public IFullPath FullPath
    {
        get { return _realPath; }
    }

    public override string ToString()
    {
        return _transactionPath;
    }

    private IFullPath CreateRealPath()
    {
        if (_isFolder)
            return new FolderPath(_transactionPath);

        return new FilePath(_transactionPath);
    }
}
}
