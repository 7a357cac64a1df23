/// <summary>
/// Player settings; swipeSensitivity starts at 15.
/// </summary>
public class PlayerData
{
    public float swipeSensitivity = 15;
}
