/*
 * Contracts for sharing: a target that carries its provider's Guid and text, and a provider that
 * lists targets, maps a tree node to a target and shares an item with a message.
 */
using System;

namespace PicMeFramework
{
    public interface IShareTarget
    {
        string ToString();
        Guid ProviderID { get; }
    }

    public interface IShareTargetProvider
    {
        IShareTarget[] ShareTargets
        {
            get;
        }
        IShareTarget GetShareTarget(System.Windows.Forms.TreeNode node);
        void Share(ViewCollectionItem item, IShareTarget[] targets, string message);
    }
}
