/*
 * Lets a field carry another field name, exposed through FieldName; usable on fields only.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class LocalizationMigrationAttribute : Attribute
{
    public string FieldName { get; }

    public LocalizationMigrationAttribute(string fieldName)
    {
        FieldName = fieldName;
    }
}
