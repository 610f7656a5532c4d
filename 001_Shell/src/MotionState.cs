/// <summary>
/// What the pan-tilt head is doing: stopped, moving one axis one way, or going to a position.
/// </summary>
public enum MotionState
{
    Stopped,
    PanLeft,
    PanRight,
    TiltUp,
    TiltDown,
    GoingTo,
}
