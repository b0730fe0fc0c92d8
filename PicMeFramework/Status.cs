/*
 * Contracts for progress reporting: a provider announces a count of items for an action, reports
 * completions and can be told to cancel that action.
 */
namespace PicMeFramework
{
    public interface IStatusProvider
    {
        void CancelAction(string action);
    }
    public interface IStatusManager
    {
        void AddStatusItems(IStatusProvider provider, string action, int nItems);
        /// <summary>
        /// Completions are passed as a float, while AddStatusItems counts whole items.
        /// </summary>
        void ActionsCompleted(IStatusProvider provider, string action, float nItems);
        void CancelAction(IStatusProvider provider, string action);
    }

}
