/*
 * Tracks the progress of background actions in a host panel, showing one StatusPanelCtrl for each
 * provider and action pair. Adding items either creates the control for that pair, which also
 * makes the host visible, or adds to the control's count. Completions go to the same control,
 * which is removed once it reports Complete, and a cancel removes it before telling the provider.
 * Each entry point first moves itself onto the host panel's UI thread with a blocking Invoke, so a
 * caller on a worker thread waits until the change is applied.
 */
using System;
using System.Windows.Forms;
using PicMe.UI;
using PicMeFramework;

namespace PicMe
{
    class FrameworkStatusManager : IStatusManager
    {
        private Panel _statusPanel;

        public FrameworkStatusManager(Panel statusPanel)
        {
            _statusPanel = statusPanel;
        }

        /// <summary>
        /// Scans the host's children in order and returns the first match or null. Providers are
        /// compared by reference and actions by string value.
        /// </summary>
        private StatusPanelCtrl FindPanel(IStatusProvider provider, string action)
        {
            StatusPanelCtrl panel = null;
            foreach (Control ctrl in _statusPanel.Controls)
            {
                if (ctrl is StatusPanelCtrl)
                {
                    StatusPanelCtrl sp = (StatusPanelCtrl)ctrl;
                    if ((sp.Provider == provider) &&
                        (sp.Action == action))
                    {
                        panel = sp;
                        break;
                    }
                }
            }
            return panel;
        }
        
        void IStatusManager.AddStatusItems(IStatusProvider provider, string action, int nItems)
        {
            if (_statusPanel.InvokeRequired)
            {
                // An explicit interface method can only be reached through the interface, so this
                // is cast to IStatusManager to build the delegate.
                _statusPanel.Invoke(new ActionsDelegate(((IStatusManager)this).AddStatusItems), new object[] { provider, action, nItems});
                return;
            }
            StatusPanelCtrl panel = FindPanel(provider, action);
            if (panel == null)
            {
                panel = new StatusPanelCtrl(this, provider, action, nItems);
                _statusPanel.Controls.Add(panel);
                _statusPanel.Visible = true;
            }
            else
            {
                panel.AddItems(nItems);
            }
        }

        public void ActionsCompleted(IStatusProvider provider, string action, float items)
        {
            if (_statusPanel.InvokeRequired)
            {
                _statusPanel.Invoke(new ActionsDelegateF(ActionsCompleted), new object[] { provider, action, items});
                return;
            }
            // A completion for a pair that has no control, for example one already removed, is
            // ignored.
            StatusPanelCtrl panel = FindPanel(provider, action);
            if (panel != null)
            {
                panel.ItemsCompleted(items);
                if (panel.Complete)
                {
                    _statusPanel.Controls.Remove(panel);
                }
            }
        }

        public void CancelAction(IStatusProvider provider, string action)
        {
            if (_statusPanel.InvokeRequired && (!_statusPanel.IsDisposed))
            {
                _statusPanel.Invoke(new CancelActionDelegate(CancelAction), new object[] { provider, action});
                return;
            }
            StatusPanelCtrl panel = FindPanel(provider, action);
            if (panel != null)
            {
                // The control is removed before the provider is told. A pair without a control is
                // never passed on to its provider.
                _statusPanel.Controls.Remove(panel);
                provider.CancelAction(action);
            }
        }

        private delegate void ActionsDelegate(IStatusProvider provider, string action, int nItems);
        private delegate void ActionsDelegateF(IStatusProvider provider, string action, float nItems);
        private delegate void CancelActionDelegate(IStatusProvider provider, string action);
    }
}
