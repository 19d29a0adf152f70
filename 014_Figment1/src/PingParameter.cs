/*
 * Holds one ping's argument as a tagged value. parameterType picks which typed field counts, and
 * ToString, Read and Write ignore the other fields. Senders build instances through the
 * constructors, and receivers check parameterType before using a field. Read and Write turn an
 * instance into a type byte followed by the selected field's payload. The pingableTarget reference
 * is never written or read, so a parameter that goes through Write and then Read comes back with a
 * null target.
 */
using System;
using ZaldeLix.State;
using UnityEngine;

// This class stores the parameter of a single ping, holding the target and the value passed to it
[Serializable]
public sealed class PingParameter
{
    /// <summary>
    /// Receiver reference kept alongside the value. Clone shares it, and Read and Write leave it
    /// out.
    /// </summary>
    public PingableStateBehaviour pingableTarget = null;
    public PingParameterType parameterType;
    public bool boolParameter = false;
    public PlayDirection playDirectionParameter = PlayDirection.Forward;
    public int intParameter = 0;
    public PlayControls playControlsParameter = PlayControls.Play;
    public float floatParameter = 0.0f;
    public VariableModification variableModificationParameter = VariableModification.Increment;
    public bool boolParameterExtra1 = false;
    public bool boolParameterExtra2 = false;

    /// <summary>
    /// Copies every field into a new instance, including the slots the type does not use. The
    /// pingableTarget reference is shared with the original.
    /// </summary>
    public PingParameter Clone()
    {
        return new PingParameter(pingableTarget, parameterType, boolParameter, playDirectionParameter, intParameter,
            playControlsParameter, floatParameter, variableModificationParameter, boolParameterExtra1, boolParameterExtra2);
    }

    /// <summary>
    /// Yields a None parameter with every slot at its default. Read starts from this and fills in
    /// only the selected slot.
    /// </summary>
    public PingParameter() :
        this(null, PingParameterType.None, false, PlayDirection.Forward, 0, PlayControls.Play, 0.0f, VariableModification.Increment, false, false)
    {
    }

    /// <summary>
    /// Shortcut for a Bool parameter with no target. For example, new PingParameter(false) gives
    /// parameterType Bool and boolParameter false.
    /// </summary>
    public PingParameter(bool parameter) :
        this(null, PingParameterType.Bool, parameter, PlayDirection.Forward, 0, PlayControls.Play, 0.0f, VariableModification.Increment, false, false)
    {
    }

    /// <summary>
    /// Optional arguments let callers set just the slot that matches parameterType, such as
    /// (target, PingParameterType.Int, intParameter: 3). The rest keep the same defaults as the
    /// field initialisers.
    /// </summary>
    public PingParameter(
        PingableStateBehaviour pingableTarget,
        PingParameterType parameterType,
        bool boolParameter = false,
        PlayDirection playDirectionParameter = PlayDirection.Forward,
        int intParameter = 0,
        PlayControls playControlsParameter = PlayControls.Play,
        float floatParameter = 0.0f,
        VariableModification variableModificationParameter = VariableModification.Increment,
        bool boolParameterExtra1 = false,
        bool boolParameterExtra2 = false
    )
    {
        this.pingableTarget = pingableTarget;
        this.parameterType = parameterType;
        this.boolParameter = boolParameter;
        this.playDirectionParameter = playDirectionParameter;
        this.intParameter = intParameter;
        this.playControlsParameter = playControlsParameter;
        this.floatParameter = floatParameter;
        this.variableModificationParameter = variableModificationParameter;
        this.boolParameterExtra1 = boolParameterExtra1;
        this.boolParameterExtra2 = boolParameterExtra2;
    }


    /// <summary>
    /// Formats only the slot that parameterType selects, so a Float parameter that also holds
    /// intParameter 7 prints the float. None and Reset print fixed words, and any value outside the
    /// listed cases prints Unknown.
    /// </summary>
    public override string ToString()
    {
        switch (parameterType)
        {
            case PingParameterType.None:
                return "None";

            case PingParameterType.BoolExtra1:
                return boolParameterExtra1.ToString();

            case PingParameterType.BoolExtra2:
                return boolParameterExtra2.ToString();

            case PingParameterType.Bool:
                return boolParameter.ToString();

            case PingParameterType.PlayDirection:
                return playDirectionParameter.ToString();

            case PingParameterType.Int:
                return intParameter.ToString();

            case PingParameterType.Reset:
                return "Reset";

            case PingParameterType.PlayControls:
                return playControlsParameter.ToString();

            case PingParameterType.Float:
                return floatParameter.ToString();

            case PingParameterType.VariableModification:
                return variableModificationParameter.ToString();

            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Reads a type byte, then only the payload that type carries. This switch must stay in step
    /// with Write, or every later value in the stream is read from the wrong place. Fields for
    /// other types keep the parameterless constructor's defaults.
    /// </summary>
    public static PingParameter Read(IReader reader)
    {
        PingParameter result = new PingParameter();

        // The byte is cast to the enum without a range check, so an unlisted value reaches the
        // default branch, which logs and reads no payload.
        result.parameterType = (PingParameterType) reader.ReadByte();
        switch (result.parameterType)
        {
            case PingParameterType.BoolExtra1:
                result.boolParameterExtra1 = reader.ReadBoolean();
                break;
            
            case PingParameterType.BoolExtra2:
                result.boolParameterExtra2 = reader.ReadBoolean();
                break;
            
            case PingParameterType.Bool:
                result.boolParameter = reader.ReadBoolean();
                break;

            case PingParameterType.PlayDirection:
                result.playDirectionParameter = (PlayDirection) reader.ReadByte();
                break;

            case PingParameterType.Int:
                result.intParameter = reader.ReadInt32();
                break;
            
            case PingParameterType.PlayControls:
                result.playControlsParameter = (PlayControls) reader.ReadByte();
                break;
            
            case PingParameterType.Float:
                result.floatParameter = reader.ReadSingle();
                break;

            case PingParameterType.VariableModification:
                result.variableModificationParameter = (VariableModification) reader.ReadByte();
                break;
            
            // None and Reset are complete with the type byte alone.
            case PingParameterType.None:
                break;

            case PingParameterType.Reset:
                break;

            default:
                Debug.LogErrorFormat("Unable to read pingparameter of type {0}", result.parameterType);
                break;
        }
        return result;
    }

    public void Write(IWriter writer)
    {
        PingParameter.Write(this, writer);
    }

    /// <summary>
    /// Writes the type byte, then the selected slot: bools as bools, the three small enums as
    /// single bytes, intParameter as an int and floatParameter as a float. For example, an Int
    /// parameter holding 5 becomes the Int type byte followed by 5, and a Reset parameter is only
    /// its type byte.
    /// </summary>
    static void Write(PingParameter pingParameter, IWriter writer)
    {
        // Enums are cast to int for WriteByte, and Read casts the byte back to the enum.
        writer.WriteByte((int) pingParameter.parameterType);
        switch (pingParameter.parameterType)
        {
            case PingParameterType.None:
                break;
            
            case PingParameterType.BoolExtra1:
                writer.Write(pingParameter.boolParameterExtra1);
                break;
            
            case PingParameterType.BoolExtra2:
                writer.Write(pingParameter.boolParameterExtra2);
                break;
            
            case PingParameterType.Bool:
                writer.Write(pingParameter.boolParameter);
                break;

            case PingParameterType.PlayDirection:
                writer.WriteByte((int) pingParameter.playDirectionParameter);
                break;

            case PingParameterType.Int:
                writer.Write(pingParameter.intParameter);
                break;

            case PingParameterType.Reset:
                break;

            case PingParameterType.PlayControls:
                writer.WriteByte((int) pingParameter.playControlsParameter);
                break;

            case PingParameterType.Float:
                writer.Write(pingParameter.floatParameter);
                break;
                
            case PingParameterType.VariableModification:
                writer.WriteByte((int)pingParameter.variableModificationParameter);
                break;

            default:
                Debug.LogErrorFormat("Can't write pingparameter type {0}", pingParameter.parameterType);
                break;
        }
    }
}
