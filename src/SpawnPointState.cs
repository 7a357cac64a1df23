/// <summary>
/// The marker's phases; isNotDissolving is false only for Dissolving.
/// </summary>
public enum SpawnPointState
{
    Flying,
    Landed,
    Dissolving,
    Dissolved
}
