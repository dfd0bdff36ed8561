using UnityEngine;

// A part of the composer that MidiComposer creates, initialises and hands its state on undo, redo and load.
public abstract class ComposerComponent : MonoBehaviour
{
	public abstract IComposerState GetCurrentState { get; }

	public abstract void InitializeComposerComponent_INTERNAL();

	public virtual void DeinitializeComposerComponent_INTERNAL()
	{
	}

	public abstract void UpdateState_INTERNAL(ComposingEvent parentEvent, object clonedState);

	protected abstract void HandleOtherStateChanged(ComposingEvent parentEvent, IComposerState state);

	// Tells every other component of the composer that this state was set.
	protected void BroadcastStateChanged(ComposingEvent parentEvent, IComposerState state)
	{
		foreach (var component in MidiComposer.instance.AllComponents)
		{
			if (component != this)
				component.HandleOtherStateChanged(parentEvent, state);
		}
	}
}

public abstract class ComposerComponent<TState> : ComposerComponent, IComposerComponent where TState : class, IComposerState, new()
{
	public TState CurrentState { get; private set; }

	public override IComposerState GetCurrentState { get { return CurrentState; } }

	public override void InitializeComposerComponent_INTERNAL()
	{
		CurrentState = new TState();
		InitializeComposerComponent();
	}

	protected virtual void InitializeComposerComponent()
	{
	}

	public override void UpdateState_INTERNAL(ComposingEvent parentEvent, object clonedState)
	{
		CurrentState = (TState)clonedState;
		HandleSelfStateChanged(parentEvent, CurrentState);
		BroadcastStateChanged(parentEvent, CurrentState);
	}

	protected abstract void HandleSelfStateChanged(ComposingEvent parentEvent, TState state);

	// Records the edited CurrentState as a new step of the history.
	public void CommitStateChange()
	{
		MidiComposer.instance.Do((IComposerState)CurrentState.Clone());
	}

	// Records it merged into the last step when that changed the same state.
	public void CommitStateChangeStackable()
	{
		MidiComposer.instance.Do((IComposerState)CurrentState.Clone(), true);
	}
}
