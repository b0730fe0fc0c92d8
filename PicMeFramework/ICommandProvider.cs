/*
 * Contract for a plug-in that is identified by a Guid, is handed the framework, lists its
 * PicMeCommands and runs one against the selected item.
 */
using System;

namespace PicMeFramework
{
    public interface ICommandProvider
    {
        Guid ProviderID
        {
            get;
        }

        IFramework Framework
        {
            set;
        }

        PicMeCommand[] GetCommands();

        void ExecuteCommand(PicMeCommand command, ViewCollectionItem selectedItem);
    }
}
