// Stand-in for NGUI 2.x widgets (UIWidget, UILabel, UISprite and kin, UITexture, UIAtlas, UIFont): they hold their values and size, and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

// Concrete (NGUI's is abstract) so a placeholder field of this type can hold a blank widget.
public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Left = 3, Center, Right }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	// Size in the widget's own units; the transform's scale turns it into pixels, as in NGUI 2.x.
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	// Top-left corner of the widget relative to its pivot, in relativeSize units.
	public Vector2 pivotOffset
	{
		get
		{
			int col = (int)mPivot % 3, row = (int)mPivot / 3;
			return new Vector2(-0.5f * col, 0.5f * row);
		}
	}

	// NGUI rebuilds the geometry here; there is none to build.
	public virtual void Update() { }

	public virtual void MakePixelPerfect()
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
	}

	protected void SetPixelScale(float w, float h)
	{
		Vector3 s = transform.localScale;
		transform.localScale = new Vector3(Mathf.Round(w) * Mathf.Sign(s.x), Mathf.Round(h) * Mathf.Sign(s.y), 1f);
	}
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mLineWidth;
	[SerializeField] int mMaxLineCount;

	public event Action OnStartEvent;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int lineWidth { get { return mLineWidth; } set { mLineWidth = Mathf.Max(0, value); } }
	public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = Mathf.Max(0, value); } }

	// Printed size in font-size units (the transform's scale is the font size): about half an em a character.
	public override Vector2 relativeSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			int longest = 1;
			foreach (string l in lines)
				longest = Mathf.Max(longest, l.Length);
			float w = longest * 0.5f, scale = Mathf.Abs(transform.localScale.x);
			int count = lines.Length;
			if (mLineWidth > 0 && scale > 0f && w * scale > mLineWidth)
			{
				count += Mathf.CeilToInt(w * scale / mLineWidth) - 1;
				w = mLineWidth / scale;
			}
			if (mMaxLineCount > 0)
				count = Mathf.Min(count, mMaxLineCount);
			return new Vector2(w, count);
		}
	}

	void Start()
	{
		OnStartEvent?.Invoke();
	}
}

// The game's atlases, as its modified NGUI names them.
public enum ThapsterAtlasId
{
	Menu,
	Guardian
}

public class UISprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled }

	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";
	[SerializeField] Type mType = Type.Simple;
	[SerializeField] float mFillAmount = 1f;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
	public virtual Type type { get { return mType; } set { mType = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
	// The game's own addition to NGUI: which of its atlases the sprite is drawn from.
	public ThapsterAtlasId ThapsterAtlasId { get; set; }

	// A simple sprite takes the pixel size its atlas gives it; the others keep their scale, rounded.
	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
		Vector3 s = transform.localScale;
		if (type == Type.Simple && sp != null)
			SetPixelScale(sp.outer.width * mAtlas.pixelSize, sp.outer.height * mAtlas.pixelSize);
		else
			SetPixelScale(Mathf.Abs(s.x), Mathf.Abs(s.y));
		base.MakePixelPerfect();
	}
}

public class UISlicedSprite : UISprite
{
	public override Type type { get { return Type.Sliced; } }
}

public class UITiledSprite : UISlicedSprite
{
	public override Type type { get { return Type.Tiled; } }
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	public override void MakePixelPerfect()
	{
		if (mTexture != null)
			SetPixelScale(mTexture.width, mTexture.height);
		base.MakePixelPerfect();
	}
}

public class UIAtlas : MonoBehaviour
{
	[Serializable]
	public class Sprite
	{
		public string name = "";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
	}

	public List<Sprite> spriteList = new List<Sprite>();
	public float pixelSize = 1f;

	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name))
			return null;
		foreach (Sprite s in spriteList)
			if (s != null && s.name == name)
				return s;
		return null;
	}
}

public class UIFont : MonoBehaviour
{
}
