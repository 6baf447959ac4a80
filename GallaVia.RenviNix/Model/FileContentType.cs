/*
 * The kinds of file content a message can carry, read from file_type by
 * XmlValueConverter.ToFileContent. Their numbers run from Undefined = 0 upward.
 */
namespace GallaVia.RenviNix.Model
{
    public enum FileContentType
    {
        Undefined,
        Location,
        Text,
        File,
        Application,
        Media,
        Image,
        Video,
        Audio,
        Pdf,
        Word,
        Excel,
        Powerpoint,
        Pages,
        Numbers,
        Keynote,
        Compressed,
        YoutubeUrl,
        Image_Jpg,
        Image_Png,
        Image_Bmp,
        Gif
    }
}
