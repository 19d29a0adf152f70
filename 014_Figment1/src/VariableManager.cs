/*
 * Holds byte-valued game variables in a singleton array indexed by the Variable enum value.
 * VariableCondition compares one variable's current value against a constant.
 * VariableConditionCollection combines its conditions with AND, and VariableManager.Get supplies
 * the left-hand value for every comparison. The array is sized from the largest enum value when
 * the manager initializes. ClearState rebuilds it with every variable at zero. Save data is
 * sparse: a count followed by index/value pairs for the non-zero variables only.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using System;
using UnityEngine;
using ZaldeLix.LegacyManagers;

/// <summary>
/// An enumeration of the different comparisons that can be made on variables.
/// </summary>
public enum VariableComparison
{
    IsEqualTo,
    IsNotEqualTo,
    IsLessThan,
    IsGreaterThan,
    IsLessThanOrEqualTo,
    IsGreaterThanOrEqualTo
}

/// <summary>
/// A comparison of a single variable against a value.
/// </summary>
[Serializable]
public sealed class VariableCondition
{
    public Variable variable;
    public VariableComparison comparison;
    public byte value;

    /// <summary>
    /// Default constructor, used by serializers.
    /// </summary>
    public VariableCondition()
    {
        // Default is "KettleGuy01 equals 0".
        variable = Variable.KettleGuy01;
        comparison = VariableComparison.IsEqualTo;
        value = 0;
    }

    /// <summary>
    /// Returns true if the condition is satisfied, false otherwise.
    /// </summary>
    public bool IsConditionSatisfied()
    {
        // The variable's current value is the left operand and the stored value the right. For
        // example, IsLessThan with value 3 passes while the variable is 0, 1 or 2.
        return Compare(VariableManager.Get(variable), value, comparison);
    }
    public static bool Compare(byte left, byte right, VariableComparison comparison)
    {
        switch (comparison)
        {
            case VariableComparison.IsEqualTo:
                return left == right;
            case VariableComparison.IsNotEqualTo:
                return left != right;
            case VariableComparison.IsLessThan:
                return left < right;
            case VariableComparison.IsGreaterThan:
                return left > right;
            case VariableComparison.IsLessThanOrEqualTo:
                return left <= right;
            case VariableComparison.IsGreaterThanOrEqualTo:
                return left >= right;
            default:
                // An enum value outside the six listed comparisons counts as unsatisfied.
                return false;
        }
    }
}

/// <summary>
/// An array of <see cref="VariableCondition"/> that all have to be true in order for the collection to be true.
/// </summary>
[Serializable]
public sealed class VariableConditionCollection
{
    public string name;
    public VariableCondition[] conditions;

    public VariableConditionCollection() : this("Conditions") { }
    public VariableConditionCollection(string name)
    {
        this.name = name;
        // An empty array counts as satisfied, since AreConditionsSatisfied starts from true.
        conditions = new VariableCondition[0];
    }
    public bool AreConditionsSatisfied()
    {
        bool valid = true;
        if (conditions != null)
        {
            // Stops at the first failed condition. Null entries are skipped, and a null array is
            // treated like an empty one.
            for (int i = 0; i < conditions.Length && valid; i++)
            {
                if (conditions[i] != null)
                    valid &= conditions[i].IsConditionSatisfied();
            }
        }
        return valid;
    }
}

/// <summary>
/// Stores basic variables.
/// </summary>
public sealed class VariableManager : MonoBehaviour, IStateClearable
{
    private static VariableManager instance;
    public static VariableManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

	private void Start()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
		else if (instance != this)
		{
			this.Warning("Multiple Variable Manager in scene.");
			Destroy(this);
		}
	}

    public static bool Exists => instance != null;

    public static void EnsureExistence()
    {
        if (Exists) return;

        VariableManager manager = FindObjectOfType<VariableManager>();
        if (manager == null)
        {
            GameObject go = new GameObject(nameof(VariableManager), typeof(VariableManager));
            manager = go.GetComponent<VariableManager>();
        }
        instance = manager;
        manager.Initialize();
    }

    private byte[] variables;
    private void Initialize()
    {
        Array variableEnum = Enum.GetValues(typeof(Variable));
        byte maxEntry = 0;
        for (int i = 0; i < variableEnum.Length; i++) {
            // Array length is the largest enum value plus one. For example, values 0 to 5 give 6
            // slots, and any gaps in the numbering leave unused slots.
            maxEntry = Math.Max(maxEntry, (byte)variableEnum.GetValue(i));
        }
        // A new array starts all zero, so every variable reads 0 until set.
        variables = new byte[maxEntry + 1];
        transform.parent = ManagerRoot.PersistentRoot;
    }

    public static byte Get(Variable variable) => Instance.GetInstance(variable);
    public static void Set(Variable variable, byte value) => Instance.SetInstance(variable, value);
    public static void SetState(IReader reader)=> Instance.SetStateInstance(reader);
    public static void GetState(IWriter writer) => Instance.GetStateInstance(writer);

    private void SetStateInstance(IReader reader)
    {
        // Cleared first, so variables missing from the save come back as 0 rather than keeping
        // their old values.
        for (int i = 0; i < variables.Length; i++)
        {
            variables[i] = 0;
        }
        byte saveLength = reader.ReadByte();
        for (byte i = 0; i < saveLength; i++)
        {
            byte index = reader.ReadByte();
            // Each stored index must be below variables.Length. Values restored here do not go
            // through SetInstance, so no analytics call is made.
            variables[index] = reader.ReadByte();
        }
    }

    private void GetStateInstance(IWriter writer)
    {
        byte saveCount = 0;
        for (byte i = 0; i < variables.Length; i++)
        {
            if (variables[i] != 0)
                saveCount++;
        }

        // For example, variables [0, 3, 0, 7] write 2, then 1, 3, then 3, 7.
        writer.Write(saveCount);
        for (byte i = 0; i < variables.Length; i++)
        {
            if (variables[i] != 0)
            {
                writer.Write(i);
                writer.Write(variables[i]);
            }
        }
    }

    private byte GetInstance(Variable variable)
    {
        return variables[(byte)variable];
    }

    private void SetInstance(Variable variable, byte value)
    {
        variables[(byte)variable] = value;
        // Every Set is reported to analytics, including one that writes the value already held.
        AnalyticsManager.OnVariableChanged(variable, value);
    }

    #region ## INTERFACE METHODS ##

    public void ClearState()
    {
        // Reruns Initialize, which replaces the array with a fresh zeroed one and reparents under
        // the persistent root again.
        this.Initialize();
    }
    #endregion
}
