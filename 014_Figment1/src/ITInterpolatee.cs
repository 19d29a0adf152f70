/// <summary>
/// Receives a 0..1 value from a TInterpolator.
/// </summary>
public interface ITInterpolatee
{
    float T { get; set; }
}
