/*
 * Shows groups of image collections as thumbnail stacks that shrink toward a vanishing point,
 * opens a stack into a browse view with a large image and a column of small thumbnails, and
 * switches that view into an order mode. Initialize must run first, because layout, scrolling and
 * painting all read the loaded config and the framework. SetVirturalSpace derives the column
 * count, scale and scroll range; PositionGroup, PositionStacks, PositionItemsInStack and
 * PositionCollection write the rectangles that painting and hit testing read back. Three timers
 * drive motion: the scroll timer eases _offset, the animation timer moves item rectangles and
 * commits the mode on its last tick, and an optional one-second timer samples the frame count.
 * Keyboard, mouse and drag handlers update _hitItem, the selection and the targets, then call
 * ReDraw, and OnPaint renders the frame through PaintView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Valdazo.Skins;
using PicMeFramework;
using PicMeViewer.UI;
using System.Drawing.Drawing2D;
using PicMeUtils;

namespace PicMeViewer
{
    /// <summary>
    /// Owner-drawn viewer with three modes: StackView, ImageBrowse and OrderMode. Each frame is
    /// built on a back-buffer bitmap and drawn to the screen at once. Mode changes are animated
    /// over _animationTickLength ticks, and scrolling eases _offset toward _targetOffset.
    /// </summary>
    public class PicMeViewerControl : UserControl, IPicMeViewer, IThumbnailConsumer, ICommandProvider
    {
        /// <summary>
        /// Container released by Dispose when it is set; InitializeComponent never assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private VScrollBar vScrollBar1;

        /// <summary>
        /// ShowView pushes the incoming view here whenever another view is already current.
        /// </summary>
        private Stack<PicMeView> _viewStack = new Stack<PicMeView>();
        /// <summary>
        /// One-second sampler for the FPS overlay; Initialize wires and starts it only when the
        /// FPSDisplay registry value was positive at construction.
        /// </summary>
        private Timer _fpsTimer = new Timer();

        /// <summary>
        /// Band of virtual space, in unscaled coordinates, inside which stacks and collection items
        /// are painted and hit-tested. AdjustBufferRect recomputes it whenever _offset, the scale
        /// or the vanishing point may have changed.
        /// </summary>
        private System.Drawing.Rectangle _bufferRect = new System.Drawing.Rectangle();

        private IFramework _framework;
        private PicMeViewerConfig _config;
        private PicMeView _currentView;
        private ViewCollection _selectedCollection;
        private ViewCollectionItem _selectedItem;
        /// <summary>
        /// The SelectedItem setter resets this to the single new item, and a click without Control
        /// empties it.
        /// </summary>
        private List<ViewCollectionItem> _selectedItems = new List<ViewCollectionItem>();
        /// <summary>
        /// Number of stack columns, never below the configured MinimumColumns; set by
        /// SetVirturalSpace and used by PositionStacks and by Up/Down, which step a whole row.
        /// </summary>
        private int _columns;
        private CaptionEditBox _editCaptionBox;

        /// <summary>
        /// OnPaint adds one per frame; _fpsTimer copies the count into _currentFPS each second and
        /// zeroes it, so _currentFPS is the number of frames painted in the last second.
        /// </summary>
        private int _frameCounter;
        private float _currentFPS;

        /// <summary>
        /// Supplies thumbnails for painting and hit testing and reports each thumbnail's own size
        /// through its ref parameter.
        /// </summary>
        private GDICache _gdiCache;

        // This is the item the user is "mousing over"
        private ViewCollectionItem _hitItem;
        /// <summary>
        /// Large image for the selected item in browse and order modes. It starts as the cached
        /// thumbnail and is replaced when ThumbnailAvailable delivers the requested image; it is
        /// locked while it is measured or drawn.
        /// </summary>
        private Image _currentImage;

        /// <summary>
        /// Counts animation ticks from 1 up to _animationTickLength; reaching that value ends the
        /// animation and resets it to 0.
        /// </summary>
        private int _animationTicks;
        /// <summary>
        /// Opacity of the large image. Going into order mode fades it from _maxAlpha down to
        /// _medAlpha, which is 20% of 255; any later animation raises it back.
        /// </summary>
        private byte _currentAlpha = 255;
        private byte _maxAlpha = 255;
        private byte _medAlpha = 51;
        /// <summary>
        /// 60 ticks at the 16 ms animation interval make a nominal 960 ms transition.
        /// </summary>
        private int _animationTickLength = 60;

        /// <summary>
        /// True while a mode animation runs. PaintLevel then draws the selected collection at its
        /// moving rectangles and shifts every other stack by _currentHideOffset; Back and ShowView
        /// check it before changing mode.
        /// </summary>
        private bool _bAnimating;
        /// <summary>
        /// Set by the scroll timer just before it invalidates, so OnPaint can tell its own scroll
        /// frames from other paint messages that arrive while scrolling.
        /// </summary>
        private bool _bScrollDraw;

        private Timer _animationTimer = new Timer();
        /// <summary>
        /// Mode the running or most recent animation heads to. PositionCollection also reads it:
        /// for Order it keeps each item's current Y.
        /// </summary>
        private ViewMode _animatingToMode = ViewMode.CollectionBrowse;

        /// <summary>
        /// _perspectives[i] is Perspective raised to i and scales stack level i; its length equals
        /// MaxDepth. With Perspective 0.9 the levels are 1, 0.9 and 0.81.
        /// </summary>
        private float[] _perspectives;

        /// <summary>
        /// Set when the animation into ItemBrowse completes so PaintView stops drawing the stacks;
        /// ShowView and Back clear it.
        /// </summary>
        private bool _hiddenStacks;
        /// <summary>
        /// Horizontal shift that slides the unselected stacks fully off the left edge while a
        /// collection is open; computed in SetVirturalSpace.
        /// </summary>
        private int _hideOffsetTotal;
        /// <summary>
        /// Current horizontal shift of the unselected stacks, animated toward _hideOffsetTotal when
        /// opening and back to 0 when returning to the stack view.
        /// </summary>
        private int _currentHideOffset;

        /// <summary>
        /// Current vertical scroll position in unscaled virtual units; ApplyOffset subtracts it
        /// before ApplyScale.
        /// </summary>
        private int _offset;
        private int _previousOffset; // for quick reverting from image browse
        /// <summary>
        /// Position the scroll timer eases _offset toward; wheel, scroll bar and keyboard handlers
        /// set it.
        /// </summary>
        private int _targetOffset;

        /// <summary>
        /// Layout width in unscaled units: the client width minus the scroll bar, or columns times
        /// cell width when the view had to be scaled down.
        /// </summary>
        private int _virtualWidth;

        /// <summary>
        /// Factor from virtual units to screen pixels; it is below 1 only when fewer than
        /// MinimumColumns cells fit across the control.
        /// </summary>
        private float _scale = 1.0f;

        /// <summary>
        /// Point the stack levels converge toward. OnResize puts it at the control's center, and
        /// moving the mouse while V is held drags it.
        /// </summary>
        private Point _vanishingPoint = new Point(0, 0);
        private SolidBrush _hitBrush = new SolidBrush(Color.FromArgb(128, 0, 0, 255));

        private Timer _scrollTimer = new Timer();

        /// <summary>
        /// True while a drag is over this control; OnGiveFeedback uses it to pick between the two
        /// drag cursors.
        /// </summary>
        private bool _dragInside;
        /// <summary>
        /// Drag cursors made by CreateCursorsFromItem from the dragged item's thumbnail; they are
        /// disposed and rebuilt at the start of every drag.
        /// </summary>
        private Cursor _dragDropCursor;
        private Cursor _dragDropCursorExtern;

        /// <summary>
        /// Buttons drawn on the hovered stack; clicking them rotates that stack's items.
        /// </summary>
        private PlusMinus _plusMinus = new PlusMinus();

        /// <summary>
        /// Reentrancy guard held during PaintView; ReDraw calls that arrive meanwhile are counted
        /// in _queuedRedraw instead.
        /// </summary>
        private bool _painting;
        /// <summary>
        /// PaintView replays one pending request per completed paint by invalidating again, so a
        /// burst of requests becomes a chain of repaints.
        /// </summary>
        private int _queuedRedraw;

        private bool _showFPS;
        /// <summary>
        /// Set by Closing; ReDraw then only counts requests and PaintView no longer replays them.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// True while the V key is held; OnMouseMove then moves the vanishing point instead of hit
        /// testing.
        /// </summary>
        private bool _bChangingVanishingPoint;
        
        private List<IPicMeViewerObserver> _observers = new List<IPicMeViewerObserver>();

        /// <summary>
        /// Created by OrderMode and reused as long as the same order provider is passed in.
        /// </summary>
        private OrderRenderer _orderRenderer;

        /// <summary>
        /// Per-instance identifiers that GetCommands stamps on its commands and ExecuteCommand
        /// matches against.
        /// </summary>
        private Guid _providerID = Guid.NewGuid();
        private Guid _fullScreenCommandID = Guid.NewGuid();
        private Guid _editCaptionCommand = Guid.NewGuid();

        public PicMeViewerControl()
        {
            // With AllPaintingInWmPaint and UserPaint set and OnPaintBackground empty, every
            // pixel, background included, is drawn in OnPaint.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);

            // Read before Initialize so Initialize knows whether to start the FPS timer.
            if (Reg.GetAppRegInt("FPSDisplay") > 0)
            {
                _showFPS = true;
            }

            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.SuspendLayout();
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScrollBar1.Location = new System.Drawing.Point(663, 0);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(17, 550);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar1_Scroll);
            // 
            // PicMeViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 23F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vScrollBar1);
            this.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.White;
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "PicMeViewerControl";
            this.Size = new System.Drawing.Size(680, 550);
            this.Load += new System.EventHandler(this.PicMeViewerControl_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets the flag that stops ReDraw from invalidating; requests made after this are counted
        /// but never replayed.
        /// </summary>
        public void Closing()
        {
            _isClosing = true;
        }

        /// <summary>
        /// Reads _config, so it is usable only after Initialize.
        /// </summary>
        public Size ThumbnailSize
        {
            get
            {
                return _config.ItemRegSize;
            }
        }



        /// <summary>
        /// Must be rerun whenever Perspective or MaxDepth changes, because GetItemStackedRect,
        /// HitTestLevel and PositionItemsInStack index this array by level. Perspective 0.8 with
        /// MaxDepth 3 gives 1, 0.8 and 0.64, level 0 being the full-size front item.
        /// </summary>
        private void ComputePerspectives()
        {
            _perspectives = new float[_config.MaxDepth];
            for (int i = 0; i < _config.MaxDepth; i++)
            {
                _perspectives[i] = (float)Math.Pow(_config.Perspective, i);
            }
        }

        /// <summary>
        /// Order matters: the config is loaded before ComputePerspectives and SetVirturalSpace read
        /// it. The scroll and animation timers are only wired here and start later on demand, and
        /// registering as a consumer lets the thumbnail cache call ThumbnailAvailable and
        /// ItemChanged.
        /// </summary>
        public void Initialize(IFramework framework)
        {
            _framework = framework;
            _gdiCache = new GDICache(_framework);
            _config = PicMeViewerConfig.OpenFrom(_framework.ConfigPath + Path.DirectorySeparatorChar + "viewerConfig.xml");
            ComputePerspectives();

            // 6 ms scroll ticks and 16 ms animation ticks are nominal; the WinForms timer may fire
            // less often.
            _scrollTimer.Interval = 6;
            _scrollTimer.Tick += new EventHandler(_scrollTimer_Tick);

            _animationTimer.Interval = 16;
            _animationTimer.Tick += _animationTimer_Tick;

            if (_showFPS)
            {
                _fpsTimer.Interval = 1000;
                _fpsTimer.Enabled = true;
                _fpsTimer.Tick += _fpsTimer_Tick;
            }

            SetVirturalSpace();
            _framework.ThumbnailCache.RegisterConsumer(this);
        }

        /// <summary>
        /// The list keeps duplicates, so an observer registered twice is notified twice.
        /// </summary>
        public void RegisterObserver(IPicMeViewerObserver observer)
        {
            _observers.Add(observer);
        }

        /// <summary>
        /// Observers are called in registration order on the caller's thread.
        /// </summary>
        private void NotifySelectedItemChange()
        {
            foreach (IPicMeViewerObserver observer in _observers)
            {
                observer.SelectedItemChanged(_selectedItem);
            }
        }

        private void NotifyModeChange(ViewMode mode)
        {
            foreach (IPicMeViewerObserver observer in _observers)
            {
                observer.ModeChanged(mode);
            }
        }

        /// <summary>
        /// Only acts from ItemBrowse with a selected collection; otherwise it returns without
        /// change. It installs the order panel, computes target rectangles for the collection and
        /// starts the animation, and the mode itself is committed on the animation's last tick.
        /// </summary>
        public void OrderMode(IOrderProvider orderProvider)
        {
            if (_currentView == null || _currentView.Mode != ViewMode.ItemBrowse || _selectedCollection == null)
            {
                return;
            }

            if (_orderRenderer == null || _orderRenderer.OrderProvider != orderProvider)
            {
                _orderRenderer = new OrderRenderer(_framework, orderProvider);
            }

            _orderRenderer.SelectedCollection = _selectedCollection;

            SetControlPanel(_orderRenderer.OrderPrintsPanel);

            // Set before PositionCollection, which reads it to keep each item's Y and so computes
            // an order layout.
            _animatingToMode = ViewMode.Order;

            PositionCollection(_selectedCollection, true);
            _bAnimating = true;
            _animationTimer.Start();
        }

        /// <summary>
        /// Each tick moves every item of the selected collection by ticks/length of its remaining
        /// distance to TargetRect. The fraction rises to 1 on the last tick, so the item lands
        /// exactly. Example for 100 px over 60 ticks: tick 1 moves round(1.67) = 2 px, tick 2 moves
        /// round(98 * 2 / 60) = 3 px, and tick 60 covers whatever is left.
        /// </summary>
        private void _animationTimer_Tick(object sender, EventArgs e)
        {
            _animationTicks++;

            if (_animatingToMode == ViewMode.Order)
            {
                // Fade toward order mode: alpha = 255 - ceil(204 * ticks / 60). At tick 30 that is
                // 255 - 102 = 153; at tick 60 it is 51.
                _currentAlpha = (byte)(_maxAlpha - (byte)Math.Ceiling((((float)(_maxAlpha - _medAlpha) * _animationTicks) / _animationTickLength)));
            }
            else if (_currentAlpha < _maxAlpha)
            {
                // Fade back up for any other target mode, while the alpha is below the maximum: at
                // tick 30 alpha is 153, and at tick 60 the subtracted term is 0, so the image is
                // opaque again.
                _currentAlpha = (byte)(_maxAlpha - (byte)Math.Ceiling((((float)(_maxAlpha - _medAlpha) * (_animationTickLength - _animationTicks)) / _animationTickLength)));
            }

            // ItemBrowse targets are stored in virtual units and are scaled here; Order targets
            // are used as stored. The moving rectangles are screen positions that PaintLevel draws
            // directly.
            if (_animatingToMode == ViewMode.ItemBrowse || _animatingToMode == ViewMode.Order)
            {
                // The stack shift is eased the same way as the items, reaching _hideOffsetTotal
                // exactly on the last tick.
                _currentHideOffset = (int)(Math.Round(_currentHideOffset + (_hideOffsetTotal - _currentHideOffset) * ((float)_animationTicks / _animationTickLength)));
                foreach (ViewCollectionItem item in _selectedCollection.Items)
                {
                    Rectangle rect = item.TargetRect;
                    if (_animatingToMode == ViewMode.ItemBrowse)
                    {
                        rect = ApplyScale(item.TargetRect);
                    }
                    Rectangle previousRect = item.Rect;

                    previousRect.X = (int)Math.Round(previousRect.X + (rect.X - previousRect.X) * ((float)_animationTicks / _animationTickLength));
                    previousRect.Y = (int)Math.Round(previousRect.Y + (rect.Y - previousRect.Y) * ((float)_animationTicks / _animationTickLength));
                    // Size snaps to the target at once; only the position is interpolated.
                    previousRect.Width = rect.Width;
                    previousRect.Height = rect.Height;

                    item.Rect = previousRect;
                }
            }
            else if (_animatingToMode == ViewMode.CollectionBrowse)
            {
                // Multiplying by (length - ticks) / length each tick slides the stacks back and
                // hits 0 on the last tick: with 60 ticks, -1800 becomes -1770 after tick 1.
                _currentHideOffset = (int)(Math.Round(_currentHideOffset * (float)(_animationTickLength - _animationTicks) / _animationTickLength));

                foreach (ViewCollectionItem item in _selectedCollection.Items)
                {
                    Rectangle rect = item.TargetRect;
                    Rectangle previousRect = item.Rect;

                    previousRect.X = (int)Math.Round(previousRect.X + (rect.X - previousRect.X) * ((float)_animationTicks / _animationTickLength));
                    previousRect.Y = (int)Math.Round(previousRect.Y + (rect.Y - previousRect.Y) * ((float)_animationTicks / _animationTickLength));
                    previousRect.Width = rect.Width;
                    previousRect.Height = rect.Height;

                    item.Rect = previousRect;
                }
            }


            // Last tick: stop the timer and commit the mode. _previousOffset must be taken before
            // _offset is replaced below, and only when leaving the stack view; Back() returns the
            // stack view to it.
            if (_animationTicks == _animationTickLength)
            {
                _animationTimer.Enabled = false;
                _bAnimating = false;
                _animationTicks = 0;
                if (_currentView.Mode == ViewMode.CollectionBrowse)
                {
                    _previousOffset = _offset;
                }

                // The mode changes here, at the end; OrderMode and GoToImageBrowseMode leave the
                // old mode in place while animating, whereas Back sets it before starting.
                _currentView.Mode = _animatingToMode;

                // On entering browse, the scroll jumps to the target set by GoToImageBrowseMode,
                // the stacks are hidden, and item rectangles are rewritten in virtual units,
                // replacing the screen-space rectangles used while animating.
                if (_animatingToMode == ViewMode.ItemBrowse)
                {
                    _offset = _targetOffset;
                    _hiddenStacks = true;

                    PositionCollection(_selectedCollection, false);

                    // Starts the highlight on the selected item so arrow keys step from it.
                    _hitItem = this.SelectedItem;
                }

                NotifyModeChange(_currentView.Mode);

                // The scroll range depends on the mode, so it is recomputed here; Value is set
                // only inside Minimum..Maximum because the scroll bar throws
                // ArgumentOutOfRangeException otherwise.
                SetVirturalSpace();
                if (_offset <= vScrollBar1.Maximum && _offset >= vScrollBar1.Minimum)
                {
                    vScrollBar1.Value = _offset;
                }
            }

            ReDraw();
        }

        private void _fpsTimer_Tick(object sender, EventArgs e)
        {
            // Called once a second, so the number of frames counted becomes frames per second.
            _currentFPS = _frameCounter;
            _frameCounter = 0;
        }

        /// <summary>
        /// Eases _offset by a ninth of the gap when it is 9 or more, by a third when it is 3 to 8,
        /// and snaps and stops under 3. Example with a gap of 8: it moves by 2, 2, 1 and 1, then
        /// snaps the last 2. Integer division truncates toward zero, so upward and downward
        /// scrolling behave alike.
        /// </summary>
        private void _scrollTimer_Tick(object sender, EventArgs e)
        {
            if (Math.Abs(_offset - _targetOffset) < 3)
            {
                _offset = _targetOffset;
                _scrollTimer.Enabled = false;
            }
            else if (Math.Abs(_offset - _targetOffset) < 9)
            {
                _offset += (_targetOffset - _offset) / 3;
            }
            else
            {
                _offset += (_targetOffset - _offset) / 9;
            }

            // The paint band follows the new _offset before the frame is drawn.
            AdjustBufferRect();

            _bScrollDraw = true;
            this.Invalidate();
        }

        /// <summary>
        /// Each group's Y comes from GroupEnds of the group before it, so groups are laid out in
        /// index order. The scroll range is refreshed only when asked and only for the view that is
        /// shown.
        /// </summary>
        public void RepositionGroupsOfView(PicMeView view, bool resetSpace)
        {
            for (int i = 0; i < view.Groups.Length; i++)
            {
                PicMeViewGroup group = view.Groups[i];
                PositionGroup(group, view, i);
            }

            if (resetSpace && _currentView == view)
            {
                SetVirturalSpace();
            }
        }

        /// <summary>
        /// Scans groups from the last one back, skipping empty groups, and returns the final
        /// collection of the first non-empty one; SetVirturalSpace uses it for the scroll maximum.
        /// </summary>
        private ViewCollection GetLastCollection()
        {
            if (_currentView == null)
            {
                return null;
            }

            for (int i = _currentView.Groups.Length - 1; i >= 0; i--)
            {
                PicMeViewGroup group = _currentView.Groups[i];
                if (group.Collections.Length > 0)
                {
                    return group.Collections[group.Collections.Length - 1];
                }
            }

            return null;
        }

        private delegate void SetVirtualSpaceDelegate();
        /// <summary>
        /// Work is marshalled to the UI thread with a blocking Invoke. Example: ItemRegSize width
        /// 150 plus margin 10 gives 160 px cells; 663 free pixels hold 4 columns at scale 1. If
        /// MinimumColumns were 5, the layout would use 5 columns, an 800-unit virtual width and
        /// scale 663 / 800 = 0.83.
        /// </summary>
        private void SetVirturalSpace()
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new SetVirtualSpaceDelegate(SetVirturalSpace));
                return;
            }

            // Returns early until Initialize has loaded the config, such as on a resize during
            // construction.
            if (_config == null)
            {
                return;
            }

            int imageWidth = _config.ItemRegSize.Width + _config.ItemRegMargin;
            int free = Width - vScrollBar1.Width;
            int columns = free / imageWidth;

            int previousColumns = _columns;

            if (columns < _config.MinimumColumns)
            {
                _columns = _config.MinimumColumns;
                _scale = (float)free / (imageWidth * _columns);
                _virtualWidth = imageWidth * _columns;
            }
            else
            {
                _columns = columns;
                _scale = 1.0f;
                _virtualWidth = free;
            }

            if (_currentView != null)
            {
                // Stack positions depend on the column count, so they are relaid out only when it
                // changes.
                if (_columns != previousColumns)
                {
                    RepositionGroupsOfView(_currentView, false);
                }

                // In stack view the range ends one stack height below the top of the last stack;
                // in browse view it ends at the top of the last small item.
                if (_currentView.Mode == ViewMode.CollectionBrowse)
                {
                    ViewCollection col = GetLastCollection();
                    if (col == null)
                    {
                        vScrollBar1.Maximum = 0;
                    }
                    else
                    {
                        vScrollBar1.Maximum = col.Rect.Y + _config.ItemRegSize.Height;
                    }
                }
                else if (_currentView.Mode == ViewMode.ItemBrowse)
                {
                    PositionCollection(_selectedCollection, false);
                    if (_selectedCollection != null)
                    {
                        vScrollBar1.Maximum = _selectedCollection.Items[_selectedCollection.Items.Length - 1].Rect.Y;
                    }
                    
                }
                
            }

            // Accounts for a scaled viewport
            vScrollBar1.LargeChange = (int)Math.Round((double)Height / _scale);
            vScrollBar1.SmallChange = _framework.Viewer.ThumbnailSize.Height;

            // The stacked projection maps x to vp.X + (x - vp.X) * p. Adding -vp.X / p - 2W (W is
            // the virtual width) turns that into p * (x - vp.X - 2W), which is negative for every
            // x up to W, so every level lands left of the view. Example: vp.X 340, p 0.729, W 663
            // gives -466 - 1326 = -1792.
            _hideOffsetTotal = (int)Math.Round(-_vanishingPoint.X / _perspectives[_config.MaxDepth - 1] - (_virtualWidth * 2));

            AdjustBufferRect();
            ReDraw();
        }

        /// <summary>
        /// Previous cursors are disposed first. With no item or no thumbnail both cursors stay
        /// null, and OnGiveFeedback then leaves the default cursors in place.
        /// </summary>
        private void CreateCursorsFromItem(ViewCollectionItem item)
        {
            // Clean up previously allocated cursors
            if (_dragDropCursor != null)
            {
                _dragDropCursor.Dispose();
                _dragDropCursor = null;
            }
            if (_dragDropCursorExtern != null)
            {
                _dragDropCursorExtern.Dispose();
                _dragDropCursorExtern = null;
            }

            if (item == null)
            {
                return;
            }

            Image cursorImg = _framework.ThumbnailCache.GetThumbnail(item, true);
            if (cursorImg == null)
            {
                return;
            }
            // the GetThumbnail docs advise that we may not hold lock on the cache object for long, so
            // clone the object before doing any drawing on it.
            cursorImg = (Image)cursorImg.Clone();

            // Pointer image loaded from an embedded resource next to this type.
            Image dragImage = new Bitmap(typeof(PicMeViewerControl), "UI.Cursor.png");

            // Cursor for in-window drag
            Bitmap internalCursorImage = new Bitmap(cursorImg.Width, cursorImg.Height);
            // cursor for external drag
            Bitmap externalCursorImage = new Bitmap((cursorImg.Width + dragImage.Width) * 2, (cursorImg.Height + dragImage.Height) * 2);

            Graphics internalGfx = Graphics.FromImage(internalCursorImage);
            Graphics externalGfx = Graphics.FromImage(externalCursorImage);

            System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
            // Identity color matrix except alpha, scaled to 0.8, so both cursors show the
            // thumbnail at 80% opacity.
            colorMatrix.Matrix00 = colorMatrix.Matrix11 = colorMatrix.Matrix22 = colorMatrix.Matrix44 = 1;
            colorMatrix.Matrix33 = 0.8f;
            System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
            ia.SetColorMatrix(colorMatrix);
            internalGfx.DrawImage(cursorImg, new Rectangle(0, 0, cursorImg.Width, cursorImg.Height), 0, 0, cursorImg.Width, cursorImg.Height, GraphicsUnit.Pixel, ia);

            externalGfx.DrawImage(cursorImg, new Rectangle(cursorImg.Width + dragImage.Width * 2, cursorImg.Height + dragImage.Height * 2, cursorImg.Width, cursorImg.Height), 0, 0, cursorImg.Width, cursorImg.Height, GraphicsUnit.Pixel, ia);
            externalGfx.DrawImage(dragImage, cursorImg.Width + dragImage.Width, cursorImg.Height + dragImage.Height);

            internalGfx.Flush();
            internalGfx.Dispose();

            externalGfx.Flush();
            externalGfx.Dispose();

            this._dragDropCursor = new Cursor(internalCursorImage.GetHicon());

            this._dragDropCursorExtern = new Cursor(externalCursorImage.GetHicon());
        }

        /// <summary>
        /// The band extends above _offset by one scaled stack height plus the distance the deepest
        /// projection can lift a stack toward the vanishing point, and it extends the same amount
        /// below the screen. Example: offset 0, height 120, scale 1, vp.Y 275, Perspective 0.9 and
        /// MaxDepth 3 give d 0.729, Y = -120 - 377 + 275 = -222, and height 550 + 444 = 994.
        /// </summary>
        private void AdjustBufferRect()
        {
            _bufferRect.X = 0;
            _bufferRect.Width = _virtualWidth;
            
            double d = Math.Pow(_config.Perspective, _config.MaxDepth);
            _bufferRect.Y = (int)(-(_config.ItemRegSize.Height / _scale) - (_vanishingPoint.Y / d) + _offset + _vanishingPoint.Y);
            _bufferRect.Height = (int)(this.Height / _scale + (_offset - _bufferRect.Y) * 2);
        }

        /// <summary>
        /// Screen area left of the scroll bar, expressed in virtual units with its top at _offset;
        /// at scale 0.8 a 663x550 area becomes 828x687.
        /// </summary>
        private Rectangle GetViewableRect()
        {
            Rectangle rect = ClientRectangle;
            rect.Width = rect.Width - this.vScrollBar1.Width;
            rect.Y = _offset;
            rect.Height = (int)Math.Floor(rect.Height / _scale);
            rect.Width = (int)Math.Floor(rect.Width / _scale);
            return rect;
        }

        public ViewCollectionItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            // Acts only on an actual change; the multi-selection is reset to just the new item,
            // which may be null, and observers are notified.
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;

                    _selectedItems.Clear();
                    _selectedItems.Add(_selectedItem);
                    NotifySelectedItemChange();
                }
            }
        }

        /// <summary>
        /// Stops any running animation, clears the highlight and hidden stacks, shows the new
        /// view's control panel and scrolls to the top.
        /// </summary>
        public void ShowView(PicMeView view)
        {
            _animationTimer.Enabled = false;
            _animationTicks = 0;
            _hiddenStacks = false;
            _hitItem = null;

            if (_currentView != null)
            {
                _viewStack.Push(view);
                // When an order-mode view is left while idle, the outgoing view takes the incoming
                // view's mode and the selected collection is laid out again as a column, because
                // _animatingToMode is no longer Order.
                if ((_currentView.Mode == ViewMode.Order) && !_bAnimating)
                {
                    _currentView.Mode = view.Mode;
                    _animatingToMode = ViewMode.ItemBrowse;
                    
                    PositionCollection(_selectedCollection, false);
                }
            }
            _currentView = view;
            
            Control panel = _currentView.GetControlPanel(_currentView.Mode);

            SetControlPanel(panel);

            NotifyModeChange(_currentView.Mode);

            // Value is zeroed before SetVirturalSpace changes Maximum, so the assignment is always
            // within range.
            vScrollBar1.Value = 0;
            _targetOffset = 0;
            _offset = 0;
            _currentHideOffset = 0;

            SetVirturalSpace();
            AdjustBufferRect();

            // Enabling the scroll timer with the gap already 0 produces one scroll frame, after
            // which the timer stops itself.
            _scrollTimer.Enabled = true;

            ReDraw();
        }

        private delegate void SetControlPanelDelegate(Control panel);
        /// <summary>
        /// Runs on the framework panel's thread. It clears the panel and adds at most one child;
        /// null leaves it empty.
        /// </summary>
        private void SetControlPanel(Control panel)
        {
            if (_framework.PicMeControlPanel.InvokeRequired)
            {
                _framework.PicMeControlPanel.Invoke(new SetControlPanelDelegate(SetControlPanel), (object)panel);
                return;
            }

            _framework.PicMeControlPanel.Controls.Clear();

            if (panel != null)
            {
                _framework.PicMeControlPanel.Controls.Add(panel);
            }
        }

        /// <summary>
        /// A group starts where the previous one ends, or at 0 for the first. A header reserves
        /// ItemRegMargin above its stacks: if the previous group ends at 490 and the margin is 10,
        /// this group sits at 490 and its stacks start at 500.
        /// </summary>
        private void PositionGroup(PicMeViewGroup group, PicMeView view, int groupIdx)
        {
            int y = 0;
            if (groupIdx > 0 && view.Groups.Length > 0)
            {
                y = GroupEnds(groupIdx - 1, view);
            }
            group.Location = new Point(0, y);

            if (group.GroupText != null)
            {
                // space out the groups for the group headers
                y += _config.ItemRegMargin;
            }

            PositionStacks(group.Collections, y);
        }

        /// <summary>
        /// Passing Groups.Length places the new group after the current last group.
        /// </summary>
        public void PositionNewGroup(PicMeViewGroup newGroup, PicMeView view)
        {
            PositionGroup(newGroup, view, view.Groups.Length);
        }

        /// <summary>
        /// Row-major grid. With 4 columns, 150x120 cells and margin 10 starting at 0, index 5 goes
        /// to column 1, row 1, at (160, 130).
        /// </summary>
        private void PositionStacks(ViewCollection[] collections, int startingY)
        {
            int height = _config.ItemRegSize.Height;
            int width = _config.ItemRegSize.Width;
            int margin = _config.ItemRegMargin;

            for (int i = 0; i < collections.Length; i++)
            {
                ViewCollection col = collections[i];
                int x = (i % _columns) * (width + margin);
                int y = startingY + ((i / _columns) * (height + margin));

                col.Rect = new Rectangle(x, y, width, height);
            }
        }

        // interesting recursion
        private int GroupEnds(int groupIdx, PicMeView view)
        {
            if (groupIdx < 0)
            {
                return 0;
            }

            PicMeViewGroup thisGroup = view.Groups[groupIdx];

            if (thisGroup.Collections.Length > 0)
            {
                return thisGroup.Collections[thisGroup.Collections.Length - 1].Rect.Y + _config.ItemRegSize.Height;
            }
            else if (thisGroup.GroupText != null)
            {
                return GroupEnds(groupIdx - 1, view) + _config.ItemRegMargin;
            }
            else
            {
                return GroupEnds(groupIdx - 1, view);
            }
        }

        private delegate void ReDrawDelegate();
        /// <summary>
        /// While painting or closing, the request is counted rather than run. Calls from other
        /// threads block on Invoke, and Invalidate only schedules a paint.
        /// </summary>
        public void ReDraw()
        {
            if (_painting || _isClosing)
            {
                _queuedRedraw++;
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new ReDrawDelegate(ReDraw));
                return;
            }

            this.Invalidate();
        }

        /// <summary>
        /// A wheel over a stack in stack view rotates that stack, or every stack when Control is
        /// held. Anywhere else it scrolls by one thumbnail height, clamped to 0..Maximum. A
        /// negative Delta rotates up and scrolls down.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            ViewCollectionItem hit = HitTest(e.Location);
            if (hit != null)
            {
                _hitItem = hit;
            }

            if (hit != null && _currentView.Mode == ViewMode.CollectionBrowse)
            {
                if ((ModifierKeys & Keys.Control) == Keys.Control)
                {
                    ScrollCollection(e.Delta < 0, null);
                }
                else
                {
                    ScrollCollection(e.Delta < 0, hit.ParentCollection);
                }
            }
            else
            {
                int multi = 1;
                if (e.Delta > 0)
                {
                    multi = -1;
                }

                _targetOffset += this.ThumbnailSize.Height * multi;
                if (_targetOffset < 0)
                {
                    _targetOffset = 0;
                }
                else if (_targetOffset > vScrollBar1.Maximum)
                {
                    _targetOffset = vScrollBar1.Maximum;
                }

                // The clamped target is also in the scroll bar's range, so this assignment cannot
                // throw.
                vScrollBar1.Value = _targetOffset;
                _scrollTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Rotates each chosen collection by one place. Collections with zero or one item are left
        /// alone, and each rotated collection triggers its own ReDraw.
        /// </summary>
        private void ScrollCollection(bool bUp, ViewCollection onlyCollection)
        {
            if (_currentView == null)
            {
                return;
            }

            ViewCollection[] ary = null;
            if (onlyCollection != null)
            {
                ary = new ViewCollection[] {onlyCollection};
            }
            else
            {
                List<ViewCollection> items = new List<ViewCollection>();
                foreach (PicMeViewGroup group in _currentView.Groups)
                {
                    if (group.Collections != null)
                    {
                        items.AddRange(group.Collections);
                    }
                }
                ary = items.ToArray();
            }

            foreach (ViewCollection collection in ary)
            {
                ViewCollectionItem[] items = collection.Items;
                if (items.Length > 1)
                {

                    ViewCollectionItem first = items[0];
                    ViewCollectionItem last = items[items.Length - 1];

                    // Up moves the front item to the back: A, B, C becomes B, C, A. Down does the
                    // reverse and gives C, A, B.
                    if (bUp)
                    {
                        // rotate the array up
                        for (int i = 0; i < items.Length - 1; i++)
                        {
                            items[i] = items[i + 1];
                        }
                        items[items.Length - 1] = first;
                    }
                    else
                    {
                        // rotate the array down
                        for (int i = items.Length - 1; i > 0; i--)
                        {
                            items[i] = items[i - 1];
                        }
                        items[0] = last;
                    }

                    // Assigning the array back passes the rotated order through the Items setter.
                    collection.Items = items;
                    ReDraw();
                }
            }
        }

        /// <summary>
        /// Pulls the rectangle toward the vanishing point by the level's factor. With vp (340,
        /// 275), rect (100, 50, 150, 120) and factor 0.8: x = 340 - 240 * 0.8 = 148, y = 275 - 225
        /// * 0.8 = 95, size 120x96.
        /// </summary>
        private Rectangle GetItemStackedRect(Rectangle collectionRect, int itemLevel)
        {
            float perspective = _perspectives[itemLevel];

            return new Rectangle(
                (int)Math.Round(_vanishingPoint.X + (collectionRect.X - _vanishingPoint.X) * perspective), (int)Math.Round(_vanishingPoint.Y + (collectionRect.Y - _vanishingPoint.Y) * perspective),
                (int)Math.Round(collectionRect.Width * perspective), (int)Math.Round(collectionRect.Height * perspective)
            );
        }

        private Rectangle ApplyOffset(Rectangle rect)
        {
            return ApplyOffset(rect, _offset);
        }

        /// <summary>
        /// Rectangle is a struct, so the caller's value is not changed.
        /// </summary>
        private Rectangle ApplyOffset(Rectangle rect, int offset)
        {
            rect.Y -= offset;
            return rect;
        }

        /// <summary>
        /// Callers apply the offset first and then the scale, so the offset stays in virtual units:
        /// Y 500 at offset 300 and scale 0.8 gives 160.
        /// </summary>
        private Rectangle ApplyScale(Rectangle rect)
        {
            rect.X = (int)Math.Round(rect.X * _scale);
            rect.Y = (int)Math.Round(rect.Y * _scale);
            rect.Width = (int)Math.Round(rect.Width * _scale);
            rect.Height = (int)Math.Round(rect.Height * _scale);
            return rect;
        }

        /// <summary>
        /// Draws item levelIdx of every stack whose top-left corner lies in the paint band.
        /// PaintStacks calls it from the deepest level forward, so front items overdraw those
        /// behind.
        /// </summary>
        protected void PaintLevel(Graphics g, int levelIdx)
        {
            for (int i = 0; i < _currentView.Groups.Length; i++)
            {
                PicMeViewGroup group = _currentView.Groups[i];
                
                for (int j = 0; j < group.Collections.Length; j++)
                {
                    ViewCollection col = group.Collections[j];
                    if (col.Items.Length > levelIdx)
                    {
                        // The band test uses the raw virtual position, before offset, scale or
                        // perspective.
                        if (_bufferRect.Contains(col.Rect.Location))
                        {
                            Size thumbSize = new Size();

                            ViewCollectionItem item = col.Items[levelIdx];
                            Image thumbnail = _gdiCache.GetThumbnail(item, ref thumbSize);

                            // Small (order fly-out) images are centered in their space
                            // The other methods do this too, but they also resize the space
                            // to fit the resized image, which this method doesn't need to do.
                            Rectangle rect = col.Rect;
                            

                            // While animating, the selected collection's items are drawn at their
                            // moving screen rectangles and every other stack is slid by the
                            // current hide shift.
                            if (_bAnimating)
                            {
                                if (_selectedCollection == col)
                                {
                                    if (thumbnail != null)
                                    {
                                        // The selected collection is drawn where the animation has moved its items
                                        g.DrawImage(thumbnail, item.Rect);
                                        // Skips the stacked placement and highlight for this item.
                                        continue;
                                    }
                                    PaintMissingItem(item.Rect, g);
                                }
                                else
                                {
                                    rect.X += _currentHideOffset;
                                }
                            }

                            // Order of steps: scroll, then scale to screen, then shrink toward the
                            // vanishing point in screen coordinates.
                            rect = ApplyScale(ApplyOffset(rect));

                            Rectangle r = GetItemStackedRect(rect, levelIdx);

                            if (thumbnail == null)
                            {
                                PaintMissingItem(r, g);
                            }
                            else
                            {
                                // The thumbnail is sized by CompatibleSize to fit the slot and
                                // centered within it.
                                Size imgSize = ImageUtils.CompatibleSize(thumbSize, r.Size);

                                r.X += (r.Width - imgSize.Width) / 2;
                                r.Y += (r.Height - imgSize.Height) / 2;
                                r.Size = imgSize;

                                g.DrawImage(thumbnail, r);
                            }

                            // Items are matched by hash code; the 3 px pen is inset by half its
                            // width so the frame stays inside the image.
                            if (_hitItem != null && _hitItem.GetHashCode() == item.GetHashCode())
                            {
                                Pen pen = new Pen(Color.Blue, 3);
                                g.DrawRectangle(pen, r.X + pen.Width / 2, r.Y + pen.Width / 2, r.Width - pen.Width, r.Height - pen.Width);
                                pen.Dispose();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the selected collection's small items that lie fully in the band. An item still at
        /// exactly ItemSmallSize is reshaped once to its thumbnail's proportions and centered: a
        /// 100x100 slot holding a 100x75 result moves down 12. After that its size differs, so it
        /// is not adjusted again.
        /// </summary>
        private void PaintCollection(Graphics g, ViewCollection collection)
        {
            foreach (ViewCollectionItem item in collection.Items)
            {
                if (_bufferRect.Contains(item.Rect))
                {
                    Rectangle rect = new Rectangle();

                    Size thumbSize = new Size();

                    Image thumbnail = _gdiCache.GetThumbnail(item, ref thumbSize);
                    if (thumbnail == null)
                    {
                        rect = ApplyScale(ApplyOffset(item.Rect));
                        PaintMissingItem(rect, g);
                    }
                    else
                    {
                        if (item.Rect.Size == _config.ItemSmallSize)
                        {
                            item.Rect.Size = ImageUtils.CompatibleSize(thumbSize, _config.ItemSmallSize);
                            item.Rect.X += (_config.ItemSmallSize.Width - item.Rect.Size.Width) / 2;
                            item.Rect.Y += (_config.ItemSmallSize.Height - item.Rect.Size.Height) / 2;
                        }
                        rect = ApplyScale(ApplyOffset(item.Rect));

                        g.DrawImage(thumbnail, rect);
                    }

                    if (_hitItem != null && _hitItem.GetHashCode() == item.GetHashCode())
                    {
                        Pen pen = new Pen(Color.Blue, 3);
                        g.DrawRectangle(pen, rect.X + pen.Width / 2, rect.Y + pen.Width / 2, rect.Width - pen.Width, rect.Height - pen.Width);
                        pen.Dispose();
                    }

                    // In order mode each painted item also gets its order controls, placed with
                    // the current scroll and the small column's width.
                    if (_currentView.Mode == ViewMode.Order)
                    {
                        _orderRenderer.PaintOrder(g, _offset, _config.ItemSmallSize.Width + _config.ItemSmallMargin, item);
                    }
                }
            }
        }

        /// <summary>
        /// Deepest level first, so level 0 ends up on top.
        /// </summary>
        protected void PaintStacks(Graphics g)
        {
            for (int level = _config.MaxDepth - 1; level >= 0; level--)
            {
                PaintLevel(g, level);
            }
        }

        /// <summary>
        /// The image area is everything left of the small column, scaled, with 40 px kept at the
        /// bottom for the caption. Example: width 663 minus 100 and margin 10 gives 553; height 550
        /// gives 510. With an image, the rectangle shrinks to the image's fitted size, centered,
        /// and the caption strip lies directly under it.
        /// </summary>
        private Rectangle GetSingleImageAvailableSpace(ref Rectangle captionRect)
        {
            Rectangle rect = new Rectangle(0, 0, _virtualWidth - _config.ItemSmallSize.Width - _config.ItemSmallMargin, Height);
            rect = ApplyScale(rect);
            rect.Height = this.Height - 40;
            if (_currentImage != null)
            {
                Size size;
                lock (_currentImage)
                {
                    size = ImageUtils.CompatibleSize(ref _currentImage, rect.Size);
                }
                rect = new Rectangle((rect.Width - size.Width) / 2, (rect.Height - size.Height) / 2, size.Width, size.Height);
            }

            captionRect = new Rectangle(rect.X, rect.Bottom, rect.Width, 40);

            return rect;
        }

        /// <summary>
        /// Returns null with no selection or no provider for the item.
        /// </summary>
        private string GetCaption()
        {
            if (_selectedItem == null)
            {
                return null;
            }
            string caption = null;
            IContentProvider provider = _framework.GetContentProvider(_selectedItem.ProviderID);
            if (provider != null)
            {
                caption = provider.GetCaption(_selectedItem);
            }
            return caption;
        }

        private void PaintSelectedItem(Graphics g, Rectangle clipRect)
        {
            string caption = GetCaption();
            Rectangle captionRect = new Rectangle();  
            Rectangle rect = GetSingleImageAvailableSpace(ref captionRect);


            if (_currentImage != null)
            {
                lock (_currentImage)
                {
                    // A default ColorMatrix is the identity, so only alpha changes: 153 draws the
                    // image at 60% opacity.
                    if (_currentAlpha < _maxAlpha)
                    {
                        System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
                        colorMatrix.Matrix33 = _currentAlpha / 255f;
                        System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
                        ia.SetColorMatrix(colorMatrix);
                        g.DrawImage(_currentImage, rect, 0, 0, _currentImage.Width, _currentImage.Height, GraphicsUnit.Pixel, ia);
                        ia.Dispose();
                    }
                    else
                    {
                        g.DrawImage(_currentImage, rect);
                    }
                }
            }
            else
            {
                PaintMissingItem(rect, g); // we will be drawing twice sometimes... probably wont matter.
            }

            // Order mode shows no caption or caption prompt.
            if (_currentView.Mode != ViewMode.Order)
            {
                if (caption != null && caption.Length > 0)
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    g.DrawString(caption, this.Font, Brushes.White, captionRect.Left, captionRect.Top);

                    // The underline sits 2 px below the image plus one text height.
                    SizeF sf = g.MeasureString(caption, this.Font);
                    Pen p = Pens.White;
                    float y = rect.Bottom + 2 + sf.Height;
                    g.DrawLine(p, captionRect.Left, y, captionRect.Right, y);
                }
                else
                {
                    // Without a caption, a grey prompt is drawn only when the item's provider
                    // reports the caption as editable.
                    IContentProvider p = _framework.GetContentProvider(_selectedItem.ProviderID);
                    if (p != null && p.IsEditable(new EditableField[]{EditableField.Caption}, _selectedItem))
                    {
                        caption = "Click here to add a caption";

                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        Color clrText = Color.FromArgb(127, 127, 127);
                        Brush b = new SolidBrush(clrText);
                        g.DrawString(caption, this.Font, b, captionRect.Left, captionRect.Top);

                        SizeF sf = g.MeasureString(caption, this.Font);
                        Pen pen = new Pen(clrText, 1);
                        float y = rect.Bottom + 2 + sf.Height;
                        g.DrawLine(pen, captionRect.Left, y, captionRect.Right, y);
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when no group has header text. Each header is drawn as two black copies
        /// offset by 1 and 2 px, then white on top, giving a shadow.
        /// </summary>
        private void PaintGroupText(Graphics g)
        {
            bool bNeedsPaint = false;
            Font f = new Font("Arial", 15);
            if (_currentView != null)
            {
                foreach (PicMeViewGroup group in _currentView.Groups)
                {
                    if (group.GroupText != null && group.GroupText.Length > 0)
                    {
                        bNeedsPaint = true;
                        break;
                    }
                }
            }

            if (!bNeedsPaint)
            {
                return;
            }

            foreach (PicMeViewGroup group in _currentView.Groups)
            {
                if (group.GroupText != null && group.GroupText.Length > 0)
                {
                    Point p = group.Location;
                    // Subtracting (offset - padding) scrolls the header and lowers it by the
                    // padding: Y 490, offset 300 and padding 5 give 195 before scaling.
                    p.Y -= _offset - _config.GroupPadding;
                    
                    p.Y = (int)(Math.Round(p.Y * _scale));
                    // Headers slide with the stacks while they return from the side.
                    p.X += _currentHideOffset;

                    g.DrawString(group.GroupText, f, Brushes.Black, p.X + 1, p.Y + 1);
                    g.DrawString(group.GroupText, f, Brushes.Black, p.X + 2, p.Y + 2);
                    g.DrawString(group.GroupText, f, Brushes.White, p);
                }
            }
        }

        /// <summary>
        /// Draws the stacks unless hidden, plus the rotate buttons on a hovered stack of two or
        /// more items when idle. Browse and order modes then add the large image and the column,
        /// and the stack view adds headers. One queued redraw is replayed at the end.
        /// </summary>
        protected void PaintView(Graphics g, Rectangle clipRect)
        {
            if (_painting)
            {
                return;
            }

            _painting = true;
            if (_currentView != null)
            {
                if (!_hiddenStacks)
                {
                    PaintStacks(g);
                    if (!_bAnimating && _hitItem != null && _hitItem.ParentCollection.Items.Length > 1 )
                    {
                        Rectangle rect = ApplyScale(ApplyOffset(_hitItem.ParentCollection.Rect));

                        _plusMinus.Draw(g, rect);
                    }
                }

                if (_currentView.Mode == ViewMode.ItemBrowse || _currentView.Mode == ViewMode.Order)
                {
                    PaintSelectedItem(g, clipRect);
                    PaintCollection(g, _selectedCollection);
                }
                else if (_currentView.Mode == ViewMode.CollectionBrowse)
                {
                    PaintGroupText(g);
                }
            }
            _painting = false;
            if (_queuedRedraw > 0 && !_isClosing)
            {
                _queuedRedraw--;
                this.Invalidate();
            }
        }

        public PicMeView CurrentView
        {
            get
            {
                return _currentView;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Holding V lets OnMouseMove move the vanishing point.
            if (e.KeyCode == Keys.V)
            {
                _bChangingVanishingPoint = true;
            }
            

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.V)
            {
                _bChangingVanishingPoint = false;
            }
            base.OnKeyUp(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
        }

        

        /// <summary>
        /// Finds the collection offset places from (group, collection). Past a group's end it moves
        /// to the first collection of the next group, before its start to the last collection of
        /// the previous group, and it clamps at the view's ends. Invalid starting indices leave the
        /// outputs as they were. Example: index 3 of a 5-collection group with offset 4 goes to
        /// index 0 of the next group.
        /// </summary>
        private void GetNext(int groupIDX, int collectionIDX, int offset, ref int nextGroupIDX, ref int nextCollectionIDX)
        {
            if (_currentView.Groups.Length <= groupIDX || groupIDX < 0)
            {
                return;
            }

            PicMeViewGroup group = _currentView.Groups[groupIDX];

            if (group.Collections.Length <= collectionIDX || collectionIDX < 0)
            {
                return;
            }

            if (group.Collections.Length > collectionIDX + offset && (collectionIDX + offset) >= 0)
            {
                nextGroupIDX = groupIDX;
                nextCollectionIDX = collectionIDX + offset;

                if (_currentView.Groups[nextGroupIDX].Collections.Length <= 0)
                {
                    if (offset > 0)
                    {
                        GetNext(nextGroupIDX, nextCollectionIDX, 1, ref nextGroupIDX, ref nextCollectionIDX);
                    }
                }
                return;
            }
            else
            {
                if (offset > 0)
                {
                    if (_currentView.Groups.Length > groupIDX + 1)
                    {
                        nextGroupIDX = groupIDX + 1;
                        GetNext(nextGroupIDX, 0, 0, ref nextGroupIDX, ref nextCollectionIDX);
                    }
                    else
                    {
                        // Moving forward past the last group stays on that group's final
                        // collection.
                        GetNext(groupIDX, _currentView.Groups[groupIDX].Collections.Length - 1, 0, ref nextGroupIDX, ref nextCollectionIDX);
                    }
                }
                else
                {
                    if (0 <= groupIDX - 1)
                    {
                        GetNext(groupIDX - 1, _currentView.Groups[groupIDX - 1].Collections.Length - 1, 0, ref nextGroupIDX, ref nextCollectionIDX);
                    }
                    else
                    {
                        // Moving backward past the first group stays on its first collection.
                        GetNext(groupIDX, 0, 0, ref nextGroupIDX, ref nextCollectionIDX);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the highlight (_hitItem) by offset collections in stack view, or the highlight and
        /// the selection by offset items in browse view. It scrolls only when the target is not
        /// fully visible.
        /// </summary>
        private void KeyboardSelect(int offset)
        {
            if (_currentView == null)
            {
                return;
            }

            _bAnimating = true;
            Rectangle viewableRect = GetViewableRect();

            // Shares this lock with the hit updates in OnMouseClick and OnMouseMove.
            lock (this)
            {


                ViewCollectionItem lastItem = _hitItem;
                ViewCollectionItem nextItem = null;

                if (_currentView.Mode == ViewMode.CollectionBrowse)
                {
                    // Stack view: finds the hovered stack, steps with GetNext and highlights the
                    // target's front item.
                    if (_hitItem != null)
                    {
                        // find the group and collection of the current item
                        for (int groupIdx = 0; groupIdx < _currentView.Groups.Length && nextItem == null; groupIdx++)
                        {
                            PicMeViewGroup group = _currentView.Groups[groupIdx];
                            for (int collectionIdx = 0; collectionIdx < group.Collections.Length && nextItem == null; collectionIdx++)
                            {
                                ViewCollection col = group.Collections[collectionIdx];
                                if (col == _hitItem.ParentCollection)
                                {
                                    int nextGroupIdx = 0;
                                    int nextCollectionIdx = 0;
                                    GetNext(groupIdx, collectionIdx, offset, ref nextGroupIdx, ref nextCollectionIdx);
                                    // GetNext can leave the indices at 0, 0, so the target is
                                    // bounds-checked before use.
                                    if (_currentView.Groups.Length > nextGroupIdx && _currentView.Groups[nextGroupIdx].Collections.Length > nextCollectionIdx && _currentView.Groups[nextGroupIdx].Collections[nextCollectionIdx].Items.Length > 0)
                                    {
                                        nextItem = _currentView.Groups[nextGroupIdx].Collections[nextCollectionIdx].Items[0];
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // select the last visible stack
                        for (int groupIdx = _currentView.Groups.Length - 1; groupIdx >= 0 && nextItem == null; groupIdx--)
                        {
                            PicMeViewGroup group = _currentView.Groups[groupIdx];
                            for (int collectionIdx = group.Collections.Length - 1; collectionIdx >= 0; collectionIdx--)
                            {
                                ViewCollection col = group.Collections[collectionIdx];
                                if (col.Rect.IntersectsWith(viewableRect) && col.Items.Length > 0)
                                {
                                    nextItem = col.Items[0];
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (_currentView.Mode == ViewMode.ItemBrowse)
                {
                    // Browse view: steps within the open collection, clamped to its ends; 5 items,
                    // index 3 and offset 2 gives the last item.
                    if (_selectedCollection != null && _hitItem != null)
                    {
                        int idx = -1;
                        for (int k = 0; k < _selectedCollection.Items.Length; k++)
                        {
                            if (_selectedCollection.Items[k] == _hitItem)
                            {
                                idx = k;
                                break;
                            }
                        }
                        if (idx >= 0)
                        {
                            if (idx + offset >= _selectedCollection.Items.Length)
                            {
                                nextItem = _selectedCollection.Items[_selectedCollection.Items.Length - 1];
                            }
                            else if ((idx + offset) < 0)
                            {
                                nextItem = _selectedCollection.Items[0];
                            }
                            else
                            {
                                nextItem = _selectedCollection.Items[idx + offset];
                            }
                        }
                    }
                }

                _bAnimating = false;
                if (lastItem != nextItem && (nextItem != null))                
                {
                    _hitItem = nextItem;

                    if (_currentView.Mode == ViewMode.CollectionBrowse)
                    {
                        // Scrolls only when the stack is not fully visible, bringing its top to
                        // the top of the view.
                        if (!viewableRect.Contains(nextItem.ParentCollection.Rect))
                        {
                            _targetOffset = nextItem.ParentCollection.Rect.Y;
                            vScrollBar1.Value = _targetOffset;
                            _scrollTimer.Start();
                        }
                        else
                        {
                            ReDraw();
                        }
                    }
                    else if (_currentView.Mode == ViewMode.ItemBrowse)
                    {
                        this.SelectedItem = nextItem;
                        if (!viewableRect.Contains(nextItem.Rect))
                        {
                            _targetOffset = nextItem.Rect.Y;
                            // Only the scroll bar value is clamped to Maximum; _targetOffset keeps
                            // the item's Y.
                            if (_targetOffset > vScrollBar1.Maximum)
                            {
                                vScrollBar1.Value = vScrollBar1.Maximum;
                            }
                            else
                            {
                                vScrollBar1.Value = _targetOffset;
                            }
                            _scrollTimer.Start();
                        }
                        else
                        {
                            ReDraw();
                        }
                    }
                }
            }
        }

        private void RightKey()
        {
            // Ignored while a mode animation runs. In browse view, GoToImageBrowseMode then loads
            // the newly selected image.
            if (_currentView == null || _animationTimer.Enabled)
            {
                return;
            }

            KeyboardSelect(1);
            if (_currentView.Mode == ViewMode.ItemBrowse)
            {
                GoToImageBrowseMode();
            }
        }

        private void LeftKey()
        {
            if (_currentView == null || _animationTimer.Enabled)
            {
                return;
            }

            KeyboardSelect(-1);
            if (_currentView.Mode == ViewMode.ItemBrowse)
            {
                GoToImageBrowseMode();
            }
        }

        private void Up()
        {
            if (_currentView == null || _animationTimer.Enabled)
            {
                return;
            }

            // In stack view Up and Down move a whole row, which is _columns collections; in browse
            // view they move one item.
            KeyboardSelect(_currentView.Mode == ViewMode.CollectionBrowse ? -_columns : -1);
            if (_currentView.Mode == ViewMode.ItemBrowse)
            {
                GoToImageBrowseMode();
            }
        }

        private void Down()
        {
            if (_currentView == null || _animationTimer.Enabled)
            {
                return;
            }

            KeyboardSelect(_currentView.Mode == ViewMode.CollectionBrowse ? _columns : 1);
            if (_currentView.Mode == ViewMode.ItemBrowse)
            {
                GoToImageBrowseMode();
            }
        }

        /// <summary>
        /// Opens the hovered stack with the hovered item selected.
        /// </summary>
        private void EnterKey()
        {
            if (_currentView != null && _hitItem != null)
            {
                this.SelectedItem = _hitItem;
                GoToImageBrowseMode();
            }
        }

        /// <summary>
        /// Any caption edit is saved and closed first. From Order it hides the order controls and
        /// animates the items back into the column. From ItemBrowse it animates the items back into
        /// their stack slots at _previousOffset, restoring the scroll position saved when the stack
        /// was opened. In stack view it does nothing.
        /// </summary>
        public void Back()
        {
            if (_editCaptionBox != null && this.Controls.Contains(_editCaptionBox))
            {
                FinishCaptionEdit(true);
            }

            if (_currentView != null)
            {
                if (_currentView.Mode == ViewMode.Order && !_bAnimating)
                {
                    _orderRenderer.Hide();
                    SetControlPanel(null);
                    _scrollTimer.Enabled = false;
                    _animatingToMode = ViewMode.ItemBrowse;
                    _currentView.Mode = ViewMode.ItemBrowse;
                    PositionCollection(_selectedCollection, true);
                    _bAnimating = true;
                    _animationTimer.Enabled = true;
                    return;
                }
                else if (_currentView.Mode == ViewMode.ItemBrowse && !_bAnimating)
                {
                    _scrollTimer.Enabled = false;
                    _animatingToMode = ViewMode.CollectionBrowse;
                    _currentView.Mode = ViewMode.CollectionBrowse;
                    _hiddenStacks = false;
                    PositionItemsInStack(_selectedCollection, true, _previousOffset);
                    _offset = _previousOffset;
                    _targetOffset = _offset;
                    AdjustBufferRect();
                    _bAnimating = true;
                    _animationTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// While the caption box is shown, every key goes to the default handling so it can be
        /// typed into the box.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (_editCaptionBox != null && this.Controls.Contains(_editCaptionBox))
            {
                // pass all the keys on to the edit
                return base.ProcessCmdKey(ref msg, keyData);
            }
            switch (keyData)
            {
                case Keys.Right:
                    RightKey();
                    return true;
                case Keys.Left:
                    LeftKey();
                    return true;
                case Keys.Down:
                    Down();
                    return true;
                case Keys.Up:
                    Up();
                    return true;
                case Keys.Return:
                    EnterKey();
                    return true;
                case Keys.Back:
                    Back();
                    return true;
                case Keys.A:
                    // A and S change Perspective by 0.005 while keeping it strictly between 0 and
                    // 1. Each change is saved and the level factors are rebuilt before redrawing.
                    lock (_config)
                    {
                        if (_config.Perspective + 0.005f < 1.0f)
                        {
                            _config.Perspective += 0.005f;
                            _config.Save();
                            ComputePerspectives();
                            ReDraw();
                        }
                    }
                    return true;
                case Keys.S:
                    lock (_config)
                    {
                        if (_config.Perspective - 0.005f > 0.0f)
                        {
                            _config.Perspective -= 0.005f;
                            _config.Save();
                            ComputePerspectives();
                            ReDraw();
                        }
                    }
                    return true;
                case Keys.D:
                    lock (_config)
                    {
                        // D adds a stack level and F removes one, never going below 1.
                        _config.MaxDepth += 1;
                        _config.Save();
                        ComputePerspectives();
                        ReDraw();
                    }
                    return true;
                case Keys.F:
                    lock (_config)
                    {
                        if (_config.MaxDepth > 1)
                        {
                            _config.MaxDepth -= 1;
                            _config.Save();
                            ComputePerspectives();
                            ReDraw();
                        }
                    }
                    return true;
                case Keys.Add:
                case Keys.Oemplus:
                    if (_hitItem != null)
                    {
                        ScrollCollection(true, _hitItem.ParentCollection);
                        return true;
                    }
                    // With nothing hovered, the key is not handled and continues through normal
                    // processing.
                    return false;
                case Keys.Subtract:
                case Keys.OemMinus:
                    if (_hitItem != null)
                    {
                        ScrollCollection(false, _hitItem.ParentCollection);
                        return true;
                    }
                    return false;
            }
            return base.ProcessCmdKey(ref msg, keyData);

        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // A double click is handled as one more click.
            OnMouseClick(e);
        }

        private Image CurrentImage
        {
            get
            {
                return _currentImage;
            }
            set
            {
                _currentImage = value;
            }
        }

        /// <summary>
        /// Shows the cached thumbnail at once and asks the cache for the full image, which arrives
        /// through ThumbnailAvailable. From stack view it also records the stack's current
        /// on-screen slots as start rectangles, computes the column targets and starts the
        /// animation. _targetOffset 0 opens the column at the top.
        /// </summary>
        internal void GoToImageBrowseMode()
        {
            if (_selectedItem != null)
            {
                lock (_selectedItem)
                {
                    CurrentImage = _framework.ThumbnailCache.GetThumbnail(_selectedItem, false);
                    _framework.ThumbnailCache.RequestImage(_selectedItem, this, false);
                }

                if (_currentView.Mode == ViewMode.CollectionBrowse)
                {
                    _selectedCollection = _selectedItem.ParentCollection;
                    PositionItemsInStack(_selectedCollection, false, _offset);
                    PositionCollection(_selectedCollection, true);
                    _animatingToMode = ViewMode.ItemBrowse;
                    _bAnimating = true;
                    _animationTimer.Enabled = true;
                    _targetOffset = 0;
                }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Clicking anywhere saves and closes a caption edit.
            FinishCaptionEdit(true);

            // An exact comparison: only Control alone keeps the multi-selection.
            if (Control.ModifierKeys != Keys.Control)
            {
                _selectedItems.Clear();
            }
            lock (this)
            {
                _hitItem = HitTest(e.Location);
            }
            if (e.Button == MouseButtons.Right)
            {
                if (_hitItem != null)
                {

                    // The menu collects items from every content provider for the hovered item and
                    // is shown only if at least one provider supplied some, followed by a
                    // separator and Cancel.
                    ContextMenuStrip menu = new ContextMenuStrip();
                    foreach (IContentProvider provider in _framework.ContentProviders)
                    {
                        ToolStripMenuItem[] menuItems = provider.GetMenuItems(_hitItem);
                        if (menuItems != null)
                        {
                            foreach (ToolStripMenuItem menuItem in menuItems)
                            {
                                menu.Items.Add(menuItem);
                            }
                        }

                    }

                    if (menu.Items.Count > 0)
                    {
                        menu.Items.Add(new ToolStripSeparator());
                        menu.Items.Add("Cancel");
                        menu.Show(this, e.Location);
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (_hitItem == null)
                {
                    // check to see if they clicked the caption
                    if (_selectedItem != null && _currentView.Mode != ViewMode.Order)
                    {
                        // A left click on empty space inside the caption strip opens the caption
                        // editor when the caption is editable.
                        Rectangle rect = new Rectangle();
                        GetSingleImageAvailableSpace(ref rect);
                        IContentProvider p = _framework.GetContentProvider(_selectedItem.ProviderID);
                        if (p != null && rect.Contains(e.Location) && p.IsEditable(new EditableField[] { EditableField.Caption },_selectedItem))
                        {
                            ShowEditCaption(rect);
                            return;
                        }
                    }
                    if (_currentView.Mode == ViewMode.Order)
                    {
                        // In order mode, other empty-space clicks go to the order renderer with
                        // the scroll position and column width used to paint it.
                        _orderRenderer.Click(e.Location, _offset, _config.ItemSmallSize.Width + _config.ItemSmallMargin);
                    }
                }
                else if (_hitItem != null && _hitItem.ParentCollection.Items.Length > 0)
                {
                    // Plus/minus buttons are tested before the click counts as opening the stack,
                    // where they are drawn: on shown stacks of two or more items.
                    Rectangle rect = ApplyScale(ApplyOffset(_hitItem.ParentCollection.Rect));
                    PlusMinus.HitResult res = _plusMinus.HitTest(rect, e.Location);
                    if (res != PlusMinus.HitResult.None && !_hiddenStacks && _hitItem.ParentCollection.Items.Length > 1)
                    {
                        ScrollCollection(res == PlusMinus.HitResult.Plus, _hitItem.ParentCollection);
                        return;
                    }

                    // Selects the clicked item and opens its stack, or just loads its image if
                    // already browsing.
                    this.SelectedItem = _hitItem;
                    GoToImageBrowseMode();
                }

                ReDraw();
            }
            base.OnMouseClick(e);
        }

        private void ShowFullScreen()
        {
            FullScreenControl ctrl = new FullScreenControl(_framework, _selectedItem);
            ctrl.Show();
        }

        /// <summary>
        /// Places a text box over the caption strip, filled with the current caption or empty text,
        /// and focuses it.
        /// </summary>
        private void ShowEditCaption(Rectangle captionRect)
        {
            _editCaptionBox = new CaptionEditBox(this);
            _editCaptionBox.Location = captionRect.Location;
            _editCaptionBox.Width = captionRect.Width;
            this.Controls.Add(_editCaptionBox);
            string caption = GetCaption();
            if (caption == null)
            {
                caption = "";
            }
            _editCaptionBox.Text = caption;
            _editCaptionBox.Focus();
        }

        /// <summary>
        /// Does nothing without an open box. It saves only when the text differs, counting empty
        /// text and a null caption as equal, and it removes the box whether or not it saves.
        /// </summary>
        internal void FinishCaptionEdit(bool save)
        {
            if (_editCaptionBox == null)
            {
                return;
            }
            IContentProvider provider = _framework.GetContentProvider(_selectedItem.ProviderID);
            if (save && provider != null && provider.IsEditable(new EditableField[] { EditableField.Caption }, _selectedItem))
            {
                string caption = provider.GetCaption(_selectedItem);
                if (_editCaptionBox.Text != caption && !(_editCaptionBox.Text == "" && caption == null))
                {
                    provider.Edit(EditableField.Caption, _selectedItem, _editCaptionBox.Text, null);
                }
            }
            this.Controls.Remove(_editCaptionBox);
            _editCaptionBox = null;
        }

        /// <summary>
        /// Gives the first min(MaxDepth, count) items their stacked screen slot at the given scroll
        /// position, fitted and centered like PaintLevel draws them. target chooses whether the
        /// result goes to TargetRect or Rect.
        /// </summary>
        private void PositionItemsInStack(ViewCollection collection, bool target, int offset)
        {
            Rectangle rect = ApplyScale(ApplyOffset(collection.Rect, offset));
            for (int i = 0; i < _config.MaxDepth && i < collection.Items.Length; i++)
            {
                ViewCollectionItem item = collection.Items[i];
                Rectangle r = GetItemStackedRect(rect, i);
                Size size = new Size();
                Image thumbnail = _gdiCache.GetThumbnail(item, ref size);
                if (thumbnail != null)
                {
                    size = ImageUtils.CompatibleSize(size, r.Size);
                    r.X += (r.Width - size.Width) / 2;
                    r.Y += (r.Height - size.Height) / 2;
                    r.Size = size;
                }
                if (target)
                {
                    item.TargetRect = r;
                }
                else
                {
                    item.Rect = r;
                }
            }
        }

        /// <summary>
        /// Lays the items out in one right-hand column. Example: width 663, small 100x75 and margin
        /// 10 give x = 663 - 5 - 100 = 558 and y = 85 per item, so item 3 sits at 255. Order mode
        /// keeps each item's Y instead.
        /// </summary>
        private void PositionCollection(ViewCollection collection, bool target)
        {
            for (int i = 0; i < collection.Items.Length; i++)
            {
                int x = 0;
                int y = 0;
                ViewCollectionItem item = collection.Items[i];

                // Order mode keeps the items' current vertical positions
                if (_animatingToMode != ViewMode.Order)
                {
                    x = _virtualWidth - (_config.ItemSmallMargin / 2) - _config.ItemSmallSize.Width;
                    y = i * (_config.ItemSmallSize.Height + _config.ItemSmallMargin);
                }
                else
                {
                    y = item.Rect.Y;
                }

                Size size = _config.ItemSmallSize;
                Image thumbnail = null;
                Rectangle visibleViewPort = new Rectangle();

                visibleViewPort.X = 0;
                visibleViewPort.Y = 0;
                visibleViewPort.Width = (int)Math.Round(Width / _scale);
                visibleViewPort.Height = (int)Math.Round(Height / _scale);


                // Small images begin offscreen. By adjusting the visibleViewPort 
                // to account for the offset this solves a problem where the small images weren't
                // being shown directly (instead they would appear on the second or third animation frame).
                if (_currentView.Mode == ViewMode.ItemBrowse || _currentView.Mode == ViewMode.Order)
                {
                    visibleViewPort.Y = _offset;
                }

                Rectangle rect = new Rectangle(new Point(x, y), size);

                // Thumbnails are fetched only for items meeting the viewport, so items outside it
                // keep a full ItemSmallSize slot.
                if (rect.IntersectsWith(visibleViewPort))
                {
                    thumbnail = _gdiCache.GetThumbnail(item, ref size);

                    size = ImageUtils.CompatibleSize(size, _config.ItemSmallSize);
                    rect = new Rectangle(new Point(x, y), size);
                }

                if (thumbnail != null)
                {
                    // Fitted thumbnails are centered horizontally always and vertically only
                    // outside order mode.
                    rect.X += (_config.ItemSmallSize.Width - rect.Width) / 2;
                    if (_animatingToMode != ViewMode.Order)
                    {
                        rect.Y += (_config.ItemSmallSize.Height - rect.Height) / 2;
                    }
                }
                
                if (target)
                {
                    item.TargetRect = rect;
                }
                else
                {
                    item.Rect = rect;
                }
            }
        }

        private void PaintMissingItem(Rectangle rect, Graphics g)
        {
            // A faint white placeholder of alpha 34 stands in for a thumbnail that is not loaded.
            SolidBrush brush = new SolidBrush(Color.FromArgb(34, 255, 255, 255));
            g.FillRectangle(brush, rect);
            brush.Dispose();
        }

        /// <summary>
        /// In stack view the front level is tested first, the reverse of paint order, so the item
        /// drawn on top wins.
        /// </summary>
        private ViewCollectionItem HitTest(Point point)
        {
            if (_currentView != null)
            {
                if (_currentView.Mode == ViewMode.CollectionBrowse)
                {
                    for (int i = 0; i < _config.MaxDepth; i++)
                    {
                        ViewCollectionItem hitItem = HitTestLevel(point, i);
                        if (hitItem != null)
                        {
                            return hitItem;
                        }
                    }
                }
                else if (_currentView.Mode == ViewMode.ItemBrowse || _currentView.Mode == ViewMode.Order)
                {
                    ViewCollectionItem hitItem = HitTestCollection(point);
                    if (hitItem != null)
                    {
                        return hitItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first item whose scrolled and scaled rectangle holds the point; it needs a
        /// selected collection.
        /// </summary>
        private ViewCollectionItem HitTestCollection(Point point)
        {
            foreach (ViewCollectionItem item in _selectedCollection.Items)
            {
                Rectangle rect = ApplyScale(ApplyOffset(item.Rect));
                if (rect.Contains(point))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Repeats PaintLevel's idle geometry (band test, scaling, perspective, fitting) so hits
        /// match what is drawn.
        /// </summary>
        private ViewCollectionItem HitTestLevel(Point point, int level)
        {
            for (int i = 0; i < _currentView.Groups.Length; i++)
            {
                PicMeViewGroup group = _currentView.Groups[i];

                for (int j = 0; j < group.Collections.Length; j++)
                {
                    ViewCollection col = group.Collections[j];
                    if (col.Items.Length > level)
                    {
                        Rectangle rect = ApplyScale(ApplyOffset(col.Rect));

                        if (_bufferRect.Contains(col.Rect.Location))
                        {
                            Rectangle r = GetItemStackedRect(rect, level);

                            ViewCollectionItem item = col.Items[level];

                            Size size = new Size();
                            Image thumbnail = _gdiCache.GetThumbnail(item, ref size);

                            if (thumbnail != null)
                            {
                                size = ImageUtils.CompatibleSize(size, r.Size);
                                r.X += (r.Width - size.Width) / 2;
                                r.Y += (r.Height - size.Height) / 2;
                                r.Size = size;
                            }
                            if (r.Contains(point))
                            {
                                return item;
                            }
                        }
                    }
                }
            }
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_bChangingVanishingPoint)
            {
                // With V held, the mouse moves the vanishing point and nothing else happens.
                _vanishingPoint = e.Location;
                ReDraw();
                return;
            }
            // Hover changes are ignored while the view is scrolling.
            if (_scrollTimer.Enabled)
            {
                return;
            }

            bool bButtonDown = false;
            if (MouseButtons.None != e.Button)
            {
                bButtonDown = true;
            }

            // mouse wheel happens without focus in WinXP..
            Select();

            lock (this)
            {
                ViewCollectionItem previousHitItem = _hitItem;
                ViewCollectionItem hitThumbnail = HitTest(e.Location);

                // Moving off all items keeps the previous highlight; a repaint happens only when
                // the hovered item changes.
                if (hitThumbnail != null)
                {
                    _hitItem = hitThumbnail;
                    if ((previousHitItem != null && previousHitItem.GetHashCode() != _hitItem.GetHashCode()) || previousHitItem == null)
                    {
                        ReDraw();
                    }
                }

                // Dragging with a button down over an item builds the drag cursors and starts a
                // drag with the provider's data, plus the item stored under its own type.
                // DoDragDrop blocks until the drop ends.
                if (bButtonDown && hitThumbnail != null)
                {
                    CreateCursorsFromItem(_hitItem);
                    DataObject data = _framework.GetContentProvider(_hitItem.ProviderID).GetDataObject(_hitItem);
                    if (data != null)
                    {
                        data.SetData(typeof(ViewCollectionItem), _hitItem);
                        this.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Link);
                    }
                }
            }
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            _dragInside = true;
            // Items from this viewer are offered as Link; other data keeps the default effect.
            if (drgevent.Data.GetDataPresent(typeof(ViewCollectionItem)))
            {
                drgevent.Effect = DragDropEffects.Link;
            }
        }

        /// <summary>
        /// Link uses the internal cursor inside the control and the external one outside; Copy uses
        /// the external one. Null cursors leave the default cursors.
        /// </summary>
        protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
        {
            if ((gfbevent.Effect & DragDropEffects.Link) == DragDropEffects.Link)
            {
                if (null != _dragDropCursor)
                {
                    if (_dragInside)
                    {
                        Cursor.Current = _dragDropCursor;
                    }
                    else
                    {
                        Cursor.Current = _dragDropCursorExtern;
                    }
                    gfbevent.UseDefaultCursors = false;
                    return;
                }

            }
            else if ((gfbevent.Effect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                if (null != _dragDropCursorExtern)
                {
                    Cursor.Current = _dragDropCursorExtern;
                    gfbevent.UseDefaultCursors = false;
                }
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            _dragInside = false;
            base.OnDragLeave(e);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            _dragInside = true;
            base.OnDragOver(drgevent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Only frames the scroll timer asked for are drawn while scrolling.
            if (_scrollTimer.Enabled && !_bScrollDraw)
            {
                // Sometimes windows sends us paint events inbetween our scroll frames.
                // Ignore them since we're drawing the image ourselves
                return;
            }

            if (this.DesignMode)
            {
                e.Graphics.FillRectangle(new SolidBrush(this.BackColor), e.ClipRectangle);
                return;
            }

            if (_config == null)
            {
                return;
            }

            // Each frame is composed in a memory bitmap the size of the control and copied to the
            // screen in one draw.
            Bitmap memoryImage = new Bitmap(Width, Height);
            Graphics memoryGraphics = Graphics.FromImage(memoryImage);
            // Nearest neighbour drops rows and columns when shrinking: fast, with no smoothing.
            memoryGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;

            // Fill the background
            memoryGraphics.Clear(Color.Black);

            PaintView(memoryGraphics, e.ClipRectangle);

            if (_showFPS)
            {
                memoryGraphics.DrawString("FPS: " + _currentFPS.ToString(), this.Font, Brushes.White, 0, 0);
            }

            // The finished frame is copied to the screen without scaling.
            e.Graphics.DrawImageUnscaled(memoryImage, 0, 0);

            memoryGraphics.Dispose();
            memoryImage.Dispose();

            _frameCounter++;

            // Cleared so the next paint during scrolling is skipped unless the timer marks it.
            this._bScrollDraw = false;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Re-centers the vanishing point and relays out; before Initialize, SetVirturalSpace
            // returns early.
            _vanishingPoint = new Point(Width / 2, Height / 2);
            SetVirturalSpace();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            // The scroll bar sets only the target; the scroll timer eases to it.
            _targetOffset = e.NewValue;
            _scrollTimer.Enabled = true;
        }


        #region IThumbnailConsumer Members

        public void ThumbnailAvailable(ViewCollectionItem item, Image img, ImageSize imageSize /*unused*/)
        {
            // Only the selected item's image is kept. It is scaled to the image area before it
            // is shown.
            if (_selectedItem == item)
            {
                // Images for other items are ignored. The selected one is scaled to the current
                // image area before it becomes the large image.
                Rectangle rect = new Rectangle();
                
                Rectangle rectDest = GetSingleImageAvailableSpace(ref rect);

                
                ImageUtils.ScaleImage(ref img, ref rectDest); 

                CurrentImage = img;
                ReDraw();
            }
        }

        public void ItemChanged(ViewCollectionItem item)
        {
            if (_currentView == null)
            {
                return;
            }
            // Keeps the item's center while resetting it to the nominal size for the mode: a
            // 100x75 rect at (558, 255) becomes 100x100 at (558, 243) in browse view. Items that
            // have never been laid out keep their empty rectangle.
            Size size = _currentView.Mode == ViewMode.CollectionBrowse ? _config.ItemRegSize : _config.ItemSmallSize;
            
            Size previous = item.Rect.Size;
            if (!previous.IsEmpty)
            {
                item.Rect.X += (item.Rect.Size.Width - size.Width) / 2;
                item.Rect.Y += (item.Rect.Size.Height - size.Height) / 2;
                item.Rect.Size = size;
            }

            // For the selected item, the large image is dropped and a fresh one requested.
            if (_selectedItem == item)
            {
                
                CurrentImage = null;
                _framework.ThumbnailCache.RequestImage(item, this, false);
                ReDraw();
            }
        }

        #endregion

        #region ICommandProvider Members

        Guid ICommandProvider.ProviderID
        {
            get { return _providerID; }
        }

        IFramework ICommandProvider.Framework
        {
            // Replaces the framework used by every later call.
            set { _framework = value; }
        }

        PicMeCommand[] ICommandProvider.GetCommands()
        {
            // Both commands apply to ItemBrowse; the caption command is tied to the Caption field
            // being editable. Each call builds new command objects and loads the icon again.
            PicMeCommand viewFullSize = new PicMeCommand(_providerID, _fullScreenCommandID, "Full Screen", ViewMode.ItemBrowse, null, new System.Drawing.Bitmap(typeof(PicMeViewerControl), "UI.fullScreenIcon.png"), "View~Full Screen");
            PicMeCommand editCaption = new PicMeCommand(_providerID, _editCaptionCommand, null, ViewMode.ItemBrowse, new EditableField[] { EditableField.Caption }, null, "&Tools~Edit &Caption");

            return new PicMeCommand[] { editCaption, viewFullSize };
        }

        void ICommandProvider.ExecuteCommand(PicMeCommand command, ViewCollectionItem selectedItem)
        {
            // Commands are matched by the IDs generated for this instance; others are ignored.
            // Both actions use this viewer's current selection.
            if (command.CommandID == _fullScreenCommandID)
            {
                ShowFullScreen();
            }
            else if (command.CommandID == _editCaptionCommand)
            {
                Rectangle captionRect = new Rectangle();
                GetSingleImageAvailableSpace(ref captionRect);
                this.ShowEditCaption(captionRect);
            }
        }

        #endregion

        private void PicMeViewerControl_Load(object sender, EventArgs e)
        {
        }
    }
}
