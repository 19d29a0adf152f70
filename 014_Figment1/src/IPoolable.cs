/// <summary>
/// Components on a pooled object that PoolManager notifies when the object is handed out and
/// given back.
/// </summary>
public interface IPoolable
{
    void Allocate();

    void Free();
}
