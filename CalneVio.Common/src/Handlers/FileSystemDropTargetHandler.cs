/*
 * Gathers the paths of files and folders from a dragged data object and turns them into a drop
 * result. AttachHandler collects paths from the FileDrop format and, for COM data objects, from
 * file contents read through ClipboardDataObject. A FileContentWrapper entry is resolved to its
 * folder or source file path, and each file path is checked by an optional filter. The accepted
 * paths live in one observable collection: Paths exposes it, DropTarget passes it to the command,
 * and every Add or Clear on it raises PropertyChanged for "Count" and "Paths". IsAttached is set
 * true only when at least one path was accepted, and that raises the base Attached event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using Torrora.Common.Utilities;

namespace CalneVio.Common.Handlers
{
    /// <summary>
    /// DropTargetHandler的文件系统实现
    /// </summary>
    public sealed class FileSystemDropTargetHandler
        : DropTargetHandlerBase, INotifyPropertyChanged
    {
        private readonly ICommand _addAction;
        private readonly Func<string, bool> _additionalEvaluationAction;
		/// <summary>
		/// This single instance is what Paths returns and what the command receives. Reset clears
		/// it in place, so anyone holding a reference sees it empty after a release or the next
		/// attach.
		/// </summary>
		private readonly ObservableCollection<string> _validFileSystemObjects;

		/// <summary>
		/// 引发属性更改通知
		/// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dropFilesCommand">拖拽结束后执行的命令，参数为拖拽文件信息的集合</param>
        /// <param name="getDropEffects">获取文件拖拽的效果</param>
        public FileSystemDropTargetHandler(ICommand dropFilesCommand, Func<DragDropEffects> getDropEffects)
            : this(dropFilesCommand, null, getDropEffects)
        {
            
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dropFilesCommand">拖拽结束后执行的命令，参数为拖拽文件信息的集合</param>
        /// <param name="additionalEvaluationAction">额外的拖拽对象验证函数，参数为拖拽对象，返回值为验证结果</param>
        /// <param name="getDropEffects">获取文件拖拽的效果</param>
        public FileSystemDropTargetHandler(ICommand dropFilesCommand, Func<string, bool> additionalEvaluationAction, Func<DragDropEffects> getDropEffects)
            : this(dropFilesCommand, additionalEvaluationAction, getDropEffects, null)
        {
            
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dropFilesCommand">拖拽结束后执行的命令，参数为拖拽文件信息的集合</param>
        /// <param name="additionalEvaluationAction">额外的拖拽对象验证函数，参数为拖拽对象，返回值为验证结果</param>
        /// <param name="getDropEffects">获取文件拖拽的效果</param>
        /// <param name="getAdornerRequired">获取是否需要装饰界面（也即拖拽文件附加信息）</param>
		public FileSystemDropTargetHandler(ICommand dropFilesCommand, Func<string, bool> additionalEvaluationAction, Func<DragDropEffects> getDropEffects, Func<bool> getAdornerRequired)
			: base(getDropEffects, getAdornerRequired)
        {
			Validate.ParamNotNull(dropFilesCommand, "dropFilesCommand");
			_addAction = dropFilesCommand;
			_additionalEvaluationAction = additionalEvaluationAction;
			_validFileSystemObjects = new ObservableCollection<string>();
			// Subscribing here makes every mutation of the collection raise property
			// notifications, including the Clear in Reset.
			_validFileSystemObjects.CollectionChanged += OnValidItemsChanged;
        }

        #region DropTargetHandler

        /// <summary>
        /// 附加拖拽
        /// </summary>
        /// <param name="dataObject">拖拽对象</param>
        public override void AttachHandler(IDataObject dataObject)
        {
			// The previous drag's paths are cleared before anything else. A null data object
			// therefore leaves the collection empty, while IsAttached keeps its old value because
			// the early return skips the assignment at the end.
			Reset();
            if (dataObject == null)
            {
                return;
            }

            var fileDrop = dataObject.GetData(DataFormats.FileDrop) as string[];
            var dataObjectCOM = dataObject as System.Runtime.InteropServices.ComTypes.IDataObject;
			// objList starts with the FileDrop strings and is then handed to
			// GetFileContentsFromDataObject. The loop below sees both those strings and whatever
			// that call puts in the list, such as FileContentWrapper entries.
			IList<object> objList = fileDrop != null ? new List<object>(fileDrop) : new List<object>();
            if (dataObjectCOM != null)
            {
                ClipboardDataObject.GetFileContentsFromDataObject(objList, new ClipboardDataObject(dataObjectCOM));
            }

            if (objList.Count() > 0)
            {
				foreach (var obj in objList)
				{
					string item = obj as string;
					var fileWrapper = obj as FileContentWrapper;
					if (fileWrapper != null)
					{
                        // The using block disposes each wrapper after its path has been read, and
                        // that includes the continue taken for folders.
                        using (var fileWrapperDispose = fileWrapper)
                        {
                            // A folder path is added once at most and skips the optional filter.
                            // The continue keeps it from also being handled as a file.
                            if (fileWrapper.CopiedFolderPath != null)
                            {
                                var folderPath = fileWrapper.CopiedFolderPath.OriginalPath;
                                if (!_validFileSystemObjects.Contains(folderPath))
                                {
                                    _validFileSystemObjects.Add(folderPath);
                                }
                                continue;
                            }
                            item = fileWrapper.SourceFilePath.OriginalPath;
                        }
					}
					// Files go through the filter when one is given, and there is no duplicate
					// check here. For example, the same path arriving through both FileDrop and
					// file contents is added twice.
					if (_additionalEvaluationAction != null)
					{
						if (_additionalEvaluationAction(item))
						{
							_validFileSystemObjects.Add(item);
						}
					}
					else
					{
						_validFileSystemObjects.Add(item);
					}
				}
            }
			// For example, if three files are dragged and the filter rejects all of them, Count is
			// 0 and IsAttached becomes false. If it was previously true, this raises Released.
			IsAttached = _validFileSystemObjects.Count > 0;
        }

        /// <summary>
        /// 完成拖拽
        /// </summary>
        /// <param name="dataObject">拖拽对象</param>
        public override void DropTarget(IDataObject dataObject)
        {
			// The command receives the paths collected during AttachHandler. The dataObject
			// argument is not read again here.
			_addAction.Execute(_validFileSystemObjects);
        }

        /// <summary>
        /// 释放拖拽
        /// </summary>
        public override void ReleaseHandler()
        {
			// Clearing comes before detaching, so handlers of Released already see an empty Paths.
			Reset();
			IsAttached = false;
        }

		/// <summary>
		/// 文件/文件夹路径集合
		/// </summary>
		public override IEnumerable<string> Paths
		{
			get
			{
				return _validFileSystemObjects;
			}
		}

		private void Reset()
		{
			_validFileSystemObjects.Clear();
		}

		private void OnValidItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            var notification = PropertyChanged;
			if (notification != null)
			{
				// Both names are raised once for each collection change. For example, attaching
				// two valid files after an earlier drag raises them three times: once for the
				// Clear and once for each Add.
				notification(this, new PropertyChangedEventArgs("Count"));
				notification(this, new PropertyChangedEventArgs("Paths"));
			}
		}
        #endregion
    }
}
