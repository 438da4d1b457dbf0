using System;
using Xamarin.Forms;

namespace SELNONO.Apps.Core.Controls
{
	/// <summary>
	/// Lays its children left to right and starts a new row when the next child does not fit;
	/// Spacing lies between children and between rows.
	/// </summary>
	public class WrapLayout : Layout<View>
	{
		public static readonly BindableProperty SpacingProperty =
			BindableProperty.Create(nameof(Spacing), typeof(double), typeof(WrapLayout), 5.0,
				propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

		public double Spacing
		{
			get { return (double)GetValue(SpacingProperty); }
			set { SetValue(SpacingProperty, value); }
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			var size = Arrange(0, 0, widthConstraint, false);
			return new SizeRequest(size);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			Arrange(x, y, width, true);
		}

		/// <summary>
		/// Walks the visible children in order, placing them when place is set, and returns the
		/// width of the widest row and the height of all rows.
		/// </summary>
		Size Arrange(double x, double y, double width, bool place)
		{
			double left = 0, top = 0, rowHeight = 0, widest = 0;
			foreach (var child in Children)
			{
				if (!child.IsVisible)
					continue;
				var request = child.Measure(width, double.PositiveInfinity).Request;
				if (left > 0 && left + request.Width > width)
				{
					top += rowHeight + Spacing;
					left = 0;
					rowHeight = 0;
				}
				if (place)
					LayoutChildIntoBoundingRegion(child, new Rectangle(x + left, y + top, request.Width, request.Height));
				left += request.Width + Spacing;
				rowHeight = Math.Max(rowHeight, request.Height);
				widest = Math.Max(widest, left - Spacing);
			}
			return new Size(widest, top + rowHeight);
		}
	}
}
