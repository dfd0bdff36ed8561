/*
 * Turns keyboard, mouse-wheel and lane or note clicks into edits of the composer's shared states,
 * once per frame. Start caches the other composer components found in the scene. Update then reads
 * input in a fixed order: undo/redo, deselect or delete, clipboard, playback and lock-follow
 * scrolling, and then either select-all or the zoom, offset, note-entry, chain, flick and move
 * keys. Each edit writes straight into a component's CurrentState and then calls that component's
 * commit method. The static Signal methods let click handlers elsewhere reach the single live
 * instance. Lock mode keeps the note view scrolled along with video time while playback runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComposingInputController : ComposerComponent<ComposingInputControllerState>, IComposerComponent
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the static Signal methods dereference it, so they
	/// need a live controller.
	/// </summary>
	static ComposingInputController instance;
	MidiComposer composingEventController;
	NotesSelectionComposerComponent notesSelection;
	LevelNotesComposerComponent levelNotes;
	LevelMetaComposerComponent levelMeta;
	LayoutVisualizerComposerComponent layout;
	NotesVisualizerComposerComponent notesVisualizer;
	ComposerMediaSource mediaSource;
	ComposerVideoPlayer videoPlayer;

	protected override void HandleOtherStateChanged(ComposingEvent parentEvent, IComposerState state)
	{
	}

	protected override void HandleSelfStateChanged(ComposingEvent parentEvent, ComposingInputControllerState state)
	{
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		// Looked up in Start, after Awake has run, and cached for per-frame use; any object not
		// found leaves its field null.
		composingEventController = FindObjectOfType<MidiComposer>();
		notesSelection = FindObjectOfType<NotesSelectionComposerComponent>();
		levelNotes = FindObjectOfType<LevelNotesComposerComponent>();
		levelMeta = FindObjectOfType<LevelMetaComposerComponent>();
		layout = FindObjectOfType<LayoutVisualizerComposerComponent>();
		notesVisualizer = FindObjectOfType<NotesVisualizerComposerComponent>();
		mediaSource = FindObjectOfType<ComposerMediaSource>();
		videoPlayer = FindObjectOfType<ComposerVideoPlayer>();
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// True while either left Control or left Command is held, so the same shortcuts work with both
	/// modifiers.
	/// </summary>
	bool LeftCtrl() => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftCommand);

	/// <summary>
	/// Needs the modifier held and the key pressed down this frame, so a shortcut fires once per
	/// press rather than on every frame it is held.
	/// </summary>
	bool LeftCtrl(KeyCode combinationKey) => LeftCtrl() && Input.GetKeyDown(combinationKey);

	/// <summary>
	/// While on, the view scroll is recomputed every frame from the video time.
	/// </summary>
	bool lockModeOn = false;
	/// <summary>
	/// Beats between the playhead position and the view's scroll value while lock mode is on; the
	/// mouse wheel keeps it within 0 to 4.
	/// </summary>
	float lockModeScrollOffset = 0;
	bool tryPauseVideo = false;

	void Update()
	{
		// Ctrl+Z undoes and Ctrl+Shift+Z redoes; this chain is exclusive with Escape and
		// Backspace, so only one of the three acts in a frame.
		if (LeftCtrl(KeyCode.Z))
		{
			if (Input.GetKey(KeyCode.LeftShift))
				composingEventController.Redo();
			else
				composingEventController.Undo();
		}
		else if (Input.GetKeyDown(KeyCode.Escape))
		{
			notesSelection.UnSelect();
		}
		else if (Input.GetKeyDown(KeyCode.Backspace) && notesSelection.CurrentState.selectedNotes.Count > 0)
		{
			// Each selected note is removed according to its place in a chain, so the remaining
			// links stay consistent; all removals are committed once at the end.
			int removeCount = 0;
			foreach (var noteId in notesSelection.CurrentState.selectedNotes)
			{
				var noteData = levelNotes.CurrentState.notes.rawData[noteId];
				// A chain root takes its whole chain with it: the next link is read before each
				// note is freed, and the root itself goes last.
				if (noteData.isChainRoot)
				{
					var cachedNext = noteData.next;
					while (cachedNext.HasValue)
					{
						var nextNote = cachedNext.Value;
						cachedNext = nextNote.next;
						nextNote.Free();
					}
					noteData.Free();
				}
				else if (noteData.isChain)
				{
					var cachedRoot = noteData.root.Value;
					// This is the last link and it sits right after the root, so freeing it leaves
					// the root alone; the root is turned back into a plain note with all its chain
					// ids reset to -1.
					if (noteData.previous.Value.isChainRoot && !noteData.next.HasValue)
					{
						noteData.Free();
						levelNotes.CurrentState.notes.rawData[cachedRoot.id].isChain = false;
						levelNotes.CurrentState.notes.rawData[cachedRoot.id].nextChainNoteId = -1;
						levelNotes.CurrentState.notes.rawData[cachedRoot.id].previousChainNoteId = -1;
						levelNotes.CurrentState.notes.rawData[cachedRoot.id].rootChainNoteId = -1;
					}
					else if (!noteData.next.HasValue)
					{
						// Tail link: the previous note becomes the new end of the chain.
						levelNotes.CurrentState.notes.rawData[noteData.previous.Value.id].nextChainNoteId = -1;
						noteData.Free();
					}
					else
					{
						// Middle link: the neighbours are cached before freeing, then previous and
						// next are linked to each other across the gap.
						var cachedPrevious = noteData.previous;
						var cachedNext = noteData.next;
						noteData.Free();
						levelNotes.CurrentState.notes.rawData[cachedPrevious.Value.id].nextChainNoteId = cachedNext.Value.id;
						levelNotes.CurrentState.notes.rawData[cachedNext.Value.id].previousChainNoteId = cachedPrevious.Value.id;
					}
				}
				else
				{
					noteData.Free();
				}
				++removeCount;
			}
			if (removeCount > 0)
				levelNotes.CommitStateChange();
		}

		// Copy and paste are checked independently of the undo/delete chain above.
		if (LeftCtrl(KeyCode.C))
		{
			MidiClipboard.CopyFromSelection();
		}
		else if (LeftCtrl(KeyCode.V))
		{
			MidiClipboard.Paste();
		}

		// Space toggles the video: pausing turns lock mode off and starting playback turns it on.
		bool videoPlayerWasSeeking = false;
		if (Input.GetKeyDown(KeyCode.Space))
		{
			videoPlayer.TogglePlayPause();
			if (videoPlayer.IsPausing)
				lockModeOn = false;
			else
			{
				lockModeOn = true;
				float playerVisibleEndTime = notesVisualizer.CurrentState.scroll;
				float startOffset = notesVisualizer.CurrentState.startOffset;
				float playerTimeSeconds = videoPlayer.GetTime();
				float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
				// Chosen so the recomputation below leaves the scroll where it was. At 120 bpm
				// (0.5 s per beat), video time 10 s, start offset 2 s and scroll 12, the playhead
				// is at beat 16 and the offset is 4. The view then follows playback and keeps that
				// distance.
				lockModeScrollOffset = (playerTimeSeconds - startOffset) / secondsPerBeat - playerVisibleEndTime;
				videoPlayerWasSeeking = true;
			}
		}
		// L toggles lock mode and resets the offset to one beat when turning it on; lock mode
		// cannot stay on while the video is paused.
		if (Input.GetKeyDown(KeyCode.L))
		{
			lockModeOn = !lockModeOn;
			if (lockModeOn)
				lockModeScrollOffset = 1;
			if (videoPlayer.IsPausing)
				lockModeOn = false;
		}
		if (lockModeOn || videoPlayerWasSeeking)
		{
			float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
			// Scroll is the playhead beat minus the offset, floored at -4 beats.
			notesVisualizer.CurrentState.scroll = (videoPlayer.GetTime() - notesVisualizer.CurrentState.startOffset) / secondsPerBeat - lockModeScrollOffset;
			notesVisualizer.CurrentState.scroll = Mathf.Max(notesVisualizer.CurrentState.scroll, -4f);
			notesVisualizer.CommitStateChange();
		}

		// Ctrl+A selects all and skips the rest of the block this frame, which also stops a plain
		// A from appending chains.
		if (LeftCtrl(KeyCode.A))
		{
			notesSelection.SelectAll();
		}
		else
		{
			var scrollDelta = Input.mouseScrollDelta;
			if (scrollDelta.y != 0)
			{
				// Ctrl+wheel zooms: each notch changes beatSpace by 2, and a step that would leave
				// 25..200 is dropped. For example, 199 plus one notch gives 201, so nothing
				// changes.
				if (LeftCtrl())
				{
					float beatScale = layout.CurrentState.beatSpace;

					beatScale += scrollDelta.y * 2;
					if (beatScale <= 200 && beatScale >= 25)
					{
						layout.CurrentState.beatSpace = beatScale;
						layout.CommitStateChange();
					}
				}
				else
				{
					// One notch moves 0.1*720/beatSpace beats, so the on-screen distance per notch
					// stays the same at any zoom; at beatSpace 72, one notch is one beat. In lock
					// mode the wheel shifts the offset (0..4 beats) instead of the scroll.
					if (lockModeOn)
					{
						lockModeScrollOffset += scrollDelta.y * 0.1f * (720 / layout.CurrentState.beatSpace);
						lockModeScrollOffset = Mathf.Clamp(lockModeScrollOffset, 0, 4);
					}
					else
					{
						notesVisualizer.CurrentState.scroll += scrollDelta.y * 0.1f * (720 / layout.CurrentState.beatSpace);
						notesVisualizer.CurrentState.scroll = Mathf.Max(notesVisualizer.CurrentState.scroll, -4);
						notesVisualizer.CommitStateChange();
					}
				}
			}

			// Shift+Z and Shift+X slide the start offset earlier or later while held, by one
			// beat's length in seconds per second held (0.5 s per second at 120 bpm). Ctrl is
			// excluded because Ctrl+Shift+Z is redo.
			if (Input.GetKey(KeyCode.LeftShift)
				&& Input.GetKey(KeyCode.Z) && !LeftCtrl())
			{
				float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
				notesVisualizer.CurrentState.startOffset -= Time.deltaTime * secondsPerBeat;
				notesVisualizer.CommitStateChange();
			}
			else if (Input.GetKey(KeyCode.LeftShift)
				&& Input.GetKey(KeyCode.X))
			{
				float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
				notesVisualizer.CurrentState.startOffset += Time.deltaTime * secondsPerBeat;
				notesVisualizer.CommitStateChange();
			}

			// F, G, H and J drop a note on lanes 0 to 3 at the current video beat, snapped to
			// 1/scale of a beat with banker's rounding. At scale 4, beat 10.37 becomes 41.48,
			// rounds to 41 and gives 10.25; an exact half such as 40.5 rounds to the even 40.
			if (Input.GetKeyDown(KeyCode.F))
			{
				float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
				float beatNow = (videoPlayer.GetTime() - notesVisualizer.CurrentState.startOffset) / secondsPerBeat;
				beatNow = (float)System.Math.Round(beatNow * layout.CurrentState.scale, System.MidpointRounding.ToEven) / layout.CurrentState.scale;
				levelNotes.AddNote(0, beatNow);
			}
			if (Input.GetKeyDown(KeyCode.G))
			{
				float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
				float beatNow = (videoPlayer.GetTime() - notesVisualizer.CurrentState.startOffset) / secondsPerBeat;
				beatNow = (float)System.Math.Round(beatNow * layout.CurrentState.scale, System.MidpointRounding.ToEven) / layout.CurrentState.scale;
				levelNotes.AddNote(1, beatNow);
			}
			if (Input.GetKeyDown(KeyCode.H))
			{
				float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
				float beatNow = (videoPlayer.GetTime() - notesVisualizer.CurrentState.startOffset) / secondsPerBeat;
				beatNow = (float)System.Math.Round(beatNow * layout.CurrentState.scale, System.MidpointRounding.ToEven) / layout.CurrentState.scale;
				levelNotes.AddNote(2, beatNow);
			}
			if (Input.GetKeyDown(KeyCode.J))
			{
				float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
				float beatNow = (videoPlayer.GetTime() - notesVisualizer.CurrentState.startOffset) / secondsPerBeat;
				beatNow = (float)System.Math.Round(beatNow * layout.CurrentState.scale, System.MidpointRounding.ToEven) / layout.CurrentState.scale;
				levelNotes.AddNote(3, beatNow);
			}
			if (Input.GetKeyDown(KeyCode.A))//append
			{
				// A appends one chain link half a beat after the end of each selected note's
				// chain. The new link shares the chain's root, or uses the note itself as root if
				// it has none.
				bool updated = false;
				List<int> addLater = new List<int>();//to solve repeated directed operation
				foreach (var noteId in notesSelection.CurrentState.selectedNotes)
				{
					// Works from the chain's last note, so appending from any member extends the
					// tail.
					var noteToAppend = levelNotes.CurrentState.notes.rawData[noteId];
					if (noteToAppend.end != null)
						noteToAppend = noteToAppend.end.Value;
					var noteRoot = levelNotes.CurrentState.notes.rawData[noteId];
					if (noteRoot.root != null)
						noteRoot = noteRoot.root.Value;

					var alloc = levelNotes.CurrentState.notes.Alloc();
					levelNotes.CurrentState.notes.rawData[alloc].lane = noteToAppend.lane;
					levelNotes.CurrentState.notes.rawData[alloc].beat = noteToAppend.beat + 0.5f;//half beat ahead
					levelNotes.CurrentState.notes.rawData[alloc].isChain = true;
					levelNotes.CurrentState.notes.rawData[alloc].previousChainNoteId = noteToAppend.id;
					levelNotes.CurrentState.notes.rawData[alloc].rootChainNoteId = noteRoot.id;
					levelNotes.CurrentState.notes.rawData[alloc].nextChainNoteId = -1;

					// The old end becomes a chain member that points to the new note, and it loses
					// any flick.
					levelNotes.CurrentState.notes.rawData[noteToAppend.id].isChain = true;
					levelNotes.CurrentState.notes.rawData[noteToAppend.id].isFlick = false;
					levelNotes.CurrentState.notes.rawData[noteToAppend.id].flickDirection = 0;
					levelNotes.CurrentState.notes.rawData[noteToAppend.id].rootChainNoteId = noteRoot.id;
					levelNotes.CurrentState.notes.rawData[noteToAppend.id].nextChainNoteId = alloc;

					addLater.Add(alloc);
					updated = true;
				}
				if (updated)
				{
					levelNotes.CommitStateChange();
					notesSelection.UnSelect();
					// Selection moves to the new tails, so pressing A again extends the chains
					// further instead of appending to the same notes.
					foreach (var addNote in addLater)
					{
						notesSelection.SelectSingle(addNote, true);
					}
				}
			}

			// Digits: Shift+1..5 set flick directions 1..5; plain 1..8 set single-segment lengths
			// of 0.125, 0.25, 0.5, 1, 1.5, 2, 3 and 4 beats.
			if (Input.GetKeyDown(KeyCode.Alpha1))
			{
				if (Input.GetKey(KeyCode.LeftShift))
				{
					TrySetFlick(1);
				}
				else
				{
					TrySetSingleSegment(0.125f);
				}
			}
			if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				if (Input.GetKey(KeyCode.LeftShift))
				{
					TrySetFlick(2);
				}
				else
				{
					TrySetSingleSegment(0.25f);
				}
			}
			if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				if (Input.GetKey(KeyCode.LeftShift))
				{
					TrySetFlick(3);
				}
				else
				{
					TrySetSingleSegment(0.5f);
				}
			}
			if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				if (Input.GetKey(KeyCode.LeftShift))
				{
					TrySetFlick(4);
				}
				else
				{
					TrySetSingleSegment(1f);
				}
			}
			if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				if (Input.GetKey(KeyCode.LeftShift))
				{
					TrySetFlick(5);
				}
				else
				{
					TrySetSingleSegment(1.5f);
				}
			}
			if (Input.GetKeyDown(KeyCode.Alpha6))
			{
				TrySetSingleSegment(2f);
			}
			if (Input.GetKeyDown(KeyCode.Alpha7))
			{
				TrySetSingleSegment(3f);
			}
			if (Input.GetKeyDown(KeyCode.Alpha8))
			{
				TrySetSingleSegment(4f);
			}

			// 0 turns every selected note back into a tap.
			if (Input.GetKeyDown(KeyCode.Alpha0))
			{
				bool updated = false;
				foreach (var noteId in notesSelection.CurrentState.selectedNotes)
				{
					levelNotes.CurrentState.notes.rawData[noteId].ConvertToTap();
					updated = true;
				}
				if (updated)
					levelNotes.CommitStateChange();
			}

			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				if (LeftCtrl())
				{
					// Ctrl+Left and Ctrl+Right halve or double the snapping scale within 1..16;
					// with scale 4, Left gives 2 and notes then snap to half beats.
					int scale = layout.CurrentState.scale;

					if (scale > 1)
					{
						scale /= 2;
						layout.CurrentState.scale = scale;
						layout.CommitStateChange();
					}
				}
				else
				{
					// Plain arrows move the selected notes, and these repeated nudges use the
					// stackable commit.
					bool updated = false;
					foreach (var noteId in notesSelection.CurrentState.selectedNotes)
					{
						levelNotes.CurrentState.notes.rawData[noteId].MoveLeft();
						updated = true;
					}
					if (updated)
						levelNotes.CommitStateChangeStackable();
				}
			}
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				if (LeftCtrl())
				{
					int scale = layout.CurrentState.scale;

					if (scale < 16)
					{
						scale *= 2;
						layout.CurrentState.scale = scale;
						layout.CommitStateChange();
					}
				}
				else
				{
					bool updated = false;
					foreach (var noteId in notesSelection.CurrentState.selectedNotes)
					{
						levelNotes.CurrentState.notes.rawData[noteId].MoveRight();
						updated = true;
					}
					if (updated)
						levelNotes.CommitStateChangeStackable();
				}
			}
			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				if (LeftCtrl())
				{
					// Ctrl+Up and Ctrl+Down double or halve beatSpace; the limit is tested on the
					// value before the change.
					float beatScale = layout.CurrentState.beatSpace;

					if (beatScale < 200)
					{
						beatScale *= 2;
						layout.CurrentState.beatSpace = beatScale;
						layout.CommitStateChange();
					}
				}
				else
				{
					bool updated = false;
					foreach (var noteId in notesSelection.CurrentState.selectedNotes)
					{
						levelNotes.CurrentState.notes.rawData[noteId].MoveUp();
						updated = true;
					}
					if (updated)
						levelNotes.CommitStateChangeStackable();
				}
			}
			if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				if (LeftCtrl())
				{
					float beatScale = layout.CurrentState.beatSpace;

					if (beatScale > 25)
					{
						beatScale /= 2;
						layout.CurrentState.beatSpace = beatScale;
						layout.CommitStateChange();
					}
				}
				else
				{
					bool updated = false;
					foreach (var noteId in notesSelection.CurrentState.selectedNotes)
					{
						levelNotes.CurrentState.notes.rawData[noteId].MoveDown();
						updated = true;
					}
					if (updated)
						levelNotes.CommitStateChangeStackable();
				}
			}
		}
	}

	/// <summary>
	/// Applies the flick direction to every selected note and commits once if any were selected.
	/// </summary>
	void TrySetFlick(int direction)
	{
		bool updated = false;
		foreach (var noteId in notesSelection.CurrentState.selectedNotes)
		{
			levelNotes.CurrentState.notes.rawData[noteId].ConvertToFlick(direction);
			updated = true;
		}
		if (updated)
			levelNotes.CommitStateChangeStackable();
	}

	/// <summary>
	/// For each selected note that is not in a chain, builds a two-note chain with the note as root
	/// and a tail beatSize beats later on the same lane. For a root of a single-segment chain, only
	/// the tail's beat is moved to the root beat plus beatSize. For example, a tap at beat 8 with
	/// key 4 becomes root 8 and tail 9.
	/// </summary>
	void TrySetSingleSegment(float beatSize)
	{
		bool updated = false;
		foreach (var noteId in notesSelection.CurrentState.selectedNotes)
		{
			// Read once per iteration; the writes below go through rawData by id.
			var note = levelNotes.CurrentState.notes.rawData[noteId];
			if (!note.isChain)
			{
				var alloc = levelNotes.CurrentState.notes.Alloc();
				levelNotes.CurrentState.notes.rawData[alloc].lane = note.lane;
				levelNotes.CurrentState.notes.rawData[alloc].beat = note.beat + beatSize;
				levelNotes.CurrentState.notes.rawData[alloc].isChain = true;
				levelNotes.CurrentState.notes.rawData[alloc].previousChainNoteId = note.id;
				levelNotes.CurrentState.notes.rawData[alloc].rootChainNoteId = note.id;
				levelNotes.CurrentState.notes.rawData[alloc].nextChainNoteId = -1;

				levelNotes.CurrentState.notes.rawData[note.id].isChain = true;
				levelNotes.CurrentState.notes.rawData[note.id].isFlick = false;
				levelNotes.CurrentState.notes.rawData[note.id].flickDirection = 0;
				levelNotes.CurrentState.notes.rawData[note.id].rootChainNoteId = note.id;
				levelNotes.CurrentState.notes.rawData[note.id].previousChainNoteId = -1;
				levelNotes.CurrentState.notes.rawData[note.id].nextChainNoteId = alloc;

				updated = true;
			}
			if (note.isSingleSegmentRootChain)
			{
				if (note.next != null)
				{
					levelNotes.CurrentState.notes.rawData[note.next.Value.id].beat = note.beat + beatSize;
					updated = true;
				}
			}
		}
		if (updated)
			levelNotes.CommitStateChangeStackable();
	}

	void OnNoteClick(ref LevelNoteData noteData)
	{
		notesSelection.SelectSingle(ref noteData, Input.GetKey(KeyCode.LeftShift));
	}

	/// <summary>
	/// Ctrl+click adds a note at the clicked beat; a plain click clears the selection and seeks the
	/// video to that beat.
	/// </summary>
	void OnLaneClick(int laneIndex)
	{
		if (LeftCtrl())
		{
			var menuPostion = Input.mousePosition;
			// Mouse height maps to beats: the fraction of the screen times 720, divided by
			// beatSpace, plus the scroll. At half screen height with beatSpace 72 that is 5 beats
			// above the scroll, which is then snapped as for F..J.
			float beatScale = menuPostion.y / Screen.height * 720 / layout.CurrentState.beatSpace + notesVisualizer.CurrentState.scroll;
			beatScale = (float)System.Math.Round(beatScale * layout.CurrentState.scale, System.MidpointRounding.ToEven) / layout.CurrentState.scale;
			float sizeScale = 0;
			// Shift passes 0.5 as the size argument; otherwise it is 0.
			if (Input.GetKey(KeyCode.LeftShift))
				sizeScale = 0.5f;

			var ret = levelNotes.AddNote(laneIndex, beatScale, sizeScale);
			// A return of -1 from AddNote means no note was added, so nothing is selected.
			if (ret != -1)
			{
				notesSelection.SelectSingle(ret, false);
			}
		}
		else
		{
			notesSelection.UnSelect();
			var menuPostion = Input.mousePosition;
			float beatScale = menuPostion.y / Screen.height * 720 / layout.CurrentState.beatSpace + notesVisualizer.CurrentState.scroll;
			float secondsPerBeat = 60f / levelMeta.CurrentState.bpm;
			// Converts the beat back to video time: the start offset plus the beats times the
			// seconds per beat.
			videoPlayer.SetTime(notesVisualizer.CurrentState.startOffset + beatScale * secondsPerBeat);
			tryPauseVideo = true;
		}
	}

	/// <summary>
	/// Entry points for click handlers; they forward to the live instance.
	/// </summary>
	public static void SignalOnNoteClick(ref LevelNoteData noteData)
	{
		instance.OnNoteClick(ref noteData);
	}

	public static void SignalOnLaneClick(int laneIndex)
	{
		instance.OnLaneClick(laneIndex);
	}

}
