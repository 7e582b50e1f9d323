using System;
using UnityEngine;

namespace UIUtility
{
	public static class UIUtility
	{
		public static Rect Anchor(Rect container, Vector2 size, UIScale.Function scale, Vector2 anchor)
		{
			return Anchor(container, size, scale, anchor, anchor);
		}

		/// <summary>
		/// Sizes the control with scale and places its controlAnchor point on the container's anchor
		/// point (both normalised). With equal anchors, 0 sits at the left or top edge, 1 at the right
		/// or bottom, and 0.5 centres.
		/// </summary>
		public static Rect Anchor(Rect container, Vector2 size, UIScale.Function scale, Vector2 anchor, Vector2 controlAnchor)
		{
			var scaled = scale(new Vector2(container.width, container.height), size);
			var point = container.Lerp(anchor.x, anchor.y);
			return new Rect(point.x - scaled.x * controlAnchor.x, point.y - scaled.y * controlAnchor.y, scaled.x, scaled.y);
		}
	}

	/// <summary>
	/// Layout cursor over a rect. HeightSlice and WidthSlice take their slice off the remaining rect;
	/// a size up to 1 is a fraction of the group's starting size and above 1 is in pixels. The other
	/// methods return a new group and leave this one as it is. It pushes no GUI state, so Dispose
	/// does nothing and may run any number of times.
	/// </summary>
	public class Group : IDisposable
	{
		readonly Vector2 size;
		Rect rect;

		public Group(Rect rect)
		{
			this.rect = rect;
			size = rect.Size();
		}

		public static implicit operator Rect(Group group)
		{
			return group.rect;
		}

		public Rect Bounds { get { return rect; } }
		public Vector2 center { get { return rect.center; } }
		public float width { get { return rect.width; } }
		public float height { get { return rect.height; } }
		public float xMin { get { return rect.xMin; } }
		public float xMax { get { return rect.xMax; } }

		/// <summary>
		/// The top slice, or the bottom one with fromEnd.
		/// </summary>
		public Group HeightSlice(float height, bool fromEnd = false)
		{
			height = Mathf.Min(height <= 1 ? height * size.y : height, rect.height);
			var slice = new Rect(rect.x, fromEnd ? rect.yMax - height : rect.y, rect.width, height);
			rect = new Rect(rect.x, fromEnd ? rect.y : rect.y + height, rect.width, rect.height - height);
			return new Group(slice);
		}

		/// <summary>
		/// The left slice, or the right one with fromEnd.
		/// </summary>
		public Group WidthSlice(float width, bool fromEnd = false)
		{
			width = Mathf.Min(width <= 1 ? width * size.x : width, rect.width);
			var slice = new Rect(fromEnd ? rect.xMax - width : rect.x, rect.y, width, rect.height);
			rect = new Rect(fromEnd ? rect.x : rect.x + width, rect.y, rect.width - width, rect.height);
			return new Group(slice);
		}

		public Group Inset(float all)
		{
			return Inset(all, all, all, all);
		}

		public Group Inset(float left, float top, float right, float bottom)
		{
			return new Group(rect.Inset(left, top, right, bottom));
		}

		public Group Anchor(Vector2 size)
		{
			return Anchor(size, new Vector2(0.5f, 0.5f));
		}

		/// <summary>
		/// Fits size without enlarging it (UIScale.UniformOrNone).
		/// </summary>
		public Group Anchor(Vector2 size, Vector2 anchor)
		{
			return Anchor(size, anchor, UIScale.UniformOrNone);
		}

		public Group Anchor(Vector2 size, Vector2 anchor, UIScale.Function scale)
		{
			return new Group(UIUtility.Anchor(rect, size, scale, anchor));
		}

		/// <summary>
		/// Full height, the given width, placed by anchor (0 left, 0.5 centred, 1 right).
		/// </summary>
		public Group HCenter(float width, float anchor = 0.5f)
		{
			return new Group(new Rect(rect.x + (rect.width - width) * anchor, rect.y, width, rect.height));
		}

		public Group VCenter(float height, float anchor = 0.5f)
		{
			return new Group(new Rect(rect.x, rect.y + (rect.height - height) * anchor, rect.width, height));
		}

		public Group Offset(float x, float y)
		{
			return new Group(rect.Offset(x, y));
		}

		public Group OffsetN(float x, float y)
		{
			return new Group(rect.OffsetN(x, y));
		}

		public Group MinMaxNormalised(float xMin, float yMin, float xMax, float yMax)
		{
			return new Group(rect.MinMaxNormalised(xMin, yMin, xMax, yMax));
		}

		public Group Clone()
		{
			return new Group(rect);
		}

		public Grid Grid(int columns, int rows)
		{
			return new Grid(rect, columns, rows);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Equal cells over a rect. Cell() hands them out row by row; Cell(column, row) picks one, and
	/// indices past the grid give cells beyond its edge.
	/// </summary>
	public class Grid : IDisposable
	{
		readonly Rect rect;
		readonly int columns;
		readonly int rows;
		int next;

		public Grid(Rect rect, int columns, int rows)
		{
			this.rect = rect;
			this.columns = columns;
			this.rows = rows;
		}

		public Group Cell()
		{
			var cell = Cell(next % columns, next / columns);
			next++;
			return cell;
		}

		public Group Cell(int column, int row)
		{
			float w = rect.width / columns, h = rect.height / rows;
			return new Group(new Rect(rect.x + w * column, rect.y + h * row, w, h));
		}

		public void Dispose()
		{
		}
	}
}
