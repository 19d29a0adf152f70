/*
 * Loads localization values and languages from JSON TextAssets under Resources and keeps them in
 * static read-only collections. Reading Values, Groups or Languages first calls the matching
 * Ensure method, which reloads when the dirty flag is set or nothing has been loaded yet; setting
 * IsValuesDirty or IsLanguagesDirty to true forces a reread on the next access. Each file is
 * deserialized with JsonUtility into object-model structs, then converted by the FromObjectModel
 * overloads, which collect error messages in a StringBuilder that stays null while nothing is
 * wrong. Invalid values are dropped, while invalid languages are kept and mark the language set
 * faulty.
 */
using ZaldeLix.Localization.ObjectModel;
using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Localization
{
    /// <summary>
    /// Provides access to local values stored in local files. Manages all
    /// information about local languages and values. Can read in localization
    /// files as well as the languages file.
    /// </summary>
    public static class Locale
    {
        /// <summary>
        /// Path of the Resources folder.
        /// </summary>
        public const string RESOURCES = "Assets/Resources/";

        /// <summary>
        /// Extension used by JSON files.
        /// </summary>
        public const string JSON_EXTENSION = ".json";

        /// <summary>
        /// Directory name of the Localization resources.
        /// </summary>
        public const string LOCALIZATION_RESOURCES_DIRECTORY_NAME = "Localization/";

        /// <summary>
        /// File name of the Languages file in the Localization directory.
        /// </summary>
        public const string LANGUAGES_FILE_NAME = "languages";

        /// <summary>
        /// The path for the Languages object in the Resources folder.
        /// </summary>
        public const string LANGUAGES_RESOURCES_PATH = LOCALIZATION_RESOURCES_DIRECTORY_NAME + LANGUAGES_FILE_NAME;

        /// <summary>
        /// Name of the Values directory within the Localization directory.
        /// </summary>
        private const string VALUES_DIRECTORY_NAME = "values/";

        /// <summary>
        /// Path of the Values directory in the Resources folder.
        /// </summary>
        public const string VALUES_RESOURCES_DIRECTORY = LOCALIZATION_RESOURCES_DIRECTORY_NAME + VALUES_DIRECTORY_NAME;

        /// <summary>
        /// Read-only list of values.
        /// </summary>
        private static ReadOnlyCollection<Value> values = null;

        /// <summary>
        /// Determines if the list values are clean (Or needed to be re-read).
        /// </summary>
        private static bool isValuesClean = false;

        /// <summary>
        /// Determines if there was en error reading the values files.
        /// </summary>
        private static bool isValuesFaulty = false;

        /// <summary>
        /// Determines if there was en error reading the values files.
        /// </summary>
        public static bool IsValuesFaulty
        {
            // Unlike IsLanguagesFaulty, this getter triggers no load, so it reports the last
            // ReadValues pass and is false before any load.
            get { return isValuesFaulty; }
        }

        /// <summary>
        /// Determines if the list values are clean (Or needed to be re-read).
        /// </summary>
        public static bool IsValuesDirty
        {
            // isValuesClean starts false, so values count as dirty until the first load.
            get { return !isValuesClean; }
            set { isValuesClean = !value; }
        }

        /// <summary>
        /// Read-only list of groups.
        /// </summary>
        private static ReadOnlyCollection<string> groups = null;

        /// <summary>
        /// Reading-only list of localized values.
        /// </summary>
        public static ReadOnlyCollection<Value> Values
        {
            get
            {
                EnsureValues();
                return values;
            }
        }

        /// <summary>
        /// Reading-only list of groups.
        /// </summary>
        public static ReadOnlyCollection<string> Groups
        {
            get
            {
                EnsureValues();
                return groups;
            }
        }

        public static void EnsureValues()
        {
            // The null check still forces a first load when a caller cleared the dirty flag before
            // anything was read.
            if (IsValuesDirty || values == null)
            {
                LoadValues();
            }
        }

        /// <summary>
        /// (Re)Load the values.
        /// </summary>
        public static void LoadValues()
        {
            // Both static collections are replaced together through the out parameters.
            ReadValues(out values, out groups);
            // Cleared even after a faulty read, so a bad file is not reread on every access; set
            // the flag again to retry.
            IsValuesDirty = false;
        }

        /// <summary>
        /// Read-only list of languages.
        /// </summary>
        private static ReadOnlyCollection<Language> languages = null;

        /// <summary>
        /// Maps language codes to their respective language.
        /// </summary>
        private static Dictionary<string, Language> languageMap = null;

        /// <summary>
        /// Determines if the list languages are clean (Or needed to be re-read).
        /// </summary>
        private static bool isLanguagesClean = false;

        /// <summary>
        /// Determines if there was en error reading the languages files.
        /// </summary>
        private static bool isLanguagesFaulty = false;

        /// <summary>
        /// Determines if there was en error reading the languages files.
        /// </summary>
        public static bool IsLanguagesFaulty
        {
            get
            {
                // Loads first, so the flag reflects the current languages file instead of reading
                // false before any load.
                EnsureLanguages();
                return isLanguagesFaulty;
            }
        }

        /// <summary>
        /// Determines if the list languages are clean (Or needed to be re-read).
        /// </summary>
        public static bool IsLanguagesDirty
        {
            get { return !isLanguagesClean; }
            set { isLanguagesClean = !value; }
        }

        /// <summary>
        /// Reading-only list of languages.
        /// </summary>
        public static ReadOnlyCollection<Language> Languages
        {
            get
            {
                EnsureLanguages();
                return languages;
            }
        }

        public static void EnsureLanguages()
        {
            if (IsLanguagesDirty || languages == null)
            {
                LoadLanguages();
            }
        }

        /// <summary>
        /// (Re)Load the languages.
        /// </summary>
        public static void LoadLanguages()
        {
            languages = ReadLanguages();
            // As with values, a faulty load still counts as clean until marked dirty.
            IsLanguagesDirty = false;
        }

        /// <summary>
        /// (Re)Create the language map.
        /// </summary>
        private static void UpdateLanguageMap()
        {
            if (languageMap == null)
            {
                languageMap = new Dictionary<string, Language>();
            }

            languageMap.Clear();

            if (!IsLanguagesFaulty)
            {
                for (int i = 0; i < Languages.Count; i++)
                {
                    languageMap.Add(Languages[i].Code, Languages[i]);
                }
            }
        }

        private static void ReadValues(out ReadOnlyCollection<Value> values, out ReadOnlyCollection<string> groups)
        {
            // Reset at the start so only failures from this pass are reported.
            isValuesFaulty = false;

            List<Value> loadedValues = new List<Value>();
            HashSet<string> groupSet = new HashSet<string>();

            // Every TextAsset in the values directory contributes; the HashSet keeps each group
            // once and skips null or empty groups.
            foreach (TextAsset textAsset in Resources.LoadAll<TextAsset>(VALUES_RESOURCES_DIRECTORY))
            {
                foreach (Value value in ReadValues(textAsset))
                {
                    loadedValues.Add(value);
                    if (!string.IsNullOrEmpty(value.Group))
                    {
                        groupSet.Add(value.Group);
                    }
                }
            }
            // Sorted through Value.CompareTo, which orders by Name.
            loadedValues.Sort();
            {
                // Groups are copied out of the set and sorted on their own, so Groups has a stable
                // order.
                List<string> sortedGroups = new List<string>(groupSet);
                sortedGroups.Sort();
                values = new ReadOnlyCollection<Value>(loadedValues);
                groups = new ReadOnlyCollection<string>(sortedGroups);
            }
        }

        /// <summary>
        /// An iterator: its body runs only while the caller enumerates, so isValuesFaulty is set
        /// during the foreach in ReadValues.
        /// </summary>
        private static IEnumerable<Value> ReadValues(TextAsset textAsset)
        {
            if (textAsset == null)
            {
                yield break;
            }

            LocalizedValues objectModel;
            try
            {
                // Malformed JSON makes JsonUtility throw; the whole file is then skipped and the
                // values marked faulty.
                objectModel = JsonUtility.FromJson<LocalizedValues>(textAsset.text);
            }
            catch (Exception)
            {
                isValuesFaulty = true;
                Debug.LogErrorFormat("Could not deserialize value file: {0}.", textAsset.name);
                yield break;
            }

            List<Value> values;
            {
                // Object-model errors are only logged and do not set isValuesFaulty; the valid
                // values of the file are still yielded.
                StringBuilder builder = FromObjectModel(objectModel, out values);
                if (builder != null)
                {
                    Debug.LogErrorFormat("Error in object model:\n{0}", builder.ToString());
                }
            }

            for (int i = 0; i < values.Count; i++)
            {
                yield return values[i];
            }
        }

        private static StringBuilder FromObjectModel(LocalizedValues objectModel, out List<Value> values)
        {
            return FromObjectModel(null, objectModel, out values);
        }

        /// <summary>
        /// Builds the list of values that passed their own checks, appending every failure to
        /// builder.
        /// </summary>
        private static StringBuilder FromObjectModel(StringBuilder builder, LocalizedValues objectModel, out List<Value> values)
        {
            List<Value> listValue = new List<Value>();

            if (objectModel.values != null)
            {
                foreach (LocalizedValue localizedValue in objectModel.values)
                {
                    Value value;
                    StringBuilder valueErrors = FromObjectModel(localizedValue, out value);
                    if (valueErrors == null)
                    {
                        listValue.Add(value);
                    }
                    else
                    {
                        // An invalid value is left out, but the rest of the file is still
                        // converted.
                        builder = builder.AddToBuilder(valueErrors);
                    }
                }
            }

            // Only this file's list is checked, so the same name in two files is not caught here;
            // a duplicate within the file drops every value the file defines.
            StringBuilder duplicateErrors = listValue.AddToBuilderUnique(value => value.Name);
            if (duplicateErrors == null)
            {
                values = listValue;
            }
            else
            {
                values = new List<Value>();
            }

            builder = builder.AddToBuilder(duplicateErrors);
            return builder;
        }

        private static StringBuilder FromObjectModel(LocalizedValue objectModel, out Value value)
        {
            return FromObjectModel(null, objectModel, out value);
        }

        private static StringBuilder FromObjectModel(StringBuilder builder, LocalizedValue objectModel, out Value value)
        {
            // Stays null unless every check below passes.
            value = null;

            StringBuilder errors = null;
            // Type is checked for presence first, so TryParse never runs on a null or empty
            // string.
            errors = errors.AddToBuilderNotNullOrEmpty(objectModel.Type, "Type");
            // Bool is a placeholder used while there are errors. A Value is built only when
            // errors is still null, so the placeholder never reaches a Value.
            ValueType valueType = ValueType.Bool;
            if (errors == null && !objectModel.Type.TryParse(out valueType))
            {
                errors = errors.AddToBuilderFormat("Invalid Value Type: {0}", objectModel.Type);
            }

            // Name is checked even after a Type error, so one report lists all of a value's
            // problems.
            errors = errors.AddToBuilderNotNullOrEmpty(objectModel.Name, "Name");

            StringBuilder entryErrors = null;
            // A separate builder lets the loop below run only when the Entries array exists.
            entryErrors = entryErrors.AddToBuilderNotNull(objectModel.Entries, "Entries");
            errors = errors.AddToBuilder(entryErrors);

            Dictionary<string, string> entries = null;
            if (entryErrors == null)
            {
                entries = new Dictionary<string, string>();

                // Each entry's errors are merged into errors and entryErrors is cleared, so one bad entry
                // does not stop the later entries from being checked.
                for (int i = 0; i < objectModel.Entries.Length; i++)
                {
                    KeyValuePair<string, string> entry;
                    entryErrors = FromObjectModel(entryErrors, objectModel.Entries[i], out entry);
                    if(entryErrors == null)
                    {
                        // The first entry for a language wins. Entries (en, "A") and (en, "B")
                        // give "Multiple defines for language en", and that error drops the whole
                        // value.
                        if (!entries.ContainsKey(entry.Key))
                        {
                            entries.Add(entry.Key, entry.Value);
                        }
                        else
                        {
                            entryErrors = entryErrors.AddToBuilderFormat("Multiple defines for language {0}", entry.Key);
                        }
                    }

                    if (entryErrors != null)
                    {
                        errors = errors.AddToBuilder(entryErrors);
                        entryErrors = null;
                    }
                }
            }

            if (errors == null)
            {
                // Group and Description are not validated and can be null or empty here.
                value = new Value(objectModel.Name, valueType, objectModel.Group, objectModel.Description, entries);
            }

            return builder.AddToBuilder(errors);
        }

        private static StringBuilder FromObjectModel(LocalizationEntry objectModel, out KeyValuePair<string, string> value)
        {
            return FromObjectModel(null, objectModel, out value);
        }

        private static StringBuilder FromObjectModel(StringBuilder builder, LocalizationEntry objectModel, out KeyValuePair<string, string> value)
        {
            // Left as the default pair when the entry has errors.
            value = new KeyValuePair<string, string>();

            StringBuilder errors = null;
            errors = errors.AddToBuilderNotNullOrEmpty(objectModel.Language, "Language");
            errors = errors.AddToBuilderNotNullOrEmpty(objectModel.Value, "Value");

            if(errors == null)
            {
                // Built only when both Language and Value are non-empty.
                value = new KeyValuePair<string, string>(objectModel.Language, objectModel.Value);
            }

            return builder.AddToBuilder(errors);
        }

        private static ReadOnlyCollection<Language> ReadLanguages()
        {
            isLanguagesFaulty = false;

            // Resources.Load takes a path without extension, so the .json suffix is not part of
            // LANGUAGES_RESOURCES_PATH.
            TextAsset textAsset = Resources.Load<TextAsset>(LANGUAGES_RESOURCES_PATH);

            if (textAsset == null)
            {
                if (File.Exists(LOCALIZATION_RESOURCES_DIRECTORY_NAME))
                {
                    isLanguagesFaulty = true;
                    Debug.LogErrorFormat("Could not load languages file at: {0}", LOCALIZATION_RESOURCES_DIRECTORY_NAME);
                }

                // A missing languages asset yields an empty list rather than null, so Languages
                // can always be enumerated.
                return new ReadOnlyCollection<Language>(new List<Language>());
            }

            LocalizationLanguages objectModel;
            try
            {
                objectModel = JsonUtility.FromJson<LocalizationLanguages>(textAsset.text);
            }
            catch (Exception)
            {
                // Deserialization failure returns an empty list and marks the languages faulty.
                isLanguagesFaulty = true;
                Debug.LogErrorFormat("Could not deserialize language file.");
                return new ReadOnlyCollection<Language>(new List<Language>());
            }

            List<Language> languages;
            {
                StringBuilder builder = FromObjectModel(objectModel, out languages);
                // The list is sorted only when no object-model errors were found; otherwise it
                // stays in file order and is marked faulty.
                if (builder == null)
                {
                    languages.Sort();
                }
                else
                {
                    isLanguagesFaulty = true;
                    Debug.LogErrorFormat("Error in object model:\n{0}", builder.ToString());
                }
            }

            if (!isLanguagesFaulty)
            {
                Debug.Log("Successfully read languages from disk.");
            }

            // Returned even when faulty, so it can contain languages with missing fields or an
            // unparsed system language.
            return new ReadOnlyCollection<Language>(languages);
        }

        private static StringBuilder FromObjectModel(LocalizationLanguages objectModel, out List<Language> languages)
        {
           return FromObjectModel(null, objectModel, out languages);
        }

        /// <summary>
        /// Unlike values, each language is added even when it has errors, because its conversion
        /// always builds a Language.
        /// </summary>
        private static StringBuilder FromObjectModel(StringBuilder builder, LocalizationLanguages objectModel, out List<Language> languages)
        {
            List<Language> loadedLanguages = new List<Language>();

            if (objectModel.languages != null)
            {
                foreach (LocalizationLanguage localizedLanguage in objectModel.languages)
                {
                    Language language;
                    StringBuilder languageErrors = FromObjectModel(localizedLanguage, out language);
                    if (languageErrors != null)
                    {
                        builder = builder.AddToBuilder(languageErrors);
                    }
                    loadedLanguages.Add(language);
                }
            }

            // Duplicate codes are reported, but the list is kept with the duplicates in it.
            StringBuilder duplicateErrors = loadedLanguages.AddToBuilderUnique(language => language.Code);
            languages = loadedLanguages;
            builder = builder.AddToBuilder(duplicateErrors);
            return builder;
        }

        private static StringBuilder FromObjectModel(LocalizationLanguage objectModel, out Language language)
        {
            return FromObjectModel(null, objectModel, out language);
        }

        private static StringBuilder FromObjectModel(StringBuilder builder, LocalizationLanguage objectModel, out Language language)
        {
            StringBuilder errors = null;
            errors = errors.AddToBuilderNotNullOrEmpty(objectModel.SystemLanguage, "Name");
            // Left at -1 whenever the system language string is missing or fails to parse.
            SystemLanguage systemLanguage = unchecked((SystemLanguage)(-1));
            if (errors == null && !objectModel.SystemLanguage.TryParse(out systemLanguage))
            {
                errors = errors.AddToBuilderFormat("Invalid System Language: {0}", objectModel.SystemLanguage);
                // Reset after a failed TryParse so its out value is not kept.
                systemLanguage = unchecked((SystemLanguage)(-1));
            }

            errors = errors.AddToBuilderNotNullOrEmpty(objectModel.Name, "Name");
            errors = errors.AddToBuilderNotNullOrEmpty(objectModel.Code, "Code");

            // Built even when errors were found, which is why the list above can hold invalid
            // entries.
            language = new Language(objectModel.Name, objectModel.Code, systemLanguage);
            return builder.AddToBuilder(errors);
        }
    }
}
