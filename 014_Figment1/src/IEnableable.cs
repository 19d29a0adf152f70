/// <summary>
/// A common on/off switch, toggled by EnablePingable.
/// </summary>
public interface IEnableable
{
    bool IsActive { get; set; }
}
