/*
 * Lists the gesture kinds: none, move, zoom and rotate.
 */
namespace Com.Zenvelin.WhiteBoard
{
    public enum GestureMode
    {
        None,

        Move,

        Zoom,
        Rotate
    }
}
