/*
 * Runs a bound ICommand when a key event on the control matches a key and modifier filter.
 * OnKeyEvent wraps the event in a KeyCommandParameter and passes it to the command's CanExecute,
 * which is expected to do the key matching. Execute then receives only the plain CommandParameter.
 * KeyDownBehavior and KeyUpBehavior hook OnKeyEvent to KeyDown and KeyUp. The base class itself
 * only publishes the attached control through the read-only Control property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.Common.Behaviors
{
	/// <summary>
	/// キー関連のイベントを実現するためのベースビヘイビアクラス
	/// </summary>
	public class KeyEventBehaviorBase : System.Windows.Interactivity.Behavior<Control>
	{
		/// <summary>
		/// 実行するコマンドのDependencyProperty
		/// </summary>
		public static DependencyProperty CommandProperty =
			DependencyProperty.Register("Command", typeof(ICommand), typeof(KeyEventBehaviorBase));

		/// <summary>
		/// Commandを実行する際のパラメータのDependencyProperty
		/// </summary>
		public static DependencyProperty CommandParameterProperty =
			DependencyProperty.Register("CommandParameter", typeof(object), typeof(KeyEventBehaviorBase));

		/// <summary>
		/// 対象のキーのDependencyProperty
		/// </summary>
		public static DependencyProperty KeyFilterProperty =
			DependencyProperty.Register("KeyFilter", typeof(Key), typeof(KeyEventBehaviorBase));

		/// <summary>
		/// 修飾キーのDependencyProperty
		/// </summary>
		public static DependencyProperty ModifierFilterProperty =
			DependencyProperty.Register("ModifierFilter", typeof(ModifierKeys), typeof(KeyEventBehaviorBase));

		/// <summary>
		/// 関連付けられたオブジェクトのDependencyPropertyKey
		/// </summary>
		private static readonly DependencyPropertyKey ControlPropertyKey =
			DependencyProperty.RegisterReadOnly("Control", typeof(Control), typeof(KeyEventBehaviorBase), new PropertyMetadata(null));

		/// <summary>
		/// キーイベント発生時に実行されるコマンド
		/// </summary>
		public ICommand Command
		{
			get
			{
				return (ICommand)GetValue(CommandProperty);
			}

			set
			{
				SetValue(CommandProperty, value);
			}
		}
		/// <summary>
		/// Commandを実行する際に渡されるパラメータ
		/// </summary>
		public object CommandParameter
		{
			get
			{
				return GetValue(CommandParameterProperty);
			}

			set
			{
				SetValue(CommandParameterProperty, value);
			}
		}

		/// <summary>
		/// 対象のキー
		/// </summary>
		public Key KeyFilter
		{
			get
			{
				return (Key)GetValue(KeyFilterProperty);
			}

			set
			{
				SetValue(KeyFilterProperty, value);
			}
		}

		/// <summary>
		/// 修飾キー
		/// </summary>
		public ModifierKeys ModifierFilter
		{
			get
			{
				return (ModifierKeys)GetValue(ModifierFilterProperty);
			}

			set
			{
				SetValue(ModifierFilterProperty, value);
			}
		}

		/// <summary>
		/// 関連付けられたオブジェクトを取得します
		/// </summary>
		public Control Control
		{
			get { return (Control)GetValue(ControlPropertyKey.DependencyProperty); }
			private set { SetValue(ControlPropertyKey, value); }
		}

		/// <summary>
		/// ビヘイビアがAssociatedObjectに接続されているときに呼び出されます
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			// Subclasses call this base first, so Control is already set when their key handler is
			// hooked.
			Control = AssociatedObject;
		}

		/// <summary>
		/// キーイベントが発生した際に実行されます
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">キーのデータを格納しているイベント データ</param>
		protected void OnKeyEvent(object sender, KeyEventArgs e)
		{
			if (Command != null)
			{
				// A new KeyCommandParameter is built for each event. KeyFilter and ModifierFilter
				// keep their type defaults, Key.None and ModifierKeys.None, unless they are set,
				// and the None modifier matches only when no modifier key is held.
				var kcp = new KeyCommandParameter(CommandParameter, KeyFilter, e, ModifierFilter);
				if (Command.CanExecute(kcp))
				{
					// Execute gets CommandParameter itself, not the wrapper, so the command's
					// Execute never sees the key data.
					Command.Execute(CommandParameter);
				}
			}
		}
	}

	/// <summary>
	/// キー押下イベントのためのビヘイビアクラス
	/// </summary>
	public class KeyDownBehavior : KeyEventBehaviorBase
	{
		/// <summary>
		/// ビヘイビアがAssociatedObjectに接続されているときに呼び出されます
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			// In KeyDown, the modifiers checked are the ones held while the key goes down.
			AssociatedObject.KeyDown += OnKeyEvent;
		}

		/// <summary>
		/// オーバーライドされた場合に、ビヘイビアがAssociatedObjectから切断されたときに実行されるロジックを実行します
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.KeyDown -= OnKeyEvent;
		}
	}

	/// <summary>
	/// キー操作完了イベントのためのビヘイビアクラス
	/// </summary>
	public class KeyUpBehavior : KeyEventBehaviorBase
	{
		/// <summary>
		/// ビヘイビアがAssociatedObjectに接続されているときに呼び出されます
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			// The modifiers are read when the key is released. With a Ctrl+S filter, releasing S
			// while Ctrl is still down matches. Releasing Ctrl first means the later KeyUp for S
			// sees no Ctrl and does not match.
			AssociatedObject.KeyUp += OnKeyEvent;
		}

		/// <summary>
		/// オーバーライドされた場合に、ビヘイビアがAssociatedObjectから切断されたときに実行されるロジックを実行します
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.KeyUp -= OnKeyEvent;
		}
	}
}
