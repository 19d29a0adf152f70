/// <summary>
/// Shows the safe-zone visualizer at full alpha while this config control is highlighted and hides
/// it otherwise, re-checked every frame in Update.
/// </summary>
public sealed class OverscanMenuComponent : ConfigFloatMenuComponent
{
        protected override void Update()
        {
                base.Update();
                IngameUIManager.SafeZone.safeZoneVisualizer.alpha = Highlighted ? 1 : 0;
        }

        protected override bool Highlighted
        {
                get => base.Highlighted;
                set => base.Highlighted = value;
        }
}
