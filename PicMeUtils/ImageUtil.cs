using System;

namespace PicMeUtils
{
    /// <summary>
    /// Reads and writes a JPEG's caption, kept in its EXIF ImageDescription and UserComment.
    /// </summary>
    public class ImageUtil
    {
        /// <summary>
        /// Empty when the file has none, null when it cannot be read.
        /// </summary>
        public string GetCaption(string file)
        {
            try
            {
                using (TagLib.Image.File image = (TagLib.Image.File)TagLib.File.Create(file))
                    return image.ImageTag.Comment;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the caption into the file in place, keeping the pixels and other metadata. The file
        /// is read as a JPEG whatever its name, such as a temporary file.
        /// </summary>
        public void SaveCaption(string file, string caption)
        {
            using (TagLib.Image.File image = (TagLib.Image.File)TagLib.File.Create(file, "image/jpeg", TagLib.ReadStyle.Average))
            {
                // The EXIF tag is created first, so a file without one gets the caption there.
                image.GetTag(TagLib.TagTypes.TiffIFD, true);
                image.ImageTag.Comment = caption;
                image.Save();
            }
        }
    }
}
