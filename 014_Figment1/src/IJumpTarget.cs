/// <summary>
/// A point a jump can be aimed at; it is told when a jump towards it starts and lands.
/// </summary>
public interface IJumpTarget
{
    void ResetJump();

    void OnPointReachedCallback();
}
