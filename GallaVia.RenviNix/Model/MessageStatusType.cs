/*
 * Message states, numbered Sent = 0, Pushed = 1, Read = 2.
 */
namespace GallaVia.RenviNix.Model
{
    public enum MessageStatusType
    {
        Sent,
        Pushed,
        Read
    }
}
