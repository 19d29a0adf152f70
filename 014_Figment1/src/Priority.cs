/*
 * Orders items by two float keys: primary first, with secondary breaking ties, and smaller values
 * sorting earlier in CompareTo. Equality compares both floats exactly. Read and Write store the
 * pair as two singles, primary first. The time-offset variants store primary relative to Time.time
 * and restore it against the current time, so a time-based priority keeps its remaining offset
 * across save and load.
 */
using System;
using ZaldeLix.State;
using UnityEngine;

public struct Priority : IComparable<Priority>
{
    /// <summary>
    /// Both keys are at float.MaxValue, so it sorts after any priority with smaller keys.
    /// </summary>
    public static readonly Priority NONE = new Priority(float.MaxValue, float.MaxValue);

    public float primaryNiceness;
    public float secondaryNiceness;

    public Priority(float time) : this(time, 0f)
    {
    }

    public Priority(float time, float index)
    {
        primaryNiceness = time;
        secondaryNiceness = index;
    }

    #region Overriden Methods

    public static bool operator ==(Priority a, Priority b)
    {
        return Equals(a, b);
    }

    public static bool operator !=(Priority a, Priority b)
    {
        return !Equals(a, b);
    }

    public static bool Equals(Priority a, Priority b)
    {
        return (a.primaryNiceness == b.primaryNiceness) && (a.secondaryNiceness == b.secondaryNiceness);
    }

    public static int Compare(Priority a, Priority b)
    {
        int timeComparer = a.primaryNiceness.CompareTo(b.primaryNiceness);
        if (timeComparer == 0)
        {
            timeComparer = a.secondaryNiceness.CompareTo(b.secondaryNiceness);
        }

        return timeComparer;
    }

    public override bool Equals(object obj)
    {
        if (obj == null || !(obj is Priority))
        {
            return false;
        }

        var other = (Priority)obj;
        return Equals(this, other);
    }

    public override int GetHashCode()
    {
        return primaryNiceness.GetHashCode() ^ secondaryNiceness.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}", primaryNiceness, secondaryNiceness);
    }

    public int CompareTo(Priority other)
    {
        return Compare(this, other);
    }

    #endregion

    #region State

    public static Priority ReadWithTimeOffset(IReader reader)
    {
        return Read(reader, Time.time);
    }

    public static Priority Read(IReader reader)
    {
        return Read(reader, 0);
    }

    private static Priority Read(IReader reader, float primaryOffset)
    {
        // Arguments are evaluated left to right, so primary is read first, matching the order used
        // by Write.
        return new Priority(reader.ReadSingle() + primaryOffset, reader.ReadSingle());
    }

    /// <summary>
    /// A primary of 105 written at Time.time 100 is stored as 5; read back when Time.time is 20, it
    /// becomes 25.
    /// </summary>
    public void WriteWithTimeOffset(IWriter writer)
    {
        Write(this, writer, -Time.time);
    }

    public void Write(IWriter writer)
    {
        Write(this, writer, 0);
    }

    private static void Write(Priority priority, IWriter writer, float primaryOffset)
    {
        writer.Write(priority.primaryNiceness + primaryOffset);
        writer.Write(priority.secondaryNiceness);
    }

    #endregion
}
