/// <summary>
/// A hole that other holes can eat, so it is an item to them.
/// </summary>
public interface IEatableTarget : IItemsDataInfo
{
}
