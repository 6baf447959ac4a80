namespace GallaVia.RenviNix.Model
{
    /// <summary>
    /// Each value is the character code sent as gender; Undefined is never sent.
    /// </summary>
    public enum GenderType
    {
        Undefined = 0
    }
}
