/// <summary>
/// Kinds of gallery asset: building, car, plant and people.
/// </summary>
public enum GameAssetState
{
    Building,
    Car,
    Plant,
    People,
}
