// Stand-in for Unity's EventSystems base types: UIBehaviour, EventSystem and BaseEventData (no input is dispatched).
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
	}

	public class BaseEventData
	{
	}
}
