/*
 * A photo item in a folder's collection that reads its caption once through the shared ImageUtil,
 * caches it, and writes new captions back.
 */
using System;
using PicMeFramework;
using PicMeUtils;

namespace LocalFileProvider
{
    [Serializable]
    public class FileEntry : PicMeFramework.ViewCollectionItem
    {
        /// <summary>
        /// This is set after the first lookup, so a null caption is cached too and not looked up
        /// again.
        /// </summary>
        private bool _captionObtained = false;
        private string _caption;

        public FileEntry(IContentProvider provider)
        {
            base.ProviderID = provider.ProviderID;
        }

        public override int GetHashCode()
        {
            if (_name != null)
                return _name.GetHashCode();
            
            return 0;
        }

        internal string GetCaption()
        {
            if (_captionObtained)
                return _caption;
            

            ImageUtil imageUtil = FileProvider.ImageUtil;

            if (imageUtil != null)
            {
               _caption = imageUtil.GetCaption(_name);
            }

            // A caption beginning with this marker text is dropped and treated as no caption.
            if (_caption != null && _caption.StartsWith("[#Beginning of Shooting Data Section]"))
                _caption = null;

            _captionObtained = true;

            return _caption;
        }

        /// <summary>
        /// The caption is written through ImageUtil before the cache is updated, so if the write
        /// throws, the cached caption stays as it was.
        /// </summary>
        internal void SaveCaption(string newCaption)
        {
            FileProvider.ImageUtil.SaveCaption(_name, newCaption);
            _caption = newCaption;
        }
    }
}
