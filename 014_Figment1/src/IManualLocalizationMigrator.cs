/// <summary>
/// Copies older localization ids into Localization fields on request.
/// </summary>
public interface IManualLocalizationMigrator
{
    void MigrateLocalization();
}
