using System.Windows.Controls;

namespace NEATVisuals
{
    /// <summary>
    /// Image shown by ModalGif. The GIF it showed is not in the repository, so it has no source
    /// and stays blank.
    /// </summary>
    public class GifImage : Image
    {
    }
}
