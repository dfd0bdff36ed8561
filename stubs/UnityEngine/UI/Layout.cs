// Stand-in for uGUI's ScrollRect and AspectRatioFitter: hold their settings, lay out nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
	}

	public class AspectRatioFitter : UIBehaviour
	{
		[SerializeField] float m_AspectRatio = 1f;

		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
	}
}
