/*
 * Equatable PlayScript environment member with a name, description, origin, return type and
 * parameters. GetDistance yields a nullable int for a name and parameters, or for parameters
 * alone. Invoke takes parameter values.
 */
using System;

namespace ZaldeLix.PlayScript
{
    public interface IEnvironmentMember : IEquatable<IEnvironmentMember>
    {
        string Name { get; }
        string Description { get; }
        string Origin { get;  }
        PlayScriptValueType ReturnType { get; }
        PlayScriptParameterList Parameters { get; }
        int? GetDistance(string name, PlayScriptParameterList parameters);
        int? GetDistance(PlayScriptParameterList parameters);
        PlayScriptValue Invoke(PlayScriptParameterValueList parameters);
    }
}
