/// <summary>
/// Lets an object know the pool it returns to.
/// </summary>
public interface IPooledObject
{
    IObjectPool Pool { get; set; }
}
