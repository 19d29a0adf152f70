/*
 * Declares a type-independent view of one stored value: get or set it as an object or string,
 * compare with default and saved values, reset, save and observe changes.
 */
using System;
using ZaldeLix.Utility;

namespace ZaldeLix.Persistence
{
    public interface IValueStore
    {
        bool DiffersFromDefaultValue { get; }
        bool DiffersFromSavedValue { get; }

        Type GetTypeOfValue();

        string GetValueAsString();

        object GetValueAsObject();

        bool SetValueAsObject(object value);

        event Action OnValueChangedOrSaved;

        void ResetToDefaultValue(bool save = false);
        void ResetToSavedValue();
        void Save();
    }
}
