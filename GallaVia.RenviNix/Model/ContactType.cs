namespace GallaVia.RenviNix.Model
{
    /// <summary>
    /// Sent and read as its number (com_type).
    /// </summary>
    public enum ContactType
    {
        Undefined = 0,
        Person = 1,
        Normal = 2,
        Selmevia = 3,
        Twitter = 4,
        Facebook = 5,
        XMPP = 6
    }
}
