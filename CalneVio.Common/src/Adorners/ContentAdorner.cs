using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalneVio.Common.Adorners
{
	/// <summary>
	/// ドラッグ・ドロップアドーナーに表示する描画要素を管理するクラスです。
	/// </summary>
	public class ContentAdorner : Adorner
	{
		// アドーナーの子要素のコレクション
		private VisualCollection _visualCollection;

		/// <summary>
		/// <see cref="CalneVio.Common.Adorners.ContentAdorner"/> クラスの新しいインスタンスを生成します。
		/// </summary>
		/// <param name="adornedElement"><see cref="CalneVio.Common.Adorners.ContentAdorner"/> を生成する対象の UIElement</param>
		/// <param name="content"><see cref="CalneVio.Common.Adorners.ContentAdorner"/> の描画に使用する描画要素</param>
		public ContentAdorner(UIElement adornedElement, object content)
			: base(adornedElement)
		{
			ContentControl = new ContentControl();
			ContentControl.Content = content;
			// Builds the template's visual tree now, so the content is ready before the adorner is
			// first rendered.
			ContentControl.ApplyTemplate();

			// The VisualCollection makes the ContentControl a visual child of this adorner.
			// VisualChildrenCount and GetVisualChild expose it, and without them it would not be
			// rendered.
			_visualCollection = new VisualCollection(this);
			_visualCollection.Add(ContentControl);
		}

		/// <summary>
		/// ドラッグ・アドーナーに表示される <see cref="System.Windows.Controls.ContentControl"/> を取得します。
		/// </summary>
		public ContentControl ContentControl
		{
			get;
			private set;
		}

		/// <summary>
		/// 要素ツリー内でこの集合の子の数を取得します。
		/// </summary>
		protected override int VisualChildrenCount
		{
			get { return _visualCollection.Count; }
		}

		/// <summary>
		/// 指定したインデックス値で、VisualCollection オブジェクトの子を返します。
		/// </summary>
		/// <param name="index">子要素を取得するためのインデックス値。</param>
		/// <returns>指定したインデックスを持つ子。通常、これは視覚オブジェクトにキャストされます。</returns>
		protected override Visual GetVisualChild(int index)
		{
			return _visualCollection[index];
		}

		/// <summary>
		/// このアドーナーの子要素を、指定された最終サイズに配置します。
		/// </summary>
		/// <param name="finalSize">親要素がオブジェクト上で配置して子要素用に使用するサイズ。</param>
		/// <returns>オブジェクトが実際に使用するサイズ。</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// The child is always placed at the adorned element's top-left corner and sized from
			// this adorner's DesiredSize, not from finalSize.
			ContentControl.Arrange(new Rect(0, 0, DesiredSize.Width, DesiredSize.Height));
			return finalSize;
		}
	}
}
