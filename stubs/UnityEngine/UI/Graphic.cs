// Stand-in for uGUI's graphics (Graphic, Image, RawImage, Text): hold colour, sprite, texture and text, draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		/// <summary>
		/// Sets only sizeDelta; Unity's SetNativeSize also sets anchorMax to anchorMin.
		/// </summary>
		protected void SetSize(float width, float height)
		{
			RectTransform rt = transform as RectTransform;
			if (rt != null)
				rt.sizeDelta = new Vector2(width, height);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		public void SetNativeSize()
		{
			// Uses the sprite's pixel size as is; Unity's Image divides it by its pixels per unit.
			if (m_Sprite != null)
				SetSize(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }

		public void SetNativeSize()
		{
			if (m_Texture != null)
				SetSize(Mathf.RoundToInt(m_Texture.width * m_UVRect.width), Mathf.RoundToInt(m_Texture.height * m_UVRect.height));
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}
}
