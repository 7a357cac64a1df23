/// <summary>PlayerController indexes directions and throwDirections by this order.</summary>
public enum Direction
{
    UP,
    DOWN,
    LEFT,
    RIGHT,
    UPLEFT,
    UPRIGHT,
    DOWNLEFT,
    DOWNRIGHT
}
