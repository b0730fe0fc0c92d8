/*
 * Runs a full-screen slideshow over the items of the initial item's parent collection, spread
 * across up to four monitors. Show creates one form per screen, starting at the viewer's monitor,
 * and SetItems gives consecutive items to the forms, wrapping past the end. Each change of
 * position restarts a background thread that loads the neighbours just outside the shown span into
 * a table keyed by item hash code, and GetFromPreFetch reads from that table. KeyUp and MouseMove
 * take input, and a timer hides the first form's control bar once the mouse has been still for the
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

using PicMeFramework;

namespace PicMeViewer
{
    public class FullScreenControl
    {
        private IFramework _framework;
        private ViewCollectionItem _initialItem;
        /// <summary>
        /// Items stepped through; never empty after construction, since it falls back to an array
        /// holding only the initial item.
        /// </summary>
        private ViewCollectionItem[] _items;
        private FullScreenForm[] _fullScreenForms;
        /// <summary>
        /// Index of the item on the first form; Left and Right keep it between 0 and _items.Length
        /// - 1.
        /// </summary>
        private int _displayIdx = 0;
        private int _maxScreens = 4;
        /// <summary>
        /// Number of forms, set by Show to the smaller of the screen count and _maxScreens.
        /// </summary>
        private int _displayedScreens = 1;

        private Thread _preFetchThread;
        /// <summary>
        /// Keys are boxed int hash codes of items; the prefetch thread and GetFromPreFetch both use
        /// it, so every access is under its lock.
        /// </summary>
        private SortedList<object, Image> _preFetched;
        /// <summary>
        /// Set by StartPreFetch to make a running prefetch loop stop before its next item.
        /// </summary>
        private bool _restartPreFetch = false;

        private System.Threading.Timer _hideControlBarTimer;
        /// <summary>
        /// 2.5 seconds, used both as the timer period and as the idle time after which the control
        /// bar hides.
        /// </summary>
        private TimeSpan _hideControlBarTimeout = new TimeSpan(0, 0, 0, 2, 500);
        private DateTime _dtLastMouseMove = DateTime.Now;

        public FullScreenControl (IFramework framework, ViewCollectionItem initialItem)
        {
            _framework = framework;
            _initialItem = initialItem;
            _preFetched = new SortedList<object,Image>(_maxScreens);

            ViewCollection items = _initialItem.ParentCollection;
            if (items != null)
            {
                _items = items.Items;
            }
            if (_items == null || _items.Length == 0)
            {
                _items = new ViewCollectionItem[] { _initialItem };
            }
            // Items are matched by hash code; with no match _displayIdx stays 0.
            for (int i = 0; i < _items.Length; i++)
            {
                if (_items[i].GetHashCode() == _initialItem.GetHashCode())
                {
                    _displayIdx = i;
                    break;
                }
            }
        }

        private int GetFirstScreenIndex()
        {
            // Picks the screen whose bounds start where the viewer's working area starts, or
            // screen 0 when none does, so the slideshow begins on the viewer's monitor.
            Rectangle rectCurr = Screen.GetWorkingArea(_framework.Viewer as Control);
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                if (Screen.AllScreens[i].Bounds.Location == rectCurr.Location)
                {
                    return i;
                }
            }
            return 0;
        }

        public void Show()
        {
            _displayedScreens = (Screen.AllScreens.Length < _maxScreens) ? Screen.AllScreens.Length : _maxScreens;
            _fullScreenForms = new FullScreenForm[_displayedScreens];

            int iStartIdx = GetFirstScreenIndex();
            for (int i = 0; i < _displayedScreens; i++)
            {
                _fullScreenForms[i] = new FullScreenForm();
                _fullScreenForms[i].TopMost = true;
                _fullScreenForms[i].Controller = this;
                // One subtraction is enough because both terms are below the screen count; with 3
                // screens and a start of 2, form 1 gets 3 - 3 = screen 0.
                int iIdx = (iStartIdx + i);
                if (iIdx >= Screen.AllScreens.Length)
                {
                    iIdx -= Screen.AllScreens.Length;
                }
                _fullScreenForms[i].Screen = Screen.AllScreens[iIdx];
                _fullScreenForms[i].Framework = _framework;
                // Only the first form carries the control bar, and it shows arrows only when there
                // is more than one item to step to.
                if (i == 0)
                {
                    _fullScreenForms[i].ShowControlBar = true;
                    if (_items.Length > 1)
                    {
                        _fullScreenForms[i].ShowArrows = true;
                    }
                    else
                    {
                        _fullScreenForms[i].ShowArrows = false;
                    }
                }
            }
            // Items are assigned before the forms are shown, and this also starts the first
            // prefetch.
            SetItems();

            foreach (FullScreenForm frm in _fullScreenForms)
            {
                frm.Show();
            }

            // A due time of zero fires the first tick at once, then one tick every timeout; ticks
            // run on a thread-pool thread.
            _hideControlBarTimer = new System.Threading.Timer(new TimerCallback(HideControlTimerTick), null, new TimeSpan(0), _hideControlBarTimeout);
        }

        private void HideControlTimerTick(object obj)
        {
            // Hides only after the mouse has been still for the whole timeout; MouseMove resets
            // the time and shows the bar again.
            if (DateTime.Now - _dtLastMouseMove >= _hideControlBarTimeout)
            {
                ShowControlBar(false);
            }
        }

        internal void Close()
        {
            // The slideshow ends here, so the timer that hides the control bar goes with its forms.
            _hideControlBarTimer.Dispose();
            foreach (FullScreenForm form in _fullScreenForms)
            {
                form.Close();
            }
        }

        internal void Left()
        {
            // Stepping back from the first item wraps to the last.
            _displayIdx--;
            if (_displayIdx < 0)
            {
                _displayIdx = _items.Length - 1;
            }
            SetItems();
        }

        internal void Right()
        {
            _displayIdx++;
            if (_displayIdx >= _items.Length)
            {
                _displayIdx = 0;
            }
            SetItems();
        }

        internal void KeyUp(KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Left:
                    Left();
                    ShowControlBar(false);
                    break;
                // Space advances like Right; stepping also hides the control bar until the mouse
                // moves again.
                case Keys.Space:
                case Keys.Right:
                    Right();
                    ShowControlBar(false);
                    break;
                case Keys.Escape:
                    Close();
                    break;
            }

        }

        private void ShowControlBar(bool bShow)
        {
            if (_fullScreenForms != null && _fullScreenForms.Length > 0)
            {
                _fullScreenForms[0].ShowControlBar = bShow;
            }
        }

        private void SetItems()
        {
            for (int i = 0; i < _displayedScreens; i++)
            {
                ViewCollectionItem item = null;
                // Form i shows item _displayIdx + i, wrapping past the end: with 5 items, index 3
                // and 3 screens, the forms get items 3, 4 and 0. With more screens than items,
                // items repeat.
                if (_items.Length > _displayIdx + i)
                {
                    item = _items[_displayIdx + i];
                }
                else
                {
                    item = _items[(_displayIdx + i) % _items.Length];
                }
                _fullScreenForms[i].Item = item;
            }
            StartPreFetch();
        }

        private void StartPreFetch()
        {
            if (_preFetchThread == null || _preFetchThread.IsAlive == false)
            {
                _restartPreFetch = false;
                _preFetchThread = new Thread(new ThreadStart(PreFetchThread));
                _preFetchThread.Name = "FullScreen PreFetch Thread";
                _preFetchThread.Start();
            }
            else
            {
                // A running thread is told to stop and then awaited, so only one prefetch thread
                // runs at a time and it always works from the new position.
                _restartPreFetch = true;
                _preFetchThread.Join();
                _restartPreFetch = false;
                _preFetchThread = new Thread(new ThreadStart(PreFetchThread));
                _preFetchThread.Name = "FullScreen PreFetch Thread";
                _preFetchThread.Start();
            }
        }

        private ViewCollectionItem[] GetItemsToPrefetch()
        {
            const int iPreFetch = 1;

            // With two items or fewer, all of them are returned, the shown ones included.
            if (_items.Length <= iPreFetch * 2)
            {
                return _items;
            }

            // one for the right hand side, one for the left hand side
            ViewCollectionItem[] itemsToPreFetch = new ViewCollectionItem[iPreFetch * 2];
            int iCurr = 0;
            // The loop runs from one index before the shown range to one after it and skips the
            // shown range, so exactly two items are stored: with 10 items, index 0 and 2 screens,
            // i runs from -1 to 2 and stores items[9] and items[2].
            for (int i = _displayIdx - iPreFetch; i <= _displayIdx + _displayedScreens + (iPreFetch - 1); i++)
            {
                if (i < _displayIdx || i > _displayIdx + _displayedScreens -1)
                {
                    // Indices past the end wrap modulo the item count, because with more screens
                    // than items the span can run more than one length past the end. Below zero
                    // it reaches only -1.
                    if (i >= _items.Length)
                    {
                        itemsToPreFetch[iCurr++] = _items[i % _items.Length];
                    }
                    else if (i < 0)
                    {
                        itemsToPreFetch[iCurr++] = _items[_items.Length + i];
                    }
                    else
                    {
                        itemsToPreFetch[iCurr++] = _items[i];
                    }
                }
            }
            return itemsToPreFetch;
        }

        private void PreFetchThread()
        {
            ViewCollectionItem[] itemsToPreFetch = GetItemsToPrefetch();

            // First drops images whose items are no longer neighbours, working on a copy of the
            // keys because the list cannot change while it is being enumerated.
            lock (_preFetched)
            {
                object[] objs = new object[_preFetched.Keys.Count];
                _preFetched.Keys.CopyTo(objs, 0);

                foreach (int hash in objs)
                {
                    bool bFound = false;
                    foreach (ViewCollectionItem item in itemsToPreFetch)
                    {
                        if (item.GetHashCode() == hash)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound == false)
                    {
                        _preFetched.Remove(hash);
                    }
                }
            }
            foreach (ViewCollectionItem item in itemsToPreFetch)
            {
                // Checked before each item, so a restart waits for at most the image that is
                // currently loading.
                if (_restartPreFetch)
                {
                    break;
                }

                lock (_preFetched)
                {
                    if (_preFetched.ContainsKey(item.GetHashCode()))
                    {
                        continue;
                    }
                }
                
                // The load runs outside the lock, so GetFromPreFetch is not blocked while it is in
                // progress.
                Image img = _framework.ThumbnailCache.GetImage(item, false);

                lock (_preFetched)
                {
                    _preFetched.Add(item.GetHashCode(), img);
                }
            }
        }

        internal Image GetFromPreFetch(ViewCollectionItem item)
        {
            lock (_preFetched)
            {
                // Returns null when the item has not been loaded yet or is not a current
                // neighbour.
                if (_preFetched.ContainsKey(item.GetHashCode()))
                {
                    return _preFetched[item.GetHashCode()];
                }
                return null;
            }
        }

        internal void MouseMove(Point point)
        {
            // Records the time the timer compares against and shows the control bar at once.
            _dtLastMouseMove = DateTime.Now;
            if (_fullScreenForms != null && _fullScreenForms.Length > 0)
            {
                _fullScreenForms[0].ShowControlBar = true;
            }
        }
    }
}
