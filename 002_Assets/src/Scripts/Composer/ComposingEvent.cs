using System.Collections.Generic;
using System.Linq;

// One step of the composer's history: the new states of the components it changed.
public class ComposingEvent
{
	List<IComposerState> stateList = new List<IComposerState>();

	public bool Firing { get; set; }

	public IEnumerable<IComposerState> states { get { return stateList; } }

	public void AddState(IComposerState state)
	{
		stateList.Add(state);
	}

	// Merges this event into target: its states replace target's states of the same types.
	public void CopyStatesTo(ComposingEvent target)
	{
		foreach (var state in stateList)
		{
			target.stateList.RemoveAll(s => s.GetType() == state.GetType());
			target.stateList.Add(state);
		}
	}

	public bool IsStateTypesMatchesWith(ComposingEvent other)
	{
		return stateList.Count == other.stateList.Count && other.stateList.All(HasStateOfType);
	}

	public IEnumerable<IComposerState> FilterStatesTypeMatchWith(ComposingEvent other)
	{
		return stateList.Where(other.HasStateOfType).ToList();
	}

	public bool IsStackableWith(ComposingEvent other, bool force)
	{
		return IsStateTypesMatchesWith(other) && (force || stateList.All(s => s is IStackableComposerState));
	}

	bool HasStateOfType(IComposerState state)
	{
		return stateList.Any(s => s.GetType() == state.GetType());
	}
}
