/*
 * Records a file that was not transferred along with its MediaItemStatus reason; instances order
 * by that reason's value, and the cast in CompareTo throws for objects of other types.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Transport
{
    public class UnTransferredFile : FileNotTransferred, IComparable
    {
        private readonly MediaItemStatus _untransferredReason;

        public UnTransferredFile(String fileTitle, IFilePath filePath, MediaItemStatus tr)
            : base(fileTitle, filePath)
        {
            _untransferredReason = tr;
        }

        public MediaItemStatus UntransferredReason
        {
            get { return _untransferredReason; }
        }

        public int CompareTo(Object theOther)
        {
            var otfFile = (UnTransferredFile) theOther;

            return UntransferredReason.CompareTo(otfFile.UntransferredReason);
        }
    }
}
