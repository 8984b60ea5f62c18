/*
 * Draws a small black triangle near the right edge of the adorned element to mark sort direction.
 * The triangle points up for ascending and down for descending. It is drawn only when the element
 * is wide enough.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalneVio.Common.Adorners
{
	/// <summary>
	/// Gridのソート矢印を描画するためのアドーナークラス
	/// </summary>
	public class SortAdorner : Adorner
	{
		/// <summary>
		/// A triangle 10 units wide and 5 tall with its point at the bottom. It is used for
		/// descending order.
		/// </summary>
		private static readonly Geometry _descGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
		/// <summary>
		/// The same triangle turned over, with its point at the top. It is used for ascending
		/// order.
		/// </summary>
		private static readonly Geometry _ascGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

		private const int MinimumWidth = 20;

		private readonly ListSortDirection _direction;

		/// <summary>
		/// 対象要素と方向を指定してインスタンスを初期化する
		/// </summary>
		/// <param name="element">アドーナーで装飾する対象の要素</param>
		/// <param name="dir">装飾する方向</param>
		public SortAdorner(UIElement element, ListSortDirection dir)
			: base(element)
		{
			_direction = dir;
		}

		/// <summary>
		/// 描画を行うメソッド
		/// </summary>
		/// <param name="drawingContext">描画用のコンテキスト</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// An element narrower than MinimumWidth gets no arrow at all. Below 20 units the
			// arrow's 15-unit offset from the right edge would push it toward the left side or
			// past it.
			if (AdornedElement.RenderSize.Width < MinimumWidth) { return; }

			// ソートの方向に応じて、描画する矢印を変えます
			drawingContext.PushTransform(new TranslateTransform(AdornedElement.RenderSize.Width - (MinimumWidth - 5), (AdornedElement.RenderSize.Height - 5) / 2));
			// The transform above moves the triangle by (Width - 15, (Height - 5) / 2). For a 100
			// x 25 header that is (85, 10): the triangle spans x 85 to 95 and y 10 to 15, so it is
			// centred vertically with 5 units left at the right edge.
			drawingContext.DrawGeometry(Brushes.Black, null, _direction == ListSortDirection.Ascending ? _ascGeometry : _descGeometry);
			// Pop removes the translation so that any later drawing in this context is not
			// shifted.
			drawingContext.Pop();
		}
	}
}
