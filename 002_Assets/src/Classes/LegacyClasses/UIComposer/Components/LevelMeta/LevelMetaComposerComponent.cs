/*
 * Keeps level metadata state, defaulting to 128 BPM and 4 lanes, and copies the active variant's
 * key count into lanes when a variant state change arrives.
 */
using UnityEngine;

public class LevelMetaComposerComponent : ComposerComponent<LevelMetaComposerState> {
    public static LevelMetaComposerComponent instance;

    int? changeLanesTo;

    void Awake () {
        instance = this;
    }

    protected override void HandleSelfStateChanged (ComposingEvent parentEvent, LevelMetaComposerState state) {
    }

    protected override void HandleOtherStateChanged (ComposingEvent parentEvent, IComposerState state) {
        if (state is LevelVariantComposerState) {
            LevelVariantComposerState vstate = state as LevelVariantComposerState;
            // Only recorded here; LateUpdate commits it, outside the event handler.
            changeLanesTo = vstate.activeVariant_keyCount;
        }
    }

    void LateUpdate () {
        if (changeLanesTo != null) {
            CurrentState.lanes = changeLanesTo.Value;
            CommitStateChange ();
            // Cleared after the commit so that one variant change commits once.
            changeLanesTo = null;
        }
    }

    protected override void InitializeComposerComponent () {
        CurrentState.bpm = 128;
        CurrentState.lanes = 4;
    }
}
