/// <summary>
/// Which face button confirms: Occidental (bottom) or Oriental (right).
/// </summary>
public enum BindingStyle
{
    Occidental,
    Oriental,
}
