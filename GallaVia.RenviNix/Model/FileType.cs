namespace GallaVia.RenviNix.Model
{
    /// <summary>
    /// Where an uploaded file goes; sent as its number (file_type).
    /// </summary>
    public enum FileType
    {
        Chat_Person = 1
    }
}
