/// <summary>
/// Starts as Loading; GameManager switches it to Playing on PlayerObjectLoaded.
/// </summary>
public enum GameState
{
    Loading,
    Playing
}
