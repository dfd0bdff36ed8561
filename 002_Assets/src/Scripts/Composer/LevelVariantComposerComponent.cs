// Keeps the notes of every variant (key count and difficulty) of the level; the active one is edited in LevelNotesComposerComponent.
public class LevelVariantComposerComponent : ComposerComponent<LevelVariantComposerState>
{
	public static LevelVariantComposerComponent instance;

	void Awake()
	{
		instance = this;
	}

	protected override void InitializeComposerComponent()
	{
		CurrentState.activeVariant_keyCount = 4;
	}

	protected override void HandleSelfStateChanged(ComposingEvent parentEvent, LevelVariantComposerState state)
	{
	}

	protected override void HandleOtherStateChanged(ComposingEvent parentEvent, IComposerState state)
	{
	}

	// Stores the notes being edited as the active variant's.
	public void CacheActiveVariant()
	{
		CurrentState.variants[CurrentState.ActiveVariant] = LevelNotesComposerComponent.instance.CurrentState.notes.Clone();
	}
}
