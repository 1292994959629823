using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace BarcodeSplitting
{
    /// <summary>
    /// Counts the pages (frames) of an image file.
    /// </summary>
    internal static class TiffPageCounter
    {
        internal static int CountNumberOfPagesInATiff(string filePath)
        {
            using (Image image = Image.FromFile(filePath))
            {
                return CountFrames(image);
            }
        }

        /// <summary>
        /// The page frames of a multi-page image; an image without pages is one page.
        /// </summary>
        internal static int CountFrames(Image image)
        {
            if (image.FrameDimensionsList.Contains(FrameDimension.Page.Guid))
                return image.GetFrameCount(FrameDimension.Page);
            return 1;
        }
    }
}
