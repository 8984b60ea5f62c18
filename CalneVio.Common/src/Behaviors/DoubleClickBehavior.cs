/*
 * Runs a bound ICommand when the attached control is double-clicked with the left button. The
 * behavior listens to MouseLeftButtonDown and reacts only to the second click of a sequence. It
 * passes CommandParameter to both CanExecute and Execute. On attach it also puts the control into
 * a read-only Control property, so bindings can reach it through the behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.Common.Behaviors
{
	/// <summary>
	/// ダブルクリック時のCommandの実行を実現するビヘイビアクラス
	/// </summary>
	public class DoubleClickBehavior : System.Windows.Interactivity.Behavior<Control>
	{
		/// <summary>
		/// 実行するコマンドのDependencyProperty
		/// </summary>
		public static DependencyProperty CommandProperty =
			DependencyProperty.Register("Command", typeof(ICommand), typeof(DoubleClickBehavior));

		/// <summary>
		/// Commandを実行する際のパラメータのDependencyProperty
		/// </summary>
		public static DependencyProperty CommandParameterProperty =
			DependencyProperty.Register("CommandParameter", typeof(object), typeof(DoubleClickBehavior));

		/// <summary>
		/// 関連付けられたオブジェクトのDependencyPropertyKey
		/// </summary>
		private static readonly DependencyPropertyKey ControlPropertyKey =
			DependencyProperty.RegisterReadOnly("Control", typeof(Control), typeof(DoubleClickBehavior), new PropertyMetadata(null));

		/// <summary>
		/// ダブルクリック時に実行されるコマンド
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
		/// 関連付けられたオブジェクトを取得します
		/// </summary>
		public Control Control
		{
			get { return (Control)GetValue(ControlPropertyKey.DependencyProperty); }
			// The setter goes through the private key, so outside code can read Control but cannot
			// set it.
			private set { SetValue(ControlPropertyKey, value); }
		}

		/// <summary>
		/// ビヘイビアがAssociatedObjectに接続されているときに呼び出されます
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			// Control is set before the mouse handler is hooked, so it already holds the control
			// when the first click arrives. OnDetaching does not reset it.
			Control = AssociatedObject;
			// The handler acts only when ClickCount is exactly 2. A third quick click reports 3
			// and is ignored. Nothing happens if Command is null or CanExecute returns false.
			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
		}

		/// <summary>
		/// オーバーライドされた場合に、ビヘイビアがAssociatedObjectから切断されたときに実行されるロジックを実行します
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
		}

		/// <summary>
		/// 左ボタンがクリックされた際に発生する処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">マウス ボタンのデータを格納しているイベント データ</param>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// クリック回数が2回の場合に、コマンドが実行できるならば、
			if (e.ClickCount == 2 && Command != null && Command.CanExecute(CommandParameter))
			{
				// コマンドを実行する
				Command.Execute(CommandParameter);
			}
		}
	}
}
