/*
 * Lets a WPF element accept drops handled by an IDropTargetHandler and shows adorners while a drag
 * is over it. DragEnter and DragOver both start the drop on first contact. Starting means setting
 * the handler's effects, attaching the handler to the data and, if that succeeds, adding adorners.
 * DragOver then keeps the effects up to date and moves the illustration to the cursor. DragLeave
 * releases the handler and clears the adorners, unless the leave only moved onto a child while a
 * single button is held. Drop clears the adorners and passes the data to the handler later,
 * through the Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Torrora.Common.Utilities.Native;
using Torrora.Common.Utilities.Native.IO;
using CalneVio.Common.Adorners;
using CalneVio.Common.Handlers;
using Point = System.Windows.Point;

namespace CalneVio.Common.Behaviors
{
	/// <summary>
	/// ドロップターゲットの動作を制御するビヘイビアクラス
	/// </summary>
	public class DropTargetBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>
	{
		/// <summary>
		/// ドロップ操作を制御するハンドラオブジェクトのプロパティ
		/// </summary>
		public static readonly DependencyProperty DropTargetHandlerProperty =
			DependencyProperty.Register("DropTargetHandler", typeof(IDropTargetHandler), typeof(DropTargetBehavior));

		/// <summary>
		/// ドロップ操作が行なわれた際に表示する描画要素のプロパティ
		/// </summary>
		public static readonly DependencyProperty DropVisualProperty =
			DependencyProperty.Register("DropVisual", typeof(object), typeof(DropTargetBehavior));

		// ドロップを行う際に使用するアドーナーオブジェクト
		private ContentAdorner _adorner;
		// ドロップが行われた際の表示に使用するアドーナーオブジェクト
		private ContentAdorner _dropIllustrationAdorner;
		// ドロップが行われた際に表示する描画要素
		private FrameworkElement _dropIllustration;

		/// <summary>
		/// ドロップ操作を制御するハンドラオブジェクトを取得・設定します。
		/// </summary>
		public IDropTargetHandler DropTargetHandler
		{
			get { return (IDropTargetHandler)GetValue(DropTargetHandlerProperty); }
			set { SetValue(DropTargetHandlerProperty, value); }
		}

		/// <summary>
		/// ドロップ操作が行なわれた際に表示する描画要素を取得・設定します。
		/// </summary>
		public object DropVisual
		{
			get { return GetValue(DropVisualProperty); }
			set { SetValue(DropVisualProperty, value); }
		}

 		/// <summary>
		/// ビヘイビアが関連付けられたコンポーネントにアタッチ(登録)した際に発生する処理
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			// WPF raises the drag events below only on elements that have AllowDrop set to true.
			AssociatedObject.AllowDrop = true;
			AssociatedObject.DragEnter += OnDragEnter;
			AssociatedObject.DragOver += OnDragOver;
			AssociatedObject.DragLeave += OnDragLeave;
			AssociatedObject.Drop += OnDrop;
		}

		/// <summary>
		/// オーバーライドされた場合に、ビヘイビアがAssociatedObjectから切断されたときに実行されるロジックを実行します
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.DragEnter -= OnDragEnter;
			AssociatedObject.DragOver -= OnDragOver;
			AssociatedObject.DragLeave -= OnDragLeave;
			AssociatedObject.Drop -= OnDrop;
		}

		/// <summary>
		/// ドロップ領域内にマウスが入った際の処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">ドラッグ イベント中にコンテンツを格納しているドラッグイベント データ</param>
		private void OnDragEnter(object sender, DragEventArgs e)
		{
			// Both DragEnter and DragOver start the drop through InitializeDropIfNecessary. A drag
			// that enters before the handler is ready can therefore still attach on a later move.
			InitializeDropIfNecessary(e);
		}

		/// <summary>
		/// ドロップ操作が未初期化だった場合に、初期化を行います。
		///  必要に応じて、ドロップ操作を開始します
		/// </summary>
		/// <param name="e">ドラッグ イベント中にコンテンツを格納しているドラッグイベント データ</param>
		private void InitializeDropIfNecessary(DragEventArgs e)
		{
			// This runs only while a handler exists and is not yet attached. After it attaches,
			// later calls do nothing, so AttachHandler runs once per entry.
			if ((DropTargetHandler != null) && !DropTargetHandler.IsAttached)
			{
				e.Effects = DropTargetHandler.DropEffects;
				e.Handled = true;

				// The handler is attached to the data only when it allows some effect. The handler
				// then reports through IsAttached whether it accepted the data.
				if (e.Effects != DragDropEffects.None)
				{
					// ドラッグの中にあるオブジェクトを取得する
					DropTargetHandler.AttachHandler(e.Data);
				}

				if (DropTargetHandler.IsAttached)
				{
					// ドロップ・アドーナーの準備を行う
					SetDropAdorner();
					return;
				}

				// If the handler did not attach, the effects are forced to None so that the drop
				// is refused.
				e.Effects = DragDropEffects.None;
			}
		}

		/// <summary>
		/// ドロップ操作領域中にマウスが移動した際の処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">ドロップ中にコンテンツを格納しているドラッグイベント データ</param>
		private void OnDragOver(object sender, DragEventArgs e)
		{
			InitializeDropIfNecessary(e);

			// The effects are read again on every move, so the handler can change what it allows
			// while the cursor moves. The illustration moves only while some effect is allowed.
			if ((DropTargetHandler != null) && (DropTargetHandler.IsAttached))
			{
				e.Effects = DropTargetHandler.DropEffects;
				e.Handled = true;

				if (e.Effects != DragDropEffects.None)
				{
					// ドロップ可能位置の表示を更新
					UpdateDropIllustrationPosition();
				}
			}
		}

		/// <summary>
		/// ドロップ操作領域中からマウスが外部に移動した際の処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">ドラッグ イベント中にコンテンツを格納しているドラッグイベント データ</param>
		private void OnDragLeave(object sender, DragEventArgs e)
		{
			// The leave is ignored only when the cursor is over a child and exactly one mouse
			// button is held with no modifier. For example, Left plus Ctrl does not equal
			// LeftMouseButton, so that leave is processed.
			if (GetIsMouseOverChildElement() && ((e.KeyStates == DragDropKeyStates.LeftMouseButton) || (e.KeyStates == DragDropKeyStates.RightMouseButton) || (e.KeyStates == DragDropKeyStates.MiddleMouseButton)))
			{
				return;
			}

			if (DropTargetHandler != null)
			{
				// The handler is released before the adorners are cleared. The next DragEnter can
				// then attach it again.
				DropTargetHandler.ReleaseHandler();
			}

			ClearAdorner();
		}

		/// <summary>
		/// ドロップ操作領域中にマウスカーソルがあるかどうかを取得します。
		/// </summary>
		/// <returns>ドロップ操作領域中にマウスカーソルがあるかどうか</returns>
		private bool GetIsMouseOverChildElement()
		{
			// The test collects every visual in the element's subtree that lies under the cursor.
			// It returns true when at least two are hit.
			var hitResults = new System.Collections.Generic.List<DependencyObject>();
			// The point is taken in the element's own coordinates, which is what the hit test expects.
			Point pos = AssociatedObject.PointFromScreen(GetMouseScreenPosition());

			VisualTreeHelper.HitTest(
				AssociatedObject,
				null,
				result =>
				{
					hitResults.Add(result.VisualHit);
					return HitTestResultBehavior.Continue;
				},
				new PointHitTestParameters(pos));

			return hitResults.Count > 1;
		}

		/// <summary>
		/// ドロップ操作が行われた際に発生する処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">ドロップ中にコンテンツを格納しているドラッグイベント データ</param>
		private void OnDrop(object sender, DragEventArgs e)
		{
			// The adorners are cleared at once, but the handler's DropTarget runs later. The
			// DropEffects check inside that later call is made at that time, not at the moment of
			// the drop.
			ClearAdorner();

			// ドロップターゲット通知の中に、コントロールにアクセスする処理が発生するので、
			// 一旦現在処理を終了して後から通知する
			Dispatcher.BeginInvoke((Action)(() =>
			{
				// ドロップを検知したら、ドロップ動作を許可しているかを検証
				if ((DropTargetHandler != null) && (DropTargetHandler.DropEffects != DragDropEffects.None))
				{
					// The handler is read once into a local, so DropTarget and ReleaseHandler both
					// act on the same instance. ReleaseHandler is skipped when the data is null.
					IDropTargetHandler handler = DropTargetHandler;

					// ついでに、読み込む対象がない状態であれば何もしない
					IDataObject data = e.Data;

					if (data != null)
					{
						// 実際のドロップの処理を通知する
						handler.DropTarget(data);
						handler.ReleaseHandler();
					}
				}
			}));
		}

		/// <summary>
		/// ドロップ操作が行われた際のために、AdornerLayerに配置する画像などの描画要素を、アドーナー層に登録します
		/// </summary>
		private void SetDropAdorner()
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(AssociatedObject);
			if ((layer == null) || (DropVisual == null) || !DropTargetHandler.IsAdornerRequired) { return; }

			//　ドロップ操作のためのアドーナーを作成する
			if (_adorner == null)
			{
				// The adorner is created and added only when none exists. ClearAdorner nulls it,
				// so each new entry gets a new adorner.
				_adorner = new ContentAdorner(AssociatedObject, DropVisual);
				_adorner.IsHitTestVisible = false;

				layer.Add(_adorner);
			}

			// ドロップイラストを作成
			if (_dropIllustrationAdorner == null)
			{
				if (DropTargetHandler != null)
				{
					_dropIllustration = DropTargetHandler.DropIllustration;
					if (_dropIllustration != null)
					{
						// The illustration is wrapped in a Canvas so that Canvas.SetLeft and
						// SetTop in UpdateDropIllustrationPosition can place it.
						var canvas = new Canvas();
						_dropIllustrationAdorner = new ContentAdorner(AssociatedObject, canvas);
						_dropIllustrationAdorner.IsHitTestVisible = false;

						canvas.Children.Add(_dropIllustration);
						layer.Add(_dropIllustrationAdorner);

						// ドロップ可能位置の表示を更新
						UpdateDropIllustrationPosition();
					}
				}
			}
		}

		/// <summary>
		/// ドロップ操作が行われた際のために、AdornerLayerに登録していた画像などの描画要素を消去します。
		/// </summary>
		private void ClearAdorner()
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(AssociatedObject);

			Canvas canvas = GetAdornerCanvas();
			if (canvas != null)
			{
				// The canvas is emptied first so that the handler's illustration element is
				// detached and can be shown again on a later drag.
				canvas.Children.Clear();
			}

			if (layer != null)
			{
				if (_adorner != null)
				{
					// 画像データの参照を消去
					layer.Remove(_adorner);
					// Setting Content to null after removal detaches DropVisual from this
					// ContentControl. The next ContentAdorner can then take the same object as its
					// content.
					_adorner.ContentControl.Content = null;
				}

				if (_dropIllustrationAdorner != null)
				{
					// ドロップイラストを消す
					layer.Remove(_dropIllustrationAdorner);
				}
			}

			// All three fields are reset even when no adorner layer was found. The next drag entry
			// then always builds its adorners again.
			_adorner = null;
			_dropIllustrationAdorner = null;
			_dropIllustration = null;
		}

		/// <summary>
		/// ドロップイラストの表示に使用するアドーナーキャンバスを取得します。
		/// </summary>
		/// <returns>ドロップイラストの表示に使用するアドーナーキャンバス</returns>
		private Canvas GetAdornerCanvas()
		{
			return (_dropIllustrationAdorner == null) ? null : (_dropIllustrationAdorner.ContentControl.Content as Canvas);
		}

		/// <summary>
		/// ドロップ可能位置の表示を更新を行います。
		/// </summary>
		private void UpdateDropIllustrationPosition()
		{
			// Nothing is moved unless both adorners exist and the handler still asks for adorners.
			if ((_dropIllustration == null) || (_adorner == null) || !DropTargetHandler.IsAdornerRequired) { return; }

			// スクリーン座標をもとに、ドロップ可能位置を決める
			Point point = GetMouseScreenPosition();

			// スクリーン座標をアドーナースコープの座標に変換
			Point localPoint = _dropIllustrationAdorner.ContentControl.PointFromScreen(point);

			// The illustration is centred on the cursor. With local (40, 30) and a 16 x 16
			// element, it is placed at (32, 22).
			Canvas.SetLeft(_dropIllustration, localPoint.X - _dropIllustration.ActualWidth / 2);
			Canvas.SetTop(_dropIllustration, localPoint.Y - _dropIllustration.ActualHeight / 2);
		}

		/// <summary>
		/// スクリーン座標中のマウス座標を取得します。
		/// </summary>
		/// <returns>スクリーン座標中のマウス座標</returns>
		private Point GetMouseScreenPosition()
		{
			var point = new Win32Point();
			NativeMethods.GetCursorPos(ref point);

			// The integer screen-pixel coordinates from GetCursorPos are wrapped in a WPF Point
			// for the PointFromScreen and hit-test calls.
			return new Point(point.X, point.Y);
		}
	}
}
