using ZaldeLix.Persistence;
using UnityEngine;

public abstract class ConfigMenuComponent : MenuComponent
{
    public string configName;

    public TInterpolator dirtyImageInterpolator;

    private IValueStore config;
    public virtual bool Dirty {
        get {
            if (Config == null) return false;
            return Config.DiffersFromSavedValue;
        }
    }

    public virtual bool DiffersFromDefaults {
        get {
            if (Config == null) return false;
            return Config.DiffersFromDefaultValue;
        }
    }

    /// <summary>
    /// Looked up by name once and cached; if the lookup fails it is retried on every access.
    /// </summary>
    public IValueStore Config { 
        get {         
            if (config == null) { 
                config = SaveManager.Configuration.GetConfig(configName); 
            }
            return config;
        }

        protected set { config = value; }
    }

    protected virtual void UpdateVisuals(bool instant = false)
    {
        if (dirtyImageInterpolator != null) {
            dirtyImageInterpolator.SetTarget(Dirty ? 1 : 0);
        }
    }

    // Callback inherited from MenuComponent
    protected override void HandleLanguageChanged()
    {
        base.HandleLanguageChanged();
        this.UpdateVisuals(true);
    }

    #region Config Control
    // User has decided to save current changes in the UI
    public virtual void ApplyConfig()
    {
        /* Config Handler */
        if(Dirty)
            Config.Save();
        UpdateVisuals();
    }

    // User has decided to revert UI changes to defaults
    public virtual void RevertToDefaults()
    {
        /* Config Handler */
        Config.ResetToDefaultValue();
        UpdateVisuals();
    }

    // User has decided to revert UI changes to last save
    public virtual void RevertToNonDirty()
    {
        /* Config Handler */
        Config.ResetToSavedValue();
        UpdateVisuals();
    }
    #endregion
}
