using System.Windows;
using System.Windows.Controls;
using Torrora.Common.Utilities;

namespace CalneVio.Common.Behaviors
{
	/// <summary>
	/// ItemsControlのサイズ変更に応じて、表示要素を切り替えるビヘイビアクラス
	/// </summary>
	public class ItemsControlSizeTemplateBehavior : System.Windows.Interactivity.Behavior<ItemsControl>
	{
		/// <summary>
		/// Changing Templates selects again at once, using the control's current actual size.
		/// </summary>
		public static readonly DependencyProperty TemplatesProperty
			= DependencyProperty.Register("Templates", typeof(SizeDataTemplateCollection), typeof(ItemsControlSizeTemplateBehavior), new FrameworkPropertyMetadata(null, OnTemplatesChanged));

		public SizeDataTemplateCollection Templates
		{
			get { return (SizeDataTemplateCollection)GetValue(TemplatesProperty); }
			set { SetValue(TemplatesProperty, value); }
		}

		/// <summary>
		/// ビヘイビアが関連付けられたコンポーネントにアタッチ(登録)した際に発生する処理
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			if (AssociatedObject != null)
			{
				// Selection otherwise runs only when the size changes, using the new size.
				AssociatedObject.SizeChanged += OnSizeChanged;
			}
		}

		/// <summary>
		/// オーバーライドされた場合に、ビヘイビアがAssociatedObjectから切断されたときに実行されるロジックを実行します
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			if (AssociatedObject != null)
			{
				AssociatedObject.SizeChanged -= OnSizeChanged;
			}
		}

		/// <summary>
		/// 連付けられたコンポーネントのサイズが変更された際に発生する処理
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト</param>
		/// <param name="e">サイズ-変更データを格納しているイベントデータ</param>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateTemplate(e.NewSize);
		}

		/// <summary>
		/// Templates プロパティの値を変更した際に発生する処理
		/// </summary>
		/// <param name="d">プロパティ変更された依存関係オブジェクト</param>
		/// <param name="e">プロパティ変更のイベントデータ</param>
		private static void OnTemplatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var behavior = d as ItemsControlSizeTemplateBehavior;
			if (behavior != null)
			{
				behavior.UpdateTemplate();
			}
		}

		/// <summary>
		/// テンプレートを更新します
		/// </summary>
		private void UpdateTemplate()
		{
			if (AssociatedObject == null) { return; }

			// Before the first layout both sizes are 0, so only a template whose minimums allow 0
			// matches.
			UpdateTemplate(new Size(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight));
		}

		/// <summary>
		/// 指定した大きさに応じてテンプレートを更新します
		/// </summary>
		/// <param name="size">適応するサイズ</param>
		private void UpdateTemplate(Size size)
		{
			SizeDataTemplateCollection sizeTemplates = Templates;
			if (sizeTemplates == null) { return; }

			// The first matching entry in collection order wins, so order decides which
			// overlapping range applies. If nothing matches, ItemTemplate is left unchanged.
			foreach (var sizeTemplate in sizeTemplates)
			{
				if (sizeTemplate.IsSelectable(size))
				{
					// 今と同じテンプレートなら何もしない
					if (AssociatedObject.ItemTemplate == sizeTemplate.Template)
					{
						// The same template is already set, so layout is skipped.
						break;
					}

					// ItemTemplateを差し替える
					AssociatedObject.ItemTemplate = sizeTemplate.Template;

					// 一応レイアウトを更新するようにしておく
					AssociatedObject.InvalidateMeasure();
					// Layout is requested again after the swap. The parent arranges the control
					// in its own slot.
					AssociatedObject.InvalidateArrange();

					break;
				}
			}
		}
	}

	/// <summary>
	/// サイズ別に使用するDataTemplateを定義するクラス
	/// </summary>
	public class SizeDataTemplate
	{
		/// <summary>
		/// インスタンスの初期化を行います。
		/// </summary>
		public SizeDataTemplate()
		{
			// 最大幅・最大高さは既定で無限大（制限なし）とする（XAMLからの初期化時に値が上書きされる）
			MaxWidth = double.PositiveInfinity;
			// Mins default to 0, so an entry that sets only Template matches any size.
			MaxHeight = double.PositiveInfinity;
		}

		/// <summary>
		/// 使用するテンプレートを取得・設定します。
		/// </summary>
		public DataTemplate Template
		{
			get; set;
		}

		/// <summary>
		/// 最小幅を取得・設定します。
		/// </summary>
		public double MinWidth
		{
			get; set;
		}

		/// <summary>
		/// 最大幅を取得・設定します。
		/// </summary>
		public double MaxWidth
		{
			get; set;
		}

		/// <summary>
		/// 最小高さを取得・設定します。
		/// </summary>
		public double MinHeight
		{
			get; set;
		}

		/// <summary>
		/// 最大高さを取得・設定します。
		/// </summary>
		public double MaxHeight
		{
			get; set;
		}

		/// <summary>
		/// 選択可能性を判定する（指定のサイズにマッチするかどうかを判定する）
		/// </summary>
		/// <param name="size">判定に使用するサイズ</param>
		/// <returns>選択可能であるかどうか</returns>
		public bool IsSelectable(Size size)
		{
			// All four bounds must hold together. With MinWidth 200 and MaxWidth 400, width 300
			// matches and width 500 does not.
			return (DoubleUtilities.LessThanOrClose(MinWidth, size.Width))
				&& (DoubleUtilities.GreaterThanOrClose(MaxWidth, size.Width))
				&& (DoubleUtilities.LessThanOrClose(MinHeight, size.Height))
				&& (DoubleUtilities.GreaterThanOrClose(MaxHeight, size.Height));
		}
	}

	/// <summary>
	/// サイズ別テンプレートのコレクションクラス
	/// </summary>
	public class SizeDataTemplateCollection : System.Collections.ObjectModel.Collection<SizeDataTemplate>
	{
	}
}
