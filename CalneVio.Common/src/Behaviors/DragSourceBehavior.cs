/*
 * Starts an OLE drag from a WPF element and shows adorners while the drag runs. A left-button
 * press records the start point. A later mouse move starts the drag once the button is still held,
 * the handler allows it, and the move has reached the system drag distance. The handler supplies a
 * COM data object and the allowed effects. Adorners are then set up, and NativeMethods.DoDragDrop
 * is called with a DropSource. During the drag, DropSource raises ContinueDrag on each poll, and
 * that event moves the illustration to the cursor. When the call returns, the adorners are removed
 * and the handler is released.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Native;
using Torrora.Common.Utilities.Native.IO;
using CalneVio.Common.Adorners;
using CalneVio.Common.Handlers;

namespace CalneVio.Common.Behaviors
{
	/// <summary>
	/// ドラッグソースの動作を制御するビヘイビアクラス
	/// </summary>
	public class DragSourceBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>
	{
		/// <summary>
		/// ドラッグ中の表示に使用する描画要素のDependencyProperty
		/// </summary>
		public static readonly DependencyProperty DragVisualProperty =
			DependencyProperty.Register("DragVisual", typeof(object), typeof(DragSourceBehavior));

		/// <summary>
		/// ドラッグソースの制御を行うハンドラのインターフェースのDependencyProperty
		/// </summary>
		public static readonly DependencyProperty DragSourceHandlerProperty =
			DependencyProperty.Register("DragSourceHandler", typeof(IDragSourceHandler), typeof(DragSourceBehavior));

		// ドロップソースのオブジェクト
		private readonly DropSource _dropSource = new DropSource();

		// ドラッグ開始座標
		private Point _startPosition;
		// ドラックを行う際に使用するアドーナーオブジェクト
		private ContentAdorner _adorner;
		// ドロップ可能位置の表示に使用するアドーナーオブジェクト
		private ContentAdorner _dragIllustrationAdorner;
		// ドロップ可能位置の表示に使用する描画要素
		private FrameworkElement _dragIllustration;

		/// <summary>
		/// ドラッグソースの制御を行うハンドラのインターフェースを取得・設定します。
		/// </summary>
		public IDragSourceHandler DragSourceHandler
		{
			get { return (IDragSourceHandler)GetValue(DragSourceHandlerProperty); }
			set { SetValue(DragSourceHandlerProperty, value); }
		}

		/// <summary>
		/// ドラッグ中の表示に使用する描画要素を取得・設定します。
		/// </summary>
		public object DragVisual
		{
			get { return GetValue(DragVisualProperty); }
			set { SetValue(DragVisualProperty, value); }
		}

		/// <summary>
		/// ビヘイビアが関連付けられたコンポーネントにアタッチ(登録)した際に発生する処理
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
			AssociatedObject.MouseMove += OnMouseMove;

			// Each ContinueDrag raised by the shared DropSource moves the drop illustration to the
			// current cursor position.
			_dropSource.ContinueDrag += OnDragContinue;
		}

		/// <summary>
		/// オーバーライドされた場合に、ビヘイビアがAssociatedObjectから切断されたときに実行されるロジックを実行します
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			AssociatedObject.MouseMove -= OnMouseMove;

			_dropSource.ContinueDrag -= OnDragContinue;
		}

		/// <summary>
		/// 左ボタンがクリックされた際に発生する処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">マウス ボタンのデータを格納しているイベント データ</param>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// ドラッグ開始座標を保持
			_startPosition = e.GetPosition(AssociatedObject);
		}

		/// <summary>
		/// マウスが移動された際に発生する処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">マウス位置のデータを格納しているイベント データ</param>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			// A move is ignored unless the left button is held, a handler is set and its
			// DragEnabled is true. After that, the drag starts once either axis reaches the system
			// minimum. For example, with minimums of 4, a move of (3, 3) is ignored but a move of
			// (4, 0) starts the drag.
			if ((e.LeftButton != MouseButtonState.Pressed) || (DragSourceHandler == null) || !DragSourceHandler.DragEnabled) { return; }

			// 開始位置からマウスが移動した距離を算出
			Vector position = e.GetPosition(AssociatedObject) - _startPosition;

			// マウスが移動した距離が、水平・垂直方向の両方で規定値に達しない場合は、ドラッグ開始を許可しません
			if (Math.Abs(position.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(position.Y) < SystemParameters.MinimumVerticalDragDistance) { return; }

			// ドラッグする対象情報を格納するオブジェクトを生成
			System.Runtime.InteropServices.ComTypes.IDataObject dataObject = DragSourceHandler.AttachHandler();
			// A null data object means there is nothing to drag. The method returns before any
			// adorner is created and without calling ReleaseHandler.
			if (dataObject == null) { return; }

			// ドラック・アドーナーの準備を行う
			SetupDragAdorner();

			// Only COMException is caught here, so the adorner cleanup and ReleaseHandler below
			// still run after that kind of failure.
			try
			{
				// Cleanup follows this call directly, so the adorners exist only while the call
				// runs. The handler's DragDropEffects are passed on as a plain int.
				NativeMethods.DoDragDrop(dataObject, _dropSource, (int)DragSourceHandler.DragDropEffects, new int[1]);
			}
			catch (COMException)
			{
				// COMExceptionの場合は、ドロップターゲットの準備エラーだと思われるので無視
			}

			// アドーナーの後処理
			ClearAdorner();

			// This pairs with the earlier AttachHandler. It runs after the drag ends, whether it
			// ended in a drop, a cancel or a caught COMException.
			DragSourceHandler.ReleaseHandler();
		}

		/// <summary>
		/// ドラッグ継続時に発生する処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">イベントデータを格納しているイベントデータ</param>
		private void OnDragContinue(object sender, EventArgs e)
		{
			// ドロップ可能位置の表示を更新
			UpdateDropIllustrationPosition();
		}

		/// <summary>
		/// ドラッグ操作の際に、AdornerLayerに配置する画像などの描画要素を、アドーナー層に登録します
		/// </summary>
		private void SetupDragAdorner()
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(AssociatedObject);
			// Without an adorner layer or a DragVisual, no adorner is shown, and that includes the
			// drop illustration.
			if ((layer == null) || (DragVisual == null)) { return; }

			// ドラッグビジュアルオブジェクトを作成する
			if (_adorner == null)
			{
				// _adorner is created once and reused for later drags. It keeps the DragVisual it
				// was given on its first creation.
				_adorner = new ContentAdorner(AssociatedObject, DragVisual);
				_adorner.IsHitTestVisible = false;
			}

			Adorner[] adorners = layer.GetAdorners(AssociatedObject);

			// The layer is checked before adding so that a reused _adorner is never added twice.
			if ((adorners == null || (adorners.Contains(_adorner) == false)))
			{
				layer.Add(_adorner);
			}

			// ドロップ許可アイコンを取得
			if (DragSourceHandler != null)
			{
				// ドロップイラストを作成
				_dragIllustration = DragSourceHandler.DragIllustration;
				// A new illustration adorner is built on every drag. It wraps the handler's
				// element in a Canvas so that Canvas.SetLeft and SetTop can position it.
				if (_dragIllustration != null)
				{
					var canvas = new Canvas();
					_dragIllustrationAdorner = new ContentAdorner(AssociatedObject, canvas);
					_dragIllustrationAdorner.IsHitTestVisible = false;

					canvas.Children.Add(_dragIllustration);
					layer.Add(_dragIllustrationAdorner);

					// ドロップ可能位置の表示を更新
					UpdateDropIllustrationPosition();
				}
			}
		}

		/// <summary>
		/// ドラッグ操作の際に、AdornerLayerに登録していた画像などの描画要素を消去します。
		/// </summary>
		private void ClearAdorner()
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(AssociatedObject);

			// Cleanup returns early when no drag adorner exists, which happens when DragVisual was
			// null. In that case the illustration adorner is not removed here either.
			if ((layer == null) || (_adorner == null)) { return; }

			if (_dragIllustrationAdorner != null)
			{
				var canvas = _dragIllustrationAdorner.ContentControl.Content as Canvas;
				if (canvas != null)
				{
					// Clearing the canvas detaches the handler's illustration element. The element
					// can then be placed into a new canvas on the next drag.
					canvas.Children.Clear();
				}

				// ドロップ可能アイコンを消す
				layer.Remove(_dragIllustrationAdorner);
			}

			// ドラックビジュアルを消す
			layer.Remove(_adorner);

			// Nulling these stops UpdateDropIllustrationPosition from moving anything. _adorner is
			// kept for reuse.
			_dragIllustrationAdorner = null;
			_dragIllustration = null;
		}

		/// <summary>
		/// ドロップ可能位置の表示を更新を行います。
		/// </summary>
		private void UpdateDropIllustrationPosition()
		{
			if ((_dragIllustration == null) || (_adorner == null)) { return; }

			var point = new Win32Point();
			// GetCursorPos gives screen pixels, so PointFromScreen is needed to turn them into the
			// adorner's own coordinates.
			NativeMethods.GetCursorPos(ref point);

			// スクリーン座標をアドーナースコープの座標に変換
			Point localPoint = _dragIllustrationAdorner.ContentControl.PointFromScreen(new Point(point.X, point.Y));

			// ドロップ可能位置を描画するイラスト座標をマウスに併せて移動
			Canvas.SetLeft(_dragIllustration, localPoint.X - _dragIllustration.ActualWidth / 2);
			// The illustration is centred on the cursor. With the cursor at local (100, 50) and a
			// 20 x 10 illustration, Left becomes 90 and Top becomes 45.
			Canvas.SetTop(_dragIllustration, localPoint.Y - _dragIllustration.ActualHeight / 2);
		}
	}

	/// <summary>
	/// ドラッグ制御を行うクラス
	/// </summary>
	public class DropSource : NativeMethods.IDropSource
	{
		// ドロップ操作を継続する(S_OK)
		private const int DragDropContinue = 0;
		// ドロップ終了(DRAGDROP_S_DROP)
		private const int DragDropSucceeded = 0x40100;
		// ドロップ操作のキャンセル(DRAGDROP_S_CANCEL)
		private const int DragDropCanceled = 0x40101;
		// 既定のマウスポインタを使用(DRAGDROP_S_USEDEFAULTCURSORS)
		private const int DragDropUseDefaultCursors = 0x40102;

		/// <summary>
		/// ドラッグ動作を継続する際に発生する処理
		/// </summary>
		public EventHandler ContinueDrag;

		/// <summary>
		/// ドロッグ処理が行われた時にドロップ操作を続けるかを判断
		/// </summary>
		/// <param name="fEscapePressed">前回の呼び出し以降でエスケープキーが押されたかどうかを示す値。</param>
		/// <param name="grfKeyState">現在のキー状態。</param>
		/// <returns>継続する場合、S_OK;エスケープキーが押された場合、DRAGDROP_S_CANCEL;左ボタンが離された場合、DRAGDROP_S_DROP</returns>
		public int QueryContinueDrag(int fEscapePressed, uint grfKeyState)
		{
			// Escape is checked first, so pressing Escape cancels the drag even while the left
			// button is still held. If the left button has been released, the result is a drop.
			// Only while the drag continues is ContinueDrag raised.
			bool isEscapePressed = fEscapePressed != 0;

			// Casting MK to DragDropKeyStates to solve keystates not being reported properly
			DragDropKeyStates keystates = (DragDropKeyStates)grfKeyState;

			// ESCキーがあれば.
			if (isEscapePressed)
			{
				// ドロップオペレーションのキャンセル
				return DragDropCanceled;
			}

			// 左クリックがなければ.
			if ((keystates & DragDropKeyStates.LeftMouseButton) == DragDropKeyStates.None)
			{
				// ドロップ終了（データをドロップターゲットに渡す）
				return DragDropSucceeded;
			}

			// ドラッグ動作の継続処理を通知
			Eventer.Raise(this, ContinueDrag);

			// ドロップ操作を継続する
			return DragDropContinue;
		}

		/// <summary>
		/// 現在のマウスポインタを更新します。
		/// </summary>
		/// <param name="dwEffect">実行中の操作を示す DROPEFFECT 値。</param>
		/// <returns>既定のマウスポインタの表示を使用する必要があることを示す DRAGDROP_S_USEDEFAULTCURSORS</returns>
		public int GiveFeedback(uint dwEffect)
		{
			// ドラック・アンド・ドロップ・オペレーションをシステムに任せて、
			// カーソルを既定状態のまま、何もしません。
			return DragDropUseDefaultCursors;
		}
	}
}
