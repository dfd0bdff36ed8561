/*
 * Owns the composer's editing session. On wake it adds every IComposerComponent type as a
 * component of one persistent object, maps each component's state type to it, and records their
 * states as the base undo entry. Edits arrive through Do as events made of states and are kept in
 * history and future stacks for undo and redo. OnEvent pushes each state to the component
 * registered for its type. Projects are saved and loaded as one binary file of serialized states;
 * loading reloads the scene and finishes in LateUpdate, which also runs queued export and import
 * requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Meldania.Engine;
using System.Reflection;

public class MidiComposer : MonoBehaviour
{
	public GameObject globalManagerPrefab;
	public GameObject[] componentPrefabs;
	/// <summary>
	/// Set in Awake; ReInit destroys the object and clears this field before reloading the scene.
	/// </summary>
	public static MidiComposer instance;
	/// <summary>
	/// True while OnEvent dispatches states; Do, Undo and Redo throw if they are called during that
	/// window.
	/// </summary>
	private bool Firing;
	private const int SaveVersion = 1;
	/// <summary>
	/// Static, so the global manager and locale set-up happen once per run even though ReInit
	/// creates a new composer on each load.
	/// </summary>
	private static bool firstInstance = true;

	List<ComposerComponent> allComponents = new List<ComposerComponent>();
	Dictionary<Type, ComposerComponent> stateToComponent = new Dictionary<Type, ComposerComponent>();
	/// <summary>
	/// History holds applied events, with element 0 being the base entry; future holds undone
	/// events until a new Do clears it.
	/// </summary>
	List<ComposingEvent> eventsHistory = new List<ComposingEvent>();
	List<ComposingEvent> eventsFuture = new List<ComposingEvent>();

	private static void ReInit()
	{
		// The object is DontDestroyOnLoad, so it is destroyed explicitly before the scene is
		// loaded again.
		DestroyImmediate(instance.gameObject);
		instance = null;
		SceneManager.LoadScene(nameof(MidiComposer));
	}

	/// <summary>
	/// Compares each prefab's name with the type's short name and returns null when none matches.
	/// </summary>
	public GameObject SearchPrefab<T>()
	{
		foreach (var prefab in componentPrefabs)
		{
			if (prefab.name == typeof(T).Name)
				return prefab;
		}
		return null;
	}

	void Awake()
	{
		instance = this;

		DontDestroyOnLoad(gameObject);

		if (firstInstance)
		{
			var go = Instantiate(globalManagerPrefab);
			LocaleSetting.Init(string.Empty, null);
			firstInstance = false;
		}

		CreateComponents();
		InitComponents();
	}

	private void CreateComponents()
	{
		// Each type implementing IComposerComponent is added as a component on this object.
		var allUserClasses = AttributeHelper.GetTypesImplementInterface<IComposerComponent>();
		foreach (var userClass in allUserClasses)
		{
			var instance = gameObject.AddComponent(userClass) as ComposerComponent;
			allComponents.Add(instance);
		}
	}

	private void InitComponents()
	{
		var initEvent = new ComposingEvent();
		foreach (var component in allComponents)
		{
			component.InitializeComposerComponent_INTERNAL();
			// Only components whose direct base is a generic with exactly one type argument get a
			// state mapping, keyed by that argument. Two components with the same state type make
			// Dictionary.Add throw.
			if (component.GetType().BaseType.IsGenericType)
			{
				var types = component.GetType().BaseType.GetGenericArguments();
				if (types.Length == 1)
				{
					stateToComponent.Add(types[0], component);
					initEvent.AddState(component.GetCurrentState);
				}
			}
		}
		// This first event becomes the base entry that undo falls back to.
		Do(initEvent);
	}

	void OnDestroy()
	{
		foreach (var component in allComponents)
		{
			component.DeinitializeComposerComponent_INTERNAL();
			Destroy(component);
		}
		allComponents.Clear();
	}

	public IEnumerable<ComposerComponent> AllComponents { get { return allComponents; } }

	void OnUndoEvent(ComposingEvent composingEvent)
	{
		// Restores the popped event's state types from the newest remaining history event that
		// matches them, or else from the base event filtered to those types. For example, if no
		// remaining event matches an undone layout edit, the base layout is restored.
		var last = SearchHistory(composingEvent);
		if (last != null)
		{
			OnEvent(last, null);
		}
		else
		{
			OnEvent(BaseHistory, BaseHistory.FilterStatesTypeMatchWith(composingEvent));
		}
	}

	void OnEvent(ComposingEvent composingEvent, IEnumerable<IComposerState> states = null)
	{
		if (states == null)
			states = composingEvent.states;
		Firing = true;
		composingEvent.Firing = true;
		foreach (var state in states)
		{
			if (stateToComponent.ContainsKey(state.GetType()))
				stateToComponent[state.GetType()].UpdateState_INTERNAL(composingEvent, state.Clone());
		}
		Firing = false;
		composingEvent.Firing = false;
	}

	ComposingEvent SearchHistory(ComposingEvent composingEvent)
	{
		for (int i = eventsHistory.Count - 1; i >= 0; --i)
		{
			if (eventsHistory[i].IsStateTypesMatchesWith(composingEvent))
				return eventsHistory[i];
		}
		return null;
	}

	ComposingEvent BaseHistory { get { return eventsHistory[0]; } }
	ComposingEvent RecentHistory { get { return eventsHistory[eventsHistory.Count - 1]; } }
	ComposingEvent RecentFuture { get { return eventsFuture[eventsFuture.Count - 1]; } }

	ComposingEvent PopHistory() { var ret = RecentHistory; eventsHistory.RemoveAt(eventsHistory.Count - 1); return ret; }
	ComposingEvent PopFuture() { var ret = RecentFuture; eventsFuture.RemoveAt(eventsFuture.Count - 1); return ret; }

	void ClearHistory() { eventsHistory.Clear(); eventsFuture.Clear(); }

	public void Do(ComposingEvent composingEvent, bool forceStackable = false)
	{
		if (Firing)
			throw new Exception("can't change state when firing event");

		// Any new edit discards the redo stack.
		eventsFuture.Clear();
		// When the latest entry is stackable with the new event, the new states are copied into
		// it, so a run of such edits is undone as one step.
		if (eventsHistory.Count > 0 && RecentHistory.IsStackableWith(composingEvent, forceStackable))
		{
			composingEvent.CopyStatesTo(RecentHistory);//merge to stackable
		}
		else
		{
			eventsHistory.Add(composingEvent);
		}
		OnEvent(composingEvent);
	}

	public void Do(IComposerState state, bool forceStackable = false)
	{
		if (Firing)
			throw new Exception("can't change state when firing event : " + state.GetType().Name);

		var e = new ComposingEvent();
		e.AddState(state);
		Do(e, forceStackable);
	}

	public void Undo()
	{
		if (Firing)
			throw new Exception("can't change state when firing event");

		// The base entry is never popped, so undo stops at the initial state; after the popped
		// event's types are restored, the new latest entry is replayed.
		if (eventsHistory.Count > 1)
		{
			var e = PopHistory();
			eventsFuture.Add(e);

			OnUndoEvent(e);
			OnEvent(RecentHistory);
		}
	}

	public void Redo()
	{
		if (Firing)
			throw new Exception("can't change state when firing event");

		if (eventsFuture.Count > 0)
		{
			var e = PopFuture();
			eventsHistory.Add(e);

			OnEvent(e);
		}
	}

	public void Save(string folder, bool recordLastProjectFolder = true)
	{
		LevelVariantComposerComponent.instance.CacheActiveVariant();
		var fileWhole = Path.Combine(folder, "project.tmc");
		FileIOHelper.EnsureDirectory(fileWhole);
		var fileStream = File.OpenWrite(fileWhole);
		BinaryWriter binaryWriter = new BinaryWriter(fileStream);

		// Layout is the save version, the component count, then for each component its state type
		// name, state serialize version and payload; PrivateLoad reads them back in this order.
		binaryWriter.Write(SaveVersion);
		binaryWriter.Write(allComponents.Count);
		foreach (var component in allComponents)
		{
			IComposerState state = component.GetCurrentState;
			binaryWriter.Write(state.GetType().Name);
			binaryWriter.Write(state.SerializeVersion);
			state.SerializeTo(binaryWriter);
		}
		binaryWriter.Close();
		fileStream.Close();
		fileStream.Dispose();

		// Backups pass false so they do not replace the remembered project folder.
		if (recordLastProjectFolder)
			MidiComposerSettings.LastProjectFolder = folder;
	}

	public static string ActiveProjectFolder { get; private set; }
	public static string ActiveProjectName
	{
		get
		{
			if (string.IsNullOrEmpty(ActiveProjectFolder))
				return null;
			return Path.GetFileName(ActiveProjectFolder);
		}
	}

	/// <summary>
	/// Pending requests are static so they outlive the scene reload in ReInit; LateUpdate runs each
	/// one, clears it and calls its callback once.
	/// </summary>
	public static string projectPathToLoad;
	public static Action projectPathToLoadCallback;
	public static string folderPathToExport;
	public static Action folderPathToExportCallback;
	public static string filePathToImport;
	public static Action filePathToImportCallback;

	void LateUpdate()
	{
		if (!string.IsNullOrEmpty(projectPathToLoad))
		{
			PrivateLoad(projectPathToLoad);
			projectPathToLoad = null;
			if (projectPathToLoadCallback != null)
			{
				projectPathToLoadCallback();
				projectPathToLoadCallback = null;
			}
		}

		if (!string.IsNullOrEmpty(folderPathToExport))
		{
			MidiExporter.ExportNow(folderPathToExport);
			folderPathToExport = null;
			if (folderPathToExportCallback != null)
			{
				folderPathToExportCallback();
				folderPathToExportCallback = null;
			}
		}

		if (!string.IsNullOrEmpty(filePathToImport))
		{
			MidiImporter.ImportNow(filePathToImport);
			filePathToImport = null;
			if (filePathToImportCallback != null)
			{
				filePathToImportCallback();
				filePathToImportCallback = null;
			}
		}
	}

	public void Load(string folder, Action callback = null)
	{
		// The current object is destroyed before the request is stored; the reloaded composer
		// picks the request up in its LateUpdate.
		ReInit();
		projectPathToLoad = folder;
		projectPathToLoadCallback = callback;
	}

	private void PrivateLoad(string folder)
	{
		ActiveProjectFolder = folder;
		MidiComposerSettings.LastProjectFolder = folder;

		// Every component first gets a fresh default state, then the history is cleared so that
		// reset cannot be undone.
		var structure = new ComposingEvent();
		foreach (var comp in allComponents)
		{
			structure.AddState(Activator.CreateInstance(comp.GetCurrentState.GetType()) as IComposerState);
		}

		Do(structure);
		ClearHistory();

		var initEvent = new ComposingEvent();
		var fileWhole = Path.Combine(folder, "project.tmc");
		if (File.Exists(fileWhole))
		{
			var fileStream = File.OpenRead(fileWhole);
			BinaryReader binaryReader = new BinaryReader(fileStream);

			var saveVersion = binaryReader.ReadInt32();
			var stateCount = binaryReader.ReadInt32();
			for (int i = 0; i < stateCount; ++i)
			{
				string stateName = binaryReader.ReadString();
				var stateType = Type.GetType(stateName);
				// An unknown type name stops reading, since the size of its payload is not known.
				if (stateType == null || !stateToComponent.ContainsKey(stateType))
					break;
				if (stateType != null)
				{
					if (stateToComponent.ContainsKey(stateType))
					{
						int version = binaryReader.ReadInt32();
						// Deserializes into the component's existing state object and adds it to
						// the event that becomes the new base entry.
						stateToComponent[stateType].GetCurrentState.DeserializeFrom(binaryReader, version);
						initEvent.AddState(stateToComponent[stateType].GetCurrentState);
					}
				}
			}
			binaryReader.Close();
			fileStream.Close();
			fileStream.Dispose();

			Do(initEvent);
		}
		else
		{
			// With no project file, the scene is reloaded with no pending load.
			ReInit();
		}
	}

	public void Backup()
	{
		LevelVariantComposerComponent.instance.CacheActiveVariant();

		// The path is the persistent data folder, then MidiComposer, Autosave, the long date with
		// invalid path characters replaced by spaces, and the long time with colons turned into
		// dashes.
		string backupFolder = Application.persistentDataPath;
		backupFolder = Path.Combine(backupFolder, "MidiComposer");
		backupFolder = Path.Combine(backupFolder, "Autosave");
		var invalidChars = Path.GetInvalidPathChars();
		var backupDate = DateTime.Now.ToLongDateString();
		foreach (var chr in invalidChars)
			backupDate = backupDate.Replace(chr, ' ');
		var backupTime = DateTime.Now.ToLongTimeString().Replace(':', '-');
		backupFolder = Path.Combine(backupFolder, backupDate);
		backupFolder = Path.Combine(backupFolder, backupTime);

		Save(backupFolder, false);
	}

	void OnLevelWasLoaded(int i)
	{
		// The object persists across scenes, so it is active only in the scene named after this
		// class.
		gameObject.SetActive(Application.loadedLevelName == nameof(MidiComposer));
	}
}
