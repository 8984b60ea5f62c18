/*
 * Carries a key event together with the key and modifiers a command is filtered on. The command's
 * real parameter is carried as well. KeyEventBehaviorBase passes one of these to CanExecute, and
 * the static CanExecute helpers do the key match.
 */
using System.Windows.Input;

namespace CalneVio.Common.Behaviors
{
	/// <summary>
	/// キー関連のイベント発生時のCommandに渡すパラメータのクラス
	/// </summary>
	public class KeyCommandParameter
	{
		public KeyCommandParameter(object commandParameter, Key keyFilter, KeyEventArgs keyEventArgs, ModifierKeys modifierKey)
		{
			KeyFilter = keyFilter;
			KeyEventArgs = keyEventArgs;
			CommandParameter = commandParameter;
			ModifierKey = modifierKey;
		}

		/// <summary>
		/// 対象のキーを取得します。
		/// </summary>
		public Key KeyFilter
		{
			get;
			private set;
		}
		/// <summary>
		/// 修飾キーを取得します
		/// </summary>
		public ModifierKeys ModifierKey
		{
			get;
			private set;
		}

		/// <summary>
		/// 発行元のEventHandlerの引数を取得します。
		/// </summary>
		public KeyEventArgs KeyEventArgs
		{
			get;
			private set;
		}


		/// <summary>
		/// CommandがExecute可能か調べます。お手軽オーバーロードです。
		/// </summary>
		public static bool CanExecute(object keyCommandParameter)
		{
			return KeyCommandParameter.CanExecute(keyCommandParameter, false);
		}

		/// <summary>
		/// CommandがExecute可能か調べます。
		/// </summary>
		/// <param name="defaultValue">KeyCommandParameterでなかった場合に返す初期値</param>
		public static bool CanExecute(object parameter, bool defaultValue)
		{
			var kcp = parameter as KeyCommandParameter;

			if (kcp != null)
			{
				// The match needs the event's key to equal KeyFilter and the current
				// Keyboard.Modifiers to equal ModifierKey exactly. For a filter of S with Control,
				// pressing Ctrl+Shift+S gives false. The modifiers are read at call time, not
				// taken from the event.
				return kcp.KeyFilter == kcp.KeyEventArgs.Key && kcp.ModifierKey == Keyboard.Modifiers;
			}

			// Any other parameter type, including null, gets the caller's default. With the
			// one-argument overload, that default is false.
			return defaultValue;
		}

		/// <summary>
		/// Command実行時に渡されるパラメータ
		/// </summary>
		public object CommandParameter
		{
			get;
			private set;
		}
	}
}
