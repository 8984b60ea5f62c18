/*
 * Provides the shared base for drop targets: it stores two optional callbacks, one that supplies
 * the drag-drop effect and one that says whether an adorner is needed, and it exposes an
 * IsAttached dependency property. Subclasses implement AttachHandler, ReleaseHandler, DropTarget
 * and Paths, and they report their state by setting IsAttached. WPF calls OnAttachedChanged only
 * when the effective value of IsAttached actually changes. That callback then raises Attached when
 * the value becomes true and Released when it becomes false, so repeating the same value raises
 * nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.Generic;

namespace CalneVio.Common.Handlers
{
    public abstract class DropTargetHandlerBase
        : DependencyObject, IDropTargetHandler
    {
        /// <summary>
        /// DropIllustration依赖属性声明。
        /// </summary>
        public static readonly DependencyProperty DropIllustrationProperty = DependencyProperty.Register(
            "DropIllustration", typeof(FrameworkElement), typeof(DropTargetHandlerBase));

        /// <summary>
        /// IsAttached依赖属性声明。
        /// </summary>
        public static readonly DependencyProperty IsAttachedProperty = DependencyProperty.Register(
            "IsAttached", typeof(bool), typeof(DropTargetHandlerBase),
            new PropertyMetadata(false, OnAttachedChanged));

        /// <summary>
        /// Backing delegate for the Attached event. OnAttachedChanged invokes it directly rather
        /// than through a protected raise method.
        /// </summary>
        private EventHandler _attached;
        private EventHandler _released;
		/// <summary>
		/// Protected so subclasses can read it. While it is null, DropEffects reports
		/// DragDropEffects.None.
		/// </summary>
		protected Func<DragDropEffects> _getDropEffects;
		private Func<bool> _getAdornerRequired;

		#region Constructors

		/// <summary>
        /// Constructor
        /// </summary>
        public DropTargetHandlerBase()
            : this(null, null)
        {
            
        }

		/// <summary>
		/// Constructor
		/// </summary>
		public DropTargetHandlerBase(Func<DragDropEffects> getDropEffects)
			: this(getDropEffects, null)
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="getAdornerRequired">获取是否需要装饰界面（也即拖拽文件附加信息）</param>
		public DropTargetHandlerBase(Func<bool> getAdornerRequired)
			: this(null, getAdornerRequired)
        {
			_getAdornerRequired = getAdornerRequired;
        }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="getAdornerRequired">获取是否需要装饰界面（也即拖拽文件附加信息）</param>
		public DropTargetHandlerBase(Func<DragDropEffects> getDropEffects, Func<bool> getAdornerRequired)
        {
			_getDropEffects = getDropEffects;
			_getAdornerRequired = getAdornerRequired;
        }
        #endregion
        #region DependencyProperty

        /// <summary>
        /// 拖拽附加窗体
        /// </summary>
        public FrameworkElement DropIllustration
        {
            get
            {
                return GetValue(DropIllustrationProperty) as FrameworkElement;
            }
            set
            {
                SetValue(DropIllustrationProperty, value);
            }
        }

        /// <summary>
        /// 拖拽已经附加
        /// </summary>
        public bool IsAttached
        {
            get { return (bool)GetValue(IsAttachedProperty); }
            set { SetValue(IsAttachedProperty, value); }
        }

		/// <summary>
		/// 拖拽效果
		/// </summary>
		public DragDropEffects DropEffects
		{
			get
			{
				// With no callback, the target offers no effect. The callback is called again on
				// every read, so its answer can change during a drag.
				if (_getDropEffects == null)
				{
					return DragDropEffects.None;
				}
				return _getDropEffects();
			}
		}

		/// <summary>
		/// 需要装饰界面
		/// </summary>
		public bool IsAdornerRequired
		{
			get
			{
				// A missing callback defaults to true, so an adorner is shown unless a callback
				// explicitly says otherwise.
				if (_getAdornerRequired == null)
				{
					return true;
				}
				return _getAdornerRequired();
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// 附加拖拽
		/// </summary>
		/// <param name="dataObject"></param>
		public abstract void AttachHandler(IDataObject dataObject);

		/// <summary>
		/// 释放拖拽
		/// </summary>
		public abstract void ReleaseHandler();

		/// <summary>
		/// 完成拖拽
		/// </summary>
		/// <param name="dataObject">拖拽对象</param>
		public abstract void DropTarget(IDataObject dataObject);

		/// <summary>
		/// 文件/文件夹路径集合
		/// </summary>
		public abstract IEnumerable<string> Paths
		{
			get;
		}

        /// <summary>
        /// Runs as the PropertyChangedCallback of IsAttachedProperty. If d is not a
        /// DropTargetHandlerBase, the change is ignored.
        /// </summary>
        public static void OnAttachedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var handler = d as DropTargetHandlerBase;
            if (handler == null)
            {
                return;
            }

            bool attached = (bool)e.NewValue;
            if (attached)
            {
                // The delegate is copied to a local before the null check, so a concurrent
                // unsubscribe cannot clear it between the check and the call.
                var eventHandler = handler._attached;
                if (eventHandler != null)
                {
                    eventHandler(handler, EventArgs.Empty);
                }
            }
            else
            {
                var eventHandler = handler._released;
                if (eventHandler != null)
                {
                    eventHandler(handler, EventArgs.Empty);
                }
            }
        }

        #region Event

        public event EventHandler Attached
        {
            // Synchronized on an instance accessor takes a lock on this instance, which serialises
            // subscribe and unsubscribe against each other.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _attached += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _attached -= value;
            }
        }

        public event EventHandler Released
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _released += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _released -= value;
            }
        }
		#endregion
		#endregion
	}
}
