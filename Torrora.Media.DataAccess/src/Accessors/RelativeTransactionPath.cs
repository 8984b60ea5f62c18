/*
 * Pairs a slash-separated transaction path string with a native full path, building either one
 * from the other. Given a string and a drive folder, the constructor normalizes the separators and
 * combines the result onto the folder; given a full path, it takes the root-relative part as the
 * string and keeps no drive folder.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.DataAccess.Accessors {

    /// <summary>
    /// Describes a cross platform path.
    /// </summary>
    /// <typeparam name="T"> Type of native path used. </typeparam>
    public class RelativeTransactionPath<T> : ITransactionPath where T : class, IFullPath {

        //------- member fields
        private readonly IFolderPath _driveLetter;
        private readonly IFullPath _realPath;
        private readonly string _transactionPath;

        //------- constructor and initializers

        public RelativeTransactionPath(string transactionPath, IFolderPath driveLetter) {
            _transactionPath = transactionPath;
            _driveLetter = driveLetter;
            // Must come after the assignment of _driveLetter, which CreateRealPath reads.
            _realPath = CreateRealPath();
        }

        public RelativeTransactionPath(IFullPath realPath) {
            _realPath = realPath;
            _transactionPath = realPath.PathRelativeToRoot;
            _driveLetter = null;
        }

        public IFullPath FullPath {
            get { return _realPath; }
        }

        public override string ToString() {
            return _transactionPath;
        }

        private T CreateRealPath() {
            string folderPath = ConvertIfJavaPath(_transactionPath);
            return _driveLetter.Combine<T>(folderPath);
        }

        /// <summary>
        /// Strips at most one leading and one trailing slash and turns the remaining slashes into
        /// backslashes: /music/a/ becomes music\a.
        /// </summary>
        private string ConvertIfJavaPath(string folderPath) {

            //------- remove initial or trailing path separators
            folderPath = folderPath.EndsWith("/") ? folderPath.Substring(0, folderPath.Length - 1) : folderPath;
            folderPath = folderPath.StartsWith("/") ? folderPath.Substring(1) : folderPath;

            //------- replace path char
            return folderPath.Replace("/", @"\");
        }
    }
}
