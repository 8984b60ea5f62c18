using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using Torrora.Common.Utilities.Native.FileSystem;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace CalneVio.Documents.Utility
{
    /// <summary>
    /// Device files offered to the Windows shell (drag-out or clipboard) as virtual files: a
    /// FileGroupDescriptorW with their names relative to the root folder, sizes and times, the
    /// preferred drop effect, and each file's content as a stream read from the device when the
    /// shell asks for it. The shell reports the start and the end of its (asynchronous) transfer.
    /// </summary>
    internal class ShellDataObject : System.Windows.Forms.DataObject
    {
        private readonly IFolderPath _rootPath;
        private readonly IList<IFilePath> _files;
        private readonly Action<ShellDataObject> _onStart;
        private readonly Action<ShellDataObject> _onComplete;

        public ShellDataObject(IFolderPath rootPath, IList<IFilePath> files, Action<ShellDataObject> onStart,
                               Action<ShellDataObject> onComplete, DragDropEffects dropEffect)
        {
            _rootPath = rootPath;
            _files = files;
            _onStart = onStart;
            _onComplete = onComplete;
            SetData("FileGroupDescriptorW", GetFileGroupDescriptor());
            // Offers the format; each file's content is served by GetFileContents.
            SetData("FileContents", new MemoryStream());
            SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes((int)dropEffect)));
        }

        /// <summary>The Windows error code the shell ended its transfer with (0 on success).</summary>
        public int LastOperationResult { get; private set; }

        /// <summary>The content of file number <paramref name="index"/> (the first for -1).</summary>
        internal IStream GetFileContents(int index)
        {
            IFilePath file = _files[Math.Max(index, 0)];
            return new ReadOnlyStreamWrapper(file.OpenFile(FileMode.Open, FileAccess.Read, FileShare.Read), file);
        }

        internal void OnOperationStarted()
        {
            if (_onStart != null)
                _onStart(this);
        }

        internal void OnOperationEnded(int hResult)
        {
            // An HRESULT made from a Windows error code gives that code back.
            LastOperationResult = (hResult & unchecked((int)0xFFFF0000)) == unchecked((int)0x80070000) ? hResult & 0xFFFF : hResult;
            if (_onComplete != null)
                _onComplete(this);
        }

        private MemoryStream GetFileGroupDescriptor()
        {
            var stream = new MemoryStream();
            stream.Write(BitConverter.GetBytes(_files.Count), 0, 4);
            foreach (IFilePath file in _files)
            {
                long size;
                file.TryGetFileSizeInBytes(out size);
                long writeTime = ((IFullPath)file).FileSystemInfo.LastWriteTimeUtc.ToFileTimeUtc();
                var descriptor = new FileDescriptor
                {
                    Flags = FileDescriptorFlags.Attributes | FileDescriptorFlags.FileSize | FileDescriptorFlags.WriteTime | FileDescriptorFlags.ProgressUI,
                    FileAttributes = (uint)((IFullPath)file).GetPathAttributes(),
                    FileSizeHigh = (uint)(size >> 32),
                    FileSizeLow = (uint)size,
                    LastWriteTime = new FILETIME { dwHighDateTime = (int)(writeTime >> 32), dwLowDateTime = (int)writeTime },
                    FileName = GetRelativeName(file)
                };
                int length = Marshal.SizeOf(descriptor);
                var buffer = new byte[length];
                IntPtr ptr = Marshal.AllocHGlobal(length);
                using (new SafeUnmanagedHandle(ptr, true))
                {
                    Marshal.StructureToPtr(descriptor, ptr, false);
                    Marshal.Copy(ptr, buffer, 0, length);
                }
                stream.Write(buffer, 0, length);
            }
            return stream;
        }

        /// <summary>
        /// A file below the root folder keeps its sub-folders (so the shell recreates them); any
        /// other file is named alone.
        /// </summary>
        private string GetRelativeName(IFilePath file)
        {
            string path = ((IFullPath)file).OriginalPath;
            if (_rootPath != null)
            {
                string root = ((IFullPath)_rootPath).OriginalPath.TrimEnd('\\', '/') + "\\";
                if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    return path.Substring(root.Length);
            }
            return file.FileName;
        }
    }

    /// <summary>
    /// The COM face of a ShellDataObject handed to the shell: serves each file's content by index
    /// (FileContents), passes every other format to the data object, and runs the shell's
    /// transfer asynchronously.
    /// </summary>
    [ComVisible(true)]
    internal class ShellDataObjectWrapper : IDataObject, Torrora.Common.Utilities.Native.IAsyncOperation
    {
        private readonly ShellDataObject _data;
        private readonly IDataObject _inner;
        private readonly short _fileContentsFormat = (short)System.Windows.Forms.DataFormats.GetFormat("FileContents").Id;
        private bool _isAsync = true;
        private bool _inOperation;

        public ShellDataObjectWrapper(ShellDataObject data)
        {
            _data = data;
            _inner = data;
        }

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            if (format.cfFormat == _fileContentsFormat)
            {
                medium = new STGMEDIUM
                {
                    tymed = TYMED.TYMED_ISTREAM,
                    unionmember = Marshal.GetComInterfaceForObject(_data.GetFileContents(format.lindex), typeof(IStream))
                };
                return;
            }
            _inner.GetData(ref format, out medium);
        }

        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium) { _inner.GetDataHere(ref format, ref medium); }

        public int QueryGetData(ref FORMATETC format)
        {
            return format.cfFormat == _fileContentsFormat ? 0 : _inner.QueryGetData(ref format);
        }

        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut) { return _inner.GetCanonicalFormatEtc(ref formatIn, out formatOut); }

        public void SetData(ref FORMATETC format, ref STGMEDIUM medium, bool release) { _inner.SetData(ref format, ref medium, release); }

        public IEnumFORMATETC EnumFormatEtc(DATADIR direction) { return _inner.EnumFormatEtc(direction); }

        public int DAdvise(ref FORMATETC format, ADVF advf, IAdviseSink sink, out int connection) { return _inner.DAdvise(ref format, advf, sink, out connection); }

        public void DUnadvise(int connection) { _inner.DUnadvise(connection); }

        public int EnumDAdvise(out IEnumSTATDATA enumAdvise) { return _inner.EnumDAdvise(out enumAdvise); }

        public void SetAsyncMode(int doOpAsync) { _isAsync = doOpAsync != 0; }

        public void GetAsyncMode(out int isOpAsync) { isOpAsync = _isAsync ? 1 : 0; }

        public void StartOperation(IBindCtx reserved)
        {
            _inOperation = true;
            _data.OnOperationStarted();
        }

        public void InOperation(out int inAsyncOp) { inAsyncOp = _inOperation ? 1 : 0; }

        public void EndOperation(int hResult, IBindCtx reserved, uint effects)
        {
            _inOperation = false;
            _data.OnOperationEnded(hResult);
        }
    }
}
