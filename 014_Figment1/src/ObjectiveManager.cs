/*
 * Singleton holding the current objective text, a progress counter and objective data.
 * SetObjective accepts a new objective only when its progress is not below the stored progress. It
 * then notifies subscribers and sends a progress analytic. After a save is loaded the current
 * objective is replayed to subscribers. State is written and read as data, then text, then
 * progress, and the manager is created on demand and kept under the persistent root.
 */
using System;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using Figment;
using ZaldeLix.LegacyManagers;

public sealed class ObjectiveManager : MonoBehaviour, IStateClearable
{
	[LocalizationMigration("objective")]
	public Localization LOCALIZATION_objective = (Localization)string.Empty;

	public LocalizationID objective;

	private SafeAction<string, bool, ObjectiveData> onObjectiveChanged = new SafeAction<string, bool, ObjectiveData>();

	public short objectiveProgress;

	public ObjectiveData latestObjectiveData;

	private static ObjectiveManager instance;

	public static ObjectiveManager Instance
	{
		get
		{
			EnsureExistence();
			return instance;
		}
	}

	public static bool HasInstance => instance != null;

	public static Localization Objective => Instance.LOCALIZATION_objective;

	/// <summary>
	/// Subscribing creates the manager if needed, while unsubscribing never creates one.
	/// </summary>
	public static event Action<string, bool, ObjectiveData> OnObjectiveChanged
	{
		add
		{
			Instance.onObjectiveChanged.Subscribe(value);
		}
		remove
		{
			if (HasInstance)
			{
				Instance.onObjectiveChanged.Unsubscribe(value);
			}
		}
	}

	/// <summary>
	/// A duplicate is destroyed and returns before subscribing, so only the kept instance listens
	/// for post-load.
	/// </summary>
	private void Start()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
		else if (instance != this)
		{
			this.Warning("Multiple Objective Managers in scene.");
			UnityEngine.Object.Destroy(this);
			return;
		}
		SaveManager.OnPostLoad += HandlePostLoad;
	}

	private void HandlePostLoad()
	{
		onObjectiveChanged.Invoke((string)LOCALIZATION_objective, false, latestObjectiveData);
	}

	public static void EnsureExistence()
	{
		if (!(instance != null))
		{
			ObjectiveManager objectiveManager = UnityEngine.Object.FindObjectOfType<ObjectiveManager>();
			if (objectiveManager == null)
			{
				GameObject managerObject = new GameObject("ObjectiveManager", typeof(ObjectiveManager));
				objectiveManager = managerObject.GetComponent<ObjectiveManager>();
			}
			instance = objectiveManager;
			objectiveManager.Initialize();
		}
	}

	private void Initialize()
	{
		objective = LocalizationID.EMPTY;
		// short.MinValue lets any first objective pass the progress check.
		objectiveProgress = short.MinValue;
		base.transform.parent = ManagerRoot.PersistentRoot;
	}

	public static bool SetObjective(string objective, short objectiveProgress, bool notify, ObjectiveData data)
	{
		return Instance.SetObjectiveInternal(objective, objectiveProgress, notify, data);
	}

	private bool SetObjectiveInternal(string objective, short objectiveProgress, bool notify, ObjectiveData data)
	{
		// Equal progress is accepted, so an objective can be replaced within the same stage.
		if (objectiveProgress >= this.objectiveProgress)
		{
			latestObjectiveData = data;
			// A null objective is stored as empty text, but subscribers still receive the string
			// as passed.
			LOCALIZATION_objective = (Localization)(objective ?? string.Empty);
			this.objectiveProgress = objectiveProgress;
			onObjectiveChanged.Invoke(objective, notify, data);
			AnalyticsManager.SendEvent(Analytic.GameProgress, ("progress", (object)this.objectiveProgress));
			return true;
		}
		return false;
	}

	public void GetState(ZaldeLix.State.IWriter writer)
	{
		// The write order here must match the read order in SetState.
		latestObjectiveData.GetState(writer);
		// Empty text is saved as "INVALID"; SetState reads it back as empty text.
		writer.Write((LOCALIZATION_objective.IsNullOrEmpty ? "INVALID" : LOCALIZATION_objective.ToString()));
		writer.Write(objectiveProgress);
	}

	public void SetState(ZaldeLix.State.IReader reader)
	{
		latestObjectiveData.SetState(reader);
		string objectiveText = reader.ReadString();
		LOCALIZATION_objective = (Localization)(objectiveText == "INVALID" ? string.Empty : objectiveText);
		objectiveProgress = reader.ReadInt16();
	}

	public void ClearState()
	{
		// Progress resets to 0, not to short.MinValue, so after a clear an objective with progress
		// -1 is rejected.
		objectiveProgress = 0;
		objective = LocalizationID.EMPTY;
		LOCALIZATION_objective = (Localization)string.Empty;
		latestObjectiveData = default(ObjectiveData);
	}
}
