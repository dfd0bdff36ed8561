// Stand-in for NGUI 2.x layout (UIGrid, UITable, UIAnchor, UIStretch, UIRoot, NGUIMath): places and sizes transforms with NGUI's maths.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIMath
{
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		return WidgetBounds(trans, null);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		return WidgetBounds(root, root);
	}

	// The box around the corners of the enabled widgets under trans, in world space or in relativeTo's space.
	static Bounds WidgetBounds(Transform trans, Transform relativeTo)
	{
		bool found = false;
		Bounds b = new Bounds(relativeTo == null ? trans.position : Vector3.zero, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled)
				continue;
			Vector2 size = w.relativeSize, off = w.pivotOffset;
			for (int i = 0; i < 4; i++)
			{
				Vector3 p = w.transform.TransformPoint(new Vector3((off.x + (i & 1)) * size.x, (off.y - (i >> 1)) * size.y, 0f));
				if (relativeTo != null)
					p = relativeTo.InverseTransformPoint(p);
				if (found)
					b.Encapsulate(p);
				else
					b = new Bounds(p, Vector3.zero);
				found = true;
			}
		}
		return b;
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		if (deltaTime > 1f)
			deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float step = 0.001f * strength, cumulative = 0f;
		for (int i = 0; i < ms; i++)
			cumulative = Mathf.Lerp(cumulative, 1f, step);
		return Vector3.Lerp(from, to, cumulative);
	}

	// The active children, in order.
	internal static List<Transform> Children(Transform t)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			if (c.gameObject.activeSelf)
				list.Add(c);
		}
		return list;
	}

	// Screen rectangle of a camera, or the world rectangle a widget covers.
	internal static bool TargetRect(Camera cam, UIWidget container, out Rect rect)
	{
		rect = default(Rect);
		if (container != null)
		{
			Bounds b = CalculateAbsoluteWidgetBounds(container.transform);
			rect = new Rect(b.min.x, b.min.y, b.size.x, b.size.y);
		}
		else if (cam != null)
			rect = cam.pixelRect;
		else
			return false;
		return true;
	}
}

public class UIGrid : MonoBehaviour
{
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		int x = 0, y = 0;
		foreach (Transform t in NGUIMath.Children(transform))
		{
			// This stub places children only in NGUI's horizontal arrangement. Rows fill left to
			// right and wrap after maxPerLine, and there is no vertical arrangement or sorting
			// option as NGUI's UIGrid has.
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}

public class UITable : MonoBehaviour
{
	public int columns;
	public bool repositionNow;

	List<Transform> mChildren = new List<Transform>();

	// The children to lay out; NGUI caches them until the list is cleared or Reposition runs.
	public List<Transform> children
	{
		get
		{
			if (mChildren.Count == 0)
				mChildren.AddRange(NGUIMath.Children(transform));
			return mChildren;
		}
	}

	void Start()
	{
		Reposition();
	}

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// Rows top to bottom, each cell as wide as its column's widest child and as tall as its row's tallest.
	public void Reposition()
	{
		mChildren.Clear();
		List<Transform> list = children;
		int cols = columns > 0 ? columns : list.Count;
		int rows = columns > 0 ? (list.Count + columns - 1) / columns : 1;
		Bounds[] cell = new Bounds[list.Count], colB = new Bounds[cols], rowB = new Bounds[rows];
		for (int i = 0; i < list.Count; i++)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
			Vector3 s = list[i].localScale;
			b.SetMinMax(Vector3.Scale(b.min, s), Vector3.Scale(b.max, s));
			cell[i] = b;
			colB[i % cols].Encapsulate(b);
			rowB[i / cols].Encapsulate(b);
		}
		float xOffset = 0f, yOffset = 0f;
		for (int i = 0; i < list.Count; i++)
		{
			Bounds b = cell[i], bc = colB[i % cols], br = rowB[i / cols];
			Vector3 pos = list[i].localPosition;
			pos.x = xOffset + b.extents.x - b.center.x + b.min.x - bc.min.x;
			// Unlike NGUI's UITable, this stub adds no padding between cells and always lays rows
			// downward, having no Up direction.
			pos.y = -yOffset - b.extents.y - b.center.y + (b.max.y - b.min.y - br.max.y + br.min.y) * 0.5f;
			list[i].localPosition = pos;
			xOffset += bc.size.x;
			if ((i + 1) % cols == 0)
			{
				xOffset = 0f;
				yOffset += br.size.y;
			}
		}
	}
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera;
	public UIWidget widgetContainer;
	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

	void Update()
	{
		Rect r;
		// With neither uiCamera nor widgetContainer set, this stub leaves the object where it is,
		// whereas NGUI's anchor looks up the camera that draws the object's layer.
		if (!NGUIMath.TargetRect(uiCamera, widgetContainer, out r))
			return;
		Vector3 v = new Vector3(r.center.x, r.center.y, 0f);
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft)
			v.x = r.xMin;
		else if (side == Side.TopRight || side == Side.Right || side == Side.BottomRight)
			v.x = r.xMax;
		if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight)
			v.y = r.yMax;
		else if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight)
			v.y = r.yMin;
		v.x += pixelOffset.x + relativeOffset.x * r.width;
		v.y += pixelOffset.y + relativeOffset.y * r.height;
		if (widgetContainer == null)
		{
			v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), 0f);
			v.z = uiCamera.WorldToScreenPoint(transform.position).z;
			v = uiCamera.ScreenToWorldPoint(v);
		}
		if (transform.position != v)
			transform.position = v;
	}
}

public class UIStretch : MonoBehaviour
{
	public enum Style { None, Horizontal, Vertical, BasedOnHeight = 4 }

	public Camera uiCamera;
	public UIWidget widgetContainer;
	public Style style = Style.None;
	public Vector2 relativeSize = Vector2.one;

	void Update()
	{
		Rect r;
		if (style == Style.None || !NGUIMath.TargetRect(uiCamera, widgetContainer, out r))
			return;
		float w = r.width, h = r.height;
		UIRoot root = widgetContainer == null ? GetComponentInParent<UIRoot>() : null;
		if (root != null && h > 1f)
		{
			float adjust = root.manualHeight / h;
			w *= adjust;
			h *= adjust;
		}
		Vector3 s = transform.localScale;
		if (style == Style.BasedOnHeight)
		{
			s.x = relativeSize.x * h;
			s.y = relativeSize.y * h;
		}
		else
		{
			if (style != Style.Vertical)
				s.x = relativeSize.x * w;
			if (style != Style.Horizontal)
				s.y = relativeSize.y * h;
		}
		if (transform.localScale != s)
			transform.localScale = s;
	}
}
