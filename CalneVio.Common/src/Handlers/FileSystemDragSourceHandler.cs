/*
 * Acts as a file-system drag source. AttachHandler clears any previous drag source, marks the
 * handler attached and returns the data object built by the supplied provider. ReleaseHandler
 * clears the source and marks it detached. Every real change to DragSource raises PropertyChanged
 * for "DragSource", so bindings follow the reset that both calls perform.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.ComTypes;
using Torrora.Common.Utilities;
using CalneVio.Common.ViewModel.Helpers;

namespace CalneVio.Common.Handlers
{
    /// <summary>
    /// 文件系统拖拽的DragSourceHandler实现
    /// </summary>
    public class FileSystemDragSourceHandler
        : DragSourceHandlerBase, INotifyPropertyChanged
    {
        private Object _dragSource;
        private readonly SafeFileSystemFunc<IDataObject> _dataObjectProvider;
        
        /// <summary>
		/// 引发属性更改通知
		/// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
       
        #region Cnstructor
        /// <summary>
        /// 构造器。
        /// </summary>
        /// <param name="dataObjectProvider">提供数据返回接口。</param>
        public FileSystemDragSourceHandler(SafeFileSystemFunc<IDataObject> dataObjectProvider)
            : this(dataObjectProvider, null)
        {
        }

        /// <summary>
        /// 构造器。
        /// </summary>
        /// <param name="dataObjectProvider">提供数据返回接口。</param>
        /// <param name="dragEnabled">是否可以拖拽。</param>
        public FileSystemDragSourceHandler(SafeFileSystemFunc<IDataObject> dataObjectProvider, Func<bool> dragEnabled)
            : base(dragEnabled)
        {
            // The provider is checked once here so that AttachHandler can call Execute on it
            // without testing for null.
            Validate.ParamNotNull(dataObjectProvider, "dataObjectProvider");
            _dataObjectProvider = dataObjectProvider;
        }
        #endregion
       
        #region DragDrop
        /// <summary>
        /// 附加拖拽。
        /// </summary>
        /// <returns>返回事务对象。</returns>
        public override IDataObject AttachHandler()
        {
            // Clearing the source first means a source left over from an earlier drag never
            // carries into a new one. If the old source was non-null, the clear also raises a
            // change notification.
            Reset();
            
            IsAttached = true;
            // IsAttached is already true before the provider runs, so the handler stays attached
            // even if Execute fails.
            return _dataObjectProvider.Execute();
        }

        /// <summary>
        /// 释放拖拽。
        /// </summary>
        public override void ReleaseHandler()
        {
            Reset();   
            IsAttached = false;
        }
        
        /// <summary>
        /// 拖拽源
        /// </summary>
        public override object DragSource
        {
            get
            {
                return _dragSource;
            }

            set
            {
                // The comparison is by reference. Setting the same object again, or null over
                // null, raises no notification.
                if (_dragSource != value)
                {
                    _dragSource = value;
                    OnDragSourceChanged();
                }
            }
        }

        private void Reset()
        {
            DragSource = null;
        }

        private void OnDragSourceChanged()
        {
            var notification = PropertyChanged;
            if (notification != null)
            {
                notification(this, new PropertyChangedEventArgs("DragSource"));
            }
        }
        #endregion
    }
}
