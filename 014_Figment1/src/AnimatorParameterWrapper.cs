using System;
using System.Globalization;
using ZaldeLix.Identifiable;
using UnityEngine;

/// <summary>
/// Wraps an animator parameter, which tolerates differences between the parameter enum and the animator parameters.
/// Passing an integer value which doesnt correspond to the enum values is tolerated.
/// Adding to the enum values is tolerated as long as an animator parameter of the new enum value exists.
/// The above is not working if an enum value is deleted, renamed or moved as the animator parameters are using their names, not their indices.
/// </summary>
/// <typeparam name="T">The enum to wrap the animator parameter with.</typeparam>
public sealed class AnimatorParameterWrapper<T> where T : struct, IComparable, IConvertible, IFormattable
{
    private ControlledAnimator controlledAnimator;
    private int[] enumToHash;
    private int offset;

    public AnimatorParameterWrapper(ControlledAnimator animator)
    {
        if (!typeof(T).IsEnum)
        {
            Log.ErrorNoContext("{0} is not an enum", typeof(T).Name);
            return;
        }

        int minValue = int.MaxValue;
        int maxValue = int.MinValue;

        var values = Enum.GetValues(typeof(T));
        T[] enumValues = new T[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            T name = (T)values.GetValue(i);
            minValue = Mathf.Min(minValue, name.ToInt32(NumberFormatInfo.InvariantInfo));
            maxValue = Mathf.Max(maxValue, name.ToInt32(NumberFormatInfo.InvariantInfo));
            enumValues[i] = name;
        }

        // offset stores the shift for negative enum values, and the indexing below uses
        // it.
        offset = -minValue;
        // The table covers min to max, so sparse enums leave gaps holding 0; values 0, 2 and 5
        // give six slots.
        enumToHash = new int[maxValue - minValue + 1];
        foreach (var parameter in enumValues)
        {
            // Parameters are found by their enum name, so renaming an enum member breaks the link
            // to the animator parameter.
            var nameHash = Animator.StringToHash(parameter.ToString());
            // The offset shifts negative enum values to an index of zero or above.
            enumToHash[parameter.ToInt32(NumberFormatInfo.InvariantInfo) + offset] = nameHash;
            if (!animator.HasParameter(nameHash))
            {
                Log.ErrorNoContext("{0} does not have parameter {1} ({2})", animator, parameter, nameHash);
            }
        }

        controlledAnimator = animator;
    }

    public void SetBool(int name, bool value)
    {
        controlledAnimator.SetBool(ToHash(name), value);
    }

    public bool GetBool(int name)
    {
        return controlledAnimator.GetBool(ToHash(name));
    }

    public void SetInt(int name, int value)
    {
        controlledAnimator.SetInteger(ToHash(name), value);
    }

    public int GetInt(int name)
    {
        return controlledAnimator.GetInteger(ToHash(name));
    }

    public void SetTrigger(int name)
    {
        controlledAnimator.SetTrigger(ToHash(name));
    }

    public void ResetTrigger(int name)
    {
        controlledAnimator.ResetTrigger(ToHash(name));
    }

    public void SetFloat(int name, float value)
    {
        controlledAnimator.SetFloat(ToHash(name), value);
    }

    public void SetFloat(int name, float value, float dampTime, float deltaTime)
    {
        controlledAnimator.SetFloat(ToHash(name), value, dampTime, deltaTime);
    }

    public float GetFloat(int name)
    {
        return controlledAnimator.GetFloat(ToHash(name));
    }

    public void SetBool(T name, bool value) => SetBool(name.ToInt32(NumberFormatInfo.InvariantInfo), value);

    public void SetInt(T name, int value) => SetInt(name.ToInt32(NumberFormatInfo.InvariantInfo), value);

    public void SetTrigger(T name) => SetTrigger(name.ToInt32(NumberFormatInfo.InvariantInfo));

    public void ResetTrigger(T name) => ResetTrigger(name.ToInt32(NumberFormatInfo.InvariantInfo));

    public bool GetBool(T name) => GetBool(name.ToInt32(NumberFormatInfo.InvariantInfo));

    public float GetFloat(T name) => GetFloat(name.ToInt32(NumberFormatInfo.InvariantInfo));

    public void SetFloat(T name, float value) => SetFloat(name.ToInt32(NumberFormatInfo.InvariantInfo), value);

    /// <summary>
    /// Converts the passed enum value to the underlying hash of the parameter.
    /// </summary>
    /// <param name="name">Name/Index of an enum value.</param>
    /// <returns>The hash of the parameter.</returns>
    private int ToHash(int name)
    {
        // An out-of-range value logs an error and returns hash 0.
        int slot = name + offset;
        if (slot >= 0 && slot < enumToHash.Length)
        {
            return enumToHash[slot];
        }

        Log.ErrorNoContext("Value {0} is not a valid parameter.", name);
        return 0;
    }
}
