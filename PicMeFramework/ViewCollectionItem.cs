/*
 * Defines the abstract item shown in views, tagged with its provider's Guid, a name, a type, two
 * rectangles, a parent collection link and a requested flag. ViewCollection derives from it, so a
 * collection is itself an item and can hold other items, including further collections.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;

namespace PicMeFramework
{
    [Serializable]
    public abstract class ViewCollectionItem
    {
        private Guid _providerID;
        protected string _name;
        protected string _type;
        public Rectangle Rect = new Rectangle(0, 0, 0, 0);
        public Rectangle TargetRect = new Rectangle(0, 0, 0, 0);
        public ViewCollection ParentCollection;

        /// <summary>
        /// Starts false and changes only through SetRequested. Nothing here reads it except
        /// GetRequested.
        /// </summary>
        private bool _hasBeenRequested;

        public ViewCollectionItem()
        {
            _hasBeenRequested = false;
        }

        public Guid ProviderID
        {
            get { return _providerID; }
            set { _providerID = value; }
        }
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public void SetRequested(bool requested)
        {
            _hasBeenRequested = requested;
        }

        public bool GetRequested()
        {
            return _hasBeenRequested;
        }
        /// <summary>
        /// Every concrete item must supply its own hash code. Equals is left as inherited.
        /// </summary>
        public override abstract int GetHashCode();
    } // END ViewCollectionItem

    [Serializable]
    public abstract class ViewCollection : ViewCollectionItem
    {
        public abstract ViewCollectionItem[] Items
        {
            get;
            set;
        }
    }
}
