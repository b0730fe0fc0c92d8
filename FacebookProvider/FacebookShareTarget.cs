using System;
using PicMeFramework;

namespace FacebookProvider
{
    /// <summary>
    /// The one place photos are shared to on Facebook.
    /// </summary>
    class FacebookShareTarget : IShareTarget
    {
        public override string ToString()
        {
            return "Facebook";
        }

        public Guid ProviderID
        {
            get { return FacebookProvider.FacebookProviderID; }
        }
    }
}
