/*
 * Maps each DialogueEvent name to its value once, in the static constructor. TryParse then looks a
 * string up by its exact, case-sensitive name.
 */
using System;
using System.Collections.Generic;

public static class DialogueEventUtility
{
    private static readonly Dictionary<string, DialogueEvent> map;

    static DialogueEventUtility()
    {
        map = new Dictionary<string, DialogueEvent>();
        DialogueEvent[] values = Enum.GetValues(typeof(DialogueEvent)) as DialogueEvent[];
        if (values != null)
        {
            for (var i = 0; i < values.Length; i++)
            {
                map.Add(values[i].ToString(), values[i]);
            }
        }
    }

    public static bool TryParse(string name, out DialogueEvent dialogueEvent)
    {
        // Unknown names return false and leave the default value.
        return map.TryGetValue(name, out dialogueEvent);
    }
}
