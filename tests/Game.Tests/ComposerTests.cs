/*
 * Drives the MIDI composer scene frame by frame with fed input and checks the results in its
 * components' states. The states checked are notes, selection, meta, visualizer and variants. The
 * tests cover placing notes by key and click, editing chains, copy and paste, undo and redo, and
 * dialogs. They also cover saving, loading and autosave backups, and export and import of MIDI
 * files. Every test starts by loading the scene through Open. Several test steps rely on
 * Player.Run or Player.RunUntil so that queued work and asynchronous callbacks complete before the
 * asserts read the state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class ComposerTests : EngineTest
	{
		/// <summary>
		/// Read live on each use, so after a test replaces CurrentState.notes these helpers see the
		/// new collection.
		/// </summary>
		static LevelNotesCollection Notes => LevelNotesComposerComponent.instance.CurrentState.notes;
		/// <summary>
		/// Only notes that are valid and active count; rawData may also hold other entries, so
		/// tests index rawData by id but compare through Active.
		/// </summary>
		static LevelNoteData[] Active => Notes.rawData.Where(n => n.IsValidAndActive).ToArray();
		/// <summary>
		/// Converts video seconds to beats: at the scene's 128 bpm one beat lasts 60 / 128 =
		/// 0.46875 s.
		/// </summary>
		static float SecondsPerBeat => 60f / LevelMetaComposerComponent.instance.CurrentState.bpm;

		// The composer tool's own start, as the launcher loads it.
		static void Open()
		{
			Player.LoadScene("MidiComposer");
			// Two frames let the scene's components start and register before any instance is
			// read.
			Player.Run(2);
		}

		/// <summary>
		/// Modifiers are held before the key and the key gets a frame of its own, so the composer
		/// sees the combination. The release and a second frame leave no key down for the next
		/// Press.
		/// </summary>
		static void Press(KeyCode key, params KeyCode[] held)
		{
			InputFeed.Hold(held);
			InputFeed.Press(key);
			Player.Run(1);
			InputFeed.Release(held);
			Player.Run(1);
		}

		[Fact]
		public void OpensFromItsStartWithItsComponentsAndTakesKeys()
		{
			Open();
			Assert.NotNull(GlobalManager.instance);
			Assert.Equal(7, MidiComposer.instance.AllComponents.Count());
			Assert.Equal((128f, 4), (LevelMetaComposerComponent.instance.CurrentState.bpm, LevelMetaComposerComponent.instance.CurrentState.lanes));
			// the layout's lanes, and its beat bars every half beat up the 720-high view
			Assert.Equal((4, 29), (Object.FindObjectsOfType<LayoutVisualizerLane>().Length, Object.FindObjectsOfType<LayoutVisualizerBar>().Length));
			Press(KeyCode.J);
			// With the video at time 0, J places a tap on lane 3 at beat 0. Other tests show F
			// gives lane 0 and G gives lane 1.
			Assert.Equal(new[] { (3, 0f) }, Active.Select(n => (n.lane, n.beat)));
		}

		[Fact]
		public void EditsNotesByKeyAndClick()
		{
			Open();
			// Moving the video to two beats makes the next key place its note at beat 2.
			ComposerVideoPlayer.instance.SetTime(2 * SecondsPerBeat);
			Press(KeyCode.G);
			Assert.Equal(new[] { (1, 2f) }, Active.Select(n => (n.lane, n.beat)));

			// Ctrl+Shift+click on lane 3 at beat 1 of the view adds a half-beat hold, selected.
			InputFeed.mousePosition = new Vector3(0, Screen.height * LayoutVisualizerComposerComponent.instance.CurrentState.beatSpace / 720f, 0);
			InputFeed.Hold(KeyCode.LeftControl, KeyCode.LeftShift);
			// The click goes to the lane object whose laneIndex is 3, so the lane picks the note
			// position from the mouse.
			UICamera.Click(Object.FindObjectsOfType<LayoutVisualizerLane>().Single(l => l.laneIndex == 3).gameObject);
			InputFeed.Release(KeyCode.LeftControl, KeyCode.LeftShift);
			Player.Run(1);
			var hold = Active.Single(n => n.lane == 3 && n.isChainRoot);
			Assert.Equal(1.5f, hold.next.Value.beat);

			// Click the tap to select it: Shift+1 flicks it, 4 makes it a 1-beat hold (no flick), A appends a segment.
			Object.FindObjectsOfType<NotesVisualizerNote>().Single(v => v.transform.localPosition.x == 75f).SendMessage("OnClick");
			Press(KeyCode.Alpha1, KeyCode.LeftShift);
			int id = Active.Single(n => n.lane == 1).id;
			Assert.Equal((true, 1), (Notes.rawData[id].isFlick, Notes.rawData[id].flickDirection));
			Press(KeyCode.Alpha4);
			Press(KeyCode.A);
			var root = Notes.rawData[id];
			// After 4 the tap is a hold from beat 2 to 3 and no longer a flick. A then appends a
			// segment half a beat later, at 3.5.
			Assert.Equal((false, 2f, 3f, 3.5f), (root.isFlick, root.beat, root.next.Value.beat, root.end.Value.beat));

			// The appended segment is selected: move it right and up a grid step, delete it.
			Press(KeyCode.RightArrow);
			Press(KeyCode.UpArrow);
			// Right moves the selected end from lane 1 to lane 2, and up moves it from beat 3.5 to
			// 4, half a beat.
			Assert.Equal((2, 4f), (Notes.rawData[id].end.Value.lane, Notes.rawData[id].end.Value.beat));
			Press(KeyCode.Backspace);
			// With the appended segment gone the hold ends at its earlier joint, beat 3.
			Assert.Equal(3f, Notes.rawData[id].end.Value.beat);
		}

		[Fact]
		public void PastesAtTheVideoBeatAfterTheStartOffset()
		{
			Open();
			// A length makes AddNote create a chain: lane 0 from beat 1 to 1.5, plus a tap on lane
			// 2 at beat 2.
			LevelNotesComposerComponent.instance.AddNote(0, 1f, 0.5f);
			LevelNotesComposerComponent.instance.AddNote(2, 2f);
			NotesVisualizerComposerComponent.instance.CurrentState.startOffset = 1f;
			NotesVisualizerComposerComponent.instance.CommitStateChange();
			Press(KeyCode.A, KeyCode.LeftControl);
			Press(KeyCode.C, KeyCode.LeftControl);
			// The start offset of 1 s is added, so the paste target is beat 8. The earliest copied
			// note, at beat 1, lands there, and everything shifts by 7 beats: 1→8, 1.5→8.5, 2→9.
			ComposerVideoPlayer.instance.SetTime(1f + 8 * SecondsPerBeat);
			Press(KeyCode.V, KeyCode.LeftControl);

			// The pasted notes are read back through the selection, which the paste leaves on
			// them.
			var pasted = NotesSelectionComposerComponent.instance.CurrentState.selectedNotes.Select(id => Notes.rawData[id]).ToArray();
			Assert.Equal(new[] { (0, 8f), (0, 8.5f), (2, 9f) }, pasted.Select(n => (n.lane, n.beat)).OrderBy(x => x.Item2));
			// Its segment links back, so deleting it leaves the pasted root a tap.
			var segment = pasted.Single(n => n.isChain && !n.isChainRoot);
			NotesSelectionComposerComponent.instance.SelectSingle(segment.id, false);
			Press(KeyCode.Backspace);
			// previousChainNoteId of the pasted segment points at the pasted root, not at the
			// copied original.
			Assert.False(Notes.rawData[segment.previousChainNoteId].isChain);
		}

		[Fact]
		public void SavesAndLoadsAProject()
		{
			Open();
			LevelNotesComposerComponent.instance.AddNote(1, 2f, 1f);
			LevelNotesComposerComponent.instance.AddNote(3, 4f);
			Notes.rawData[2].ConvertToFlick(3);
			LevelMetaComposerComponent.instance.CurrentState.bpm = 140;
			LevelMetaComposerComponent.instance.CommitStateChange();
			// Captures the chain links too, so the load must rebuild nextChainNoteId and not just
			// positions.
			var saved = Active.Select(n => (n.lane, n.beat, n.isChain, n.isFlick, n.flickDirection, n.nextChainNoteId)).ToArray();
			string folder = Path.Combine(Application.persistentDataPath, "song");
			MidiComposer.instance.Save(folder);

			bool loaded = false;
			// Load finishes asynchronously; its callback flips the flag, and RunUntil gives it at
			// most 10 frames.
			MidiComposer.instance.Load(folder, () => loaded = true);
			Player.RunUntil(() => loaded, 10);
			Assert.True(loaded);
			Assert.Equal(saved, Active.Select(n => (n.lane, n.beat, n.isChain, n.isFlick, n.flickDirection, n.nextChainNoteId)));
			Assert.Equal(140f, LevelMetaComposerComponent.instance.CurrentState.bpm);
			// A successful load records the folder as the last project folder.
			Assert.Equal(folder, MidiComposerSettings.LastProjectFolder);
		}

		// The launcher's run (J pressed on its first frame) ends as the player quits, which backs the project up.
		[Fact]
		public void SavesABackupOnQuitThatTheNextStartLoads()
		{
			InputFeed.Press(KeyCode.J);
			// The launcher's Main is found by reflection, as a non-public static method of the
			// Launcher assembly.
			var launcher = System.Type.GetType("Launcher, Launcher").GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			// Runs the composer scene for 10 frames and must return exit code 0. The J fed
			// beforehand lands on its first frame.
			Assert.Equal(0, launcher.Invoke(null, new object[] { new[] { "MidiComposer", "--frames", "10" } }));
			// Single fails unless exactly one backup project.tmc exists anywhere under the
			// Autosave folder.
			var backup = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "MidiComposer", "Autosave"), "project.tmc", SearchOption.AllDirectories).Single();

			// Reset clears the player so the scene opens fresh before the backup is loaded into
			// it.
			Player.Reset();
			Open();
			bool loaded = false;
			MidiComposer.instance.Load(Path.GetDirectoryName(backup), () => loaded = true);
			Player.RunUntil(() => loaded, 10);
			Assert.Equal(new[] { (3, 0f) }, Active.Select(n => (n.lane, n.beat)));
		}

		[Fact]
		public void ExportsEachVariantAndImportsItBack()
		{
			Open();
			var levelNotes = LevelNotesComposerComponent.instance;
			levelNotes.AddNote(0, 1f);
			levelNotes.AddNote(1, 2f, 1f);
			// AddNote returns the root's id, and nextChainNoteId indexes rawData, so the root's
			// segment can be moved to lane 2.
			int chained = levelNotes.AddNote(3, 2.5f, 0.5f);
			Notes.rawData[Notes.rawData[chained].nextChainNoteId].lane = 2;
			levelNotes.AddNote(2, 4f);
			Notes.rawData[Active.Last().id].ConvertToFlick(4);
			var expected = Active.Select(n => (n.lane, n.beat, n.isChain, n.isFlick, n.flickDirection)).ToArray();
			// Two variants are stored next to the current notes: a clone of them and an empty
			// collection.
			LevelVariantComposerComponent.instance.CurrentState.variants["5_2"] = Notes.Clone();
			LevelVariantComposerComponent.instance.CurrentState.variants["3_1"] = new LevelNotesCollection();

			LevelMetaComposerComponent.instance.CurrentState.bpm = 140;
			LevelMetaComposerComponent.instance.CommitStateChange();
			string folder = Path.Combine(Application.persistentDataPath, "MySongProject");
			bool exported = false;
			MidiExporter.Export(folder, () => exported = true);
			Player.RunUntil(() => exported, 5);
			var files = Directory.GetFiles(Path.Combine(folder, "export")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
			// Export names each file from the folder name cut to its first ten characters,
			// "MySongProj", plus a key count and difficulty.
			Assert.Equal(new[] { "MySongProj_4key_easy.midi", "MySongProj_5key_hard.midi" }, files);

			// Notes are cleared and bpm is set back to 128, so the import alone must bring back
			// both the notes and the exported 140 bpm.
			levelNotes.CurrentState.notes = new LevelNotesCollection();
			LevelMetaComposerComponent.instance.CurrentState.bpm = 128;
			bool imported = false;
			// After sorting, files[0] is the 4key_easy file.
			MidiImporter.Import(Path.Combine(folder, "export", files[0]), () => imported = true);
			Player.RunUntil(() => imported, 5);
			Assert.Equal(expected.OrderBy(n => n.beat), Active.Select(n => (n.lane, n.beat, n.isChain, n.isFlick, n.flickDirection)).OrderBy(n => n.beat));
			var root = Active.Single(n => n.lane == 3);
			// The imported chain keeps its lane change: its root is on lane 3 and its segment on
			// lane 2.
			Assert.Equal(2, root.next.Value.lane);
			Assert.Equal(140f, LevelMetaComposerComponent.instance.CurrentState.bpm);
		}

		// The dialog's OK and Cancel buttons send it OkClick and CancelClick.
		[Fact]
		public void AsksForATextWithOkAndCancel()
		{
			Open();
			string answer = "none";
			GenericInputDialog.Show("Song", text => answer = text);
			var dialog = Object.FindObjectOfType<GenericInputDialog>();
			Assert.Equal("Song", dialog.input.text);
			dialog.input.text = "Song 2";
			dialog.SendMessage("OkClick");
			Assert.Equal("Song 2", answer);
			Player.Run(1);

			// A null initial text shows as an empty input, and OK then returns an empty string,
			// not null.
			GenericInputDialog.Show(null, text => answer = text);
			dialog = Object.FindObjectOfType<GenericInputDialog>();
			Assert.Equal("", dialog.input.text);
			dialog.SendMessage("OkClick");
			Assert.Equal("", answer);
			Player.Run(1);

			GenericInputDialog.Show("Song", text => answer = text);
			// Cancel calls back with null, and after a frame the dialog is destroyed.
			Object.FindObjectOfType<GenericInputDialog>().SendMessage("CancelClick");
			Player.Run(1);
			Assert.Null(answer);
			Assert.Null(Object.FindObjectOfType<GenericInputDialog>());
		}

		[Fact]
		public void ScrollingIsOneUndoStepAndNoteEditsAreEachAndAllRedo()
		{
			Open();
			for (int i = 0; i < 3; ++i)
			{
				// Three frames of scrolling in a row must merge into a single undo step.
				InputFeed.scrollDelta = new Vector2(0, 1);
				Player.Run(1);
			}
			float scrolled = NotesVisualizerComposerComponent.instance.CurrentState.scroll;
			Press(KeyCode.F);
			Press(KeyCode.J);

			// Undo runs in reverse order: first the J note, then the F note, then the whole scroll
			// at once back to 0.
			Press(KeyCode.Z, KeyCode.LeftControl);
			Assert.Equal(new[] { 0 }, Active.Select(n => n.lane));
			Assert.Equal(scrolled, NotesVisualizerComposerComponent.instance.CurrentState.scroll);
			Press(KeyCode.Z, KeyCode.LeftControl);
			Press(KeyCode.Z, KeyCode.LeftControl);
			Assert.Empty(Active);
			Assert.Equal(0f, NotesVisualizerComposerComponent.instance.CurrentState.scroll);

			// Ctrl+Shift+Z redoes each step, and leaves the start offset (Shift+Z's nudge) alone.
			for (int i = 0; i < 3; ++i)
				Press(KeyCode.Z, KeyCode.LeftControl, KeyCode.LeftShift);
			Assert.Equal(new[] { 0, 3 }, Active.Select(n => n.lane));
			Assert.Equal(scrolled, NotesVisualizerComposerComponent.instance.CurrentState.scroll);
			Assert.Equal(0f, NotesVisualizerComposerComponent.instance.CurrentState.startOffset);
		}

		[Fact]
		public void ImportOfAFileThatIsNotMidiStopsOnceAndCallsBack()
		{
			Open();
			Press(KeyCode.J);
			string file = Path.Combine(Application.persistentDataPath, "notes.txt");
			File.WriteAllText(file, "not a midi file");
			int calls = 0;
			// The text file cannot be read as MIDI, yet the callback must run exactly once.
			MidiImporter.Import(file, () => calls++);
			Player.Run(3);
			// filePathToImport ends null after the failed import, and the existing J note is left
			// in place.
			Assert.Equal((1, null), (calls, MidiComposer.filePathToImport));
			Assert.Equal(new[] { (3, 0f) }, Active.Select(n => (n.lane, n.beat)));
		}

		[Fact]
		public void DeletingAChainRootDeletesItsSegmentsAndAnOccupiedSpotTakesNoNote()
		{
			Open();
			int root = LevelNotesComposerComponent.instance.AddNote(1, 0f, 1f);
			NotesSelectionComposerComponent.instance.SelectSingle(root, false);
			// A appends a segment to the selected hold, making three notes.
			Press(KeyCode.A);
			// G targets lane 1 at beat 0, where the root already sits, so no note is added and the
			// count stays at three.
			Press(KeyCode.G);
			Assert.Equal(3, Active.Length);

			NotesSelectionComposerComponent.instance.SelectSingle(root, false);
			// Deleting the root removes the whole chain, every segment with it.
			Press(KeyCode.Backspace);
			Assert.Empty(Active);
		}

		[Fact]
		public void ImportsMoreChainsThanTheSevenOctavesTheExportCycles()
		{
			Open();
			for (int i = 0; i < 10; ++i)
				LevelNotesComposerComponent.instance.AddNote(i % 4, i, 0.5f);
			string folder = Path.Combine(Application.persistentDataPath, "chains");
			MidiExporter.ExportNow(folder);
			LevelNotesComposerComponent.instance.CurrentState.notes = new LevelNotesCollection();
			MidiImporter.ImportNow(Directory.GetFiles(Path.Combine(folder, "export")).Single());

			var roots = Active.Where(n => n.isChainRoot).ToArray();
			Assert.Equal(Enumerable.Range(0, 10).Select(i => (i % 4, (float)i, i + 0.5f)), roots.Select(n => (n.lane, n.beat, n.end.Value.beat)));
			// Each chain comes back as a root plus one end, 10 × 2 = 20 notes.
			Assert.Equal(20, Active.Length);
		}

		// The eighth chain on the top lanes still fits MIDI's note range, so the export goes through.
		[Fact]
		public void ExportsAnEighthChainOnTheTopLanes()
		{
			Open();
			for (int i = 0; i < 9; ++i)
				LevelNotesComposerComponent.instance.AddNote(6 - i % 2, i, 0.5f);
			string folder = Path.Combine(Application.persistentDataPath, "top");
			MidiExporter.ExportNow(folder);
			LevelNotesComposerComponent.instance.CurrentState.notes = new LevelNotesCollection();
			MidiImporter.ImportNow(Directory.GetFiles(Path.Combine(folder, "export")).Single());

			var roots = Active.Where(n => n.isChainRoot).ToArray();
			Assert.Equal(Enumerable.Range(0, 9).Select(i => (6 - i % 2, (float)i)), roots.Select(n => (n.lane, n.beat)));
		}
	}
}
