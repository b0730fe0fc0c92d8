/*
 * Shows one collection item as a borderless image filling a chosen screen, with a half-transparent
 * bar along the bottom that holds an exit button and optional left and right arrows. The caller
 * sets Screen, Framework, Controller and Item before the form loads. OnLoad then sizes the form to
 * that screen, lays out the bar and asks the thumbnail cache for the image. Images arrive from the
 * controller's prefetch or through the IThumbnailConsumer callback, and the CurrentImage setter
 * scales each one to the form for painting. Mouse, key and double-click input goes to the
 * FullScreenControl, after this form hit-tests clicks on the bar buttons.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using PicMeUtils;
using PicMeFramework;

namespace PicMeViewer
{
	public class FullScreenForm : System.Windows.Forms.Form, IThumbnailConsumer
	{
		private System.ComponentModel.Container components = null;

		private Screen _screen;
		private ViewCollectionItem _currentItem;
		private FullScreenControl _screenController;
		private IFramework _framework;
		private Image _currentImage;
		private Bitmap _backgroundImage;
		/// <summary>
		/// Result of HitTestControl; None means the bar is hidden or the click missed every visible
		/// button.
		/// </summary>
		private enum ControlHit { None, Left, Right, Exit };
		
		private Image _left = null;
		private Image _right = null;
		private Image _exitFullScreen = null;

		/// <summary>
		/// Horizontal gap in pixels between the two arrows, half of it on each side of the bar's
		/// center.
		/// </summary>
		private int _arrowBuffer = 60;
		private Point _ctrlCenterPoint;
		private Rectangle _leftRect;
		private Rectangle _rightRect;
		private Rectangle _exitFullScreenRect = new Rectangle();
		private Rectangle _leftRectHitArea = new Rectangle();
		private Rectangle _rightRectHitArea = new Rectangle();
		private Rectangle _exitFullScreenRectHitArea = new Rectangle();
		/// <summary>
		/// Gap between the exit icon and the right screen edge; it is also added to the exit hit
		/// area so that area reaches the edge.
		/// </summary>
		private int _exitFullScreenRightBuffer = 20;
		private int _ctrlHeight = 50;
		private Rectangle _ctrlRect;
		/// <summary>
		/// Gates both drawing and hit testing of the bar; the arrows also need _bShowArrows.
		/// </summary>
		private bool _bShowControl = false;
		private bool _bShowArrows = false;
		private Brush _ctrlBrush;

		/// <summary>
		/// Set at the end of OnLoad; until then the Item and ShowControlBar setters neither fetch
		/// nor invalidate, because Bounds and the layout rectangles are not set yet.
		/// </summary>
		private bool _isLoaded = false;

		public FullScreenForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The three button images come from embedded resources here because OnLoad needs their
			// sizes for layout.
			System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			Stream leftStream = executingAssembly.GetManifestResourceStream("PicMeViewer.UI.left.png");
			Stream rightStream = executingAssembly.GetManifestResourceStream("PicMeViewer.UI.right.png");
			Stream exitFullScreenStream = executingAssembly.GetManifestResourceStream("PicMeViewer.UI.exitFullScreen.png");

			_left = Image.FromStream(leftStream);
			_right = Image.FromStream(rightStream);
			_exitFullScreen = Image.FromStream(exitFullScreenStream);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		internal FullScreenControl Controller
		{
			get 
			{
				return _screenController;
			}
			set
			{
				_screenController = value;
			}
		}

		internal ViewCollectionItem Item
		{
			get 
			{
				return _currentItem;
			}
			set
			{
				_currentItem = value;
				// Before load this setter only stores the item; OnLoad requests its image later.
				// After load it tries the controller's prefetch first and falls back to the
				// thumbnail cache.
				if (_framework != null && _isLoaded)
				{
					CurrentImage = _screenController.GetFromPreFetch(_currentItem);
					if(_currentImage == null)
						CurrentImage = _framework.ThumbnailCache.GetImage(_currentItem, false);
					Invalidate();
				}
			}
		}

		internal Screen Screen
		{
			get 
			{
				return _screen;
			}
			set
			{
				_screen = value;
			}
		}

		internal IFramework Framework
		{
			get 
			{
				return _framework;
			}
			set
			{
				_framework = value;
			}
		}

		internal Image CurrentImage
		{
			set 
			{
				// The old scaled bitmap is disposed under the same lock that OnPaint takes while
				// drawing it.
				if (_backgroundImage != null)
				{
					lock(_backgroundImage)
					{
						_backgroundImage.Dispose();
					}
					_backgroundImage = null;
				}
					
				_currentImage = value;

				if (_currentImage != null)
				{
					
					// The image is scaled to fit the form's full bounds; ScaleImage takes it by
					// ref and may replace it. Only a Bitmap result is kept for painting, otherwise
					// the screen paints black.
					RectangleF rc = new RectangleF(0, 0, Bounds.Width, Bounds.Height);
					
					ImageUtils.ScaleImage(ref _currentImage, ref rc, false);
					_backgroundImage = _currentImage as Bitmap;
				}
				Invalidate();
			}
		}

		protected override void OnLoad(EventArgs e)
		{	
			base.OnLoad(e);		

			//Set the form size to be the size of the target screen
			Bounds = _screen.Bounds;

			// On a 1920x1080 screen the bar is (0,1030,1920,50) and its center is (960,1055). A
			// 40x40 left arrow then sits at x=960-40-30=890, and the right arrow at x=960+30=990.
			_ctrlRect = new Rectangle(0, Height - _ctrlHeight, Width, _ctrlHeight);
			_ctrlBrush = new SolidBrush(Color.FromArgb(128, 255, 255, 255));
			_ctrlCenterPoint = new Point(Width/2, Height - _ctrlHeight/2);
			_leftRect = new Rectangle(_ctrlCenterPoint.X - _left.Width - _arrowBuffer/2, _ctrlCenterPoint.Y - _left.Height/2, _left.Width, _left.Height);
			_rightRect = new Rectangle(_ctrlCenterPoint.X + _arrowBuffer/2, _ctrlCenterPoint.Y - _left.Height/2, _right.Width, _right.Height);
			_exitFullScreenRect = new Rectangle(Width - _exitFullScreen.Width - _exitFullScreenRightBuffer, _ctrlCenterPoint.Y - _exitFullScreen.Height/2, _exitFullScreen.Width, _exitFullScreen.Height);

			// Inflate(4,4) adds 4 pixels on every side; the shift by 2 makes the extra margin 2 on
			// the left and top and 6 on the right and bottom.
			_leftRectHitArea = Rectangle.Inflate(_leftRect, 4, 4);
			_leftRectHitArea.X += 2;
			_leftRectHitArea.Y += 2;

			_rightRectHitArea = Rectangle.Inflate(_rightRect, 4, 4);
			_rightRectHitArea.X += 2;
			_rightRectHitArea.Y += 2;

			// For a 30-pixel-tall exit icon the rect starts at y=1055-15=1040, and its height
			// grows by (50-30)/2=10 to 40. The hit area then reaches y=1080, the bottom edge, and
			// extends right to the screen edge.
			_exitFullScreenRectHitArea = _exitFullScreenRect;
			_exitFullScreenRectHitArea.Width += _exitFullScreenRightBuffer;
			_exitFullScreenRectHitArea.Height += (_ctrlHeight - _exitFullScreenRectHitArea.Height)/2;

			_isLoaded = true;
			// The first image request waits until layout is done and _isLoaded is true.
			_framework.ThumbnailCache.RequestImage(_currentItem, this, false);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(284, 264);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FullScreenForm";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.FullScreenForm_Load);
			this.DoubleClick += new System.EventHandler(this.FullScreenForm_DoubleClick);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FullScreenForm_MouseUp);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FullScreenForm_KeyUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FullScreenForm_MouseMove);

		}
		#endregion

		private void FullScreenForm_Load(object sender, EventArgs e)
		{
			//See OnLoad
		}

		/// <summary>
		/// Acts only on visible buttons; clicks anywhere else do nothing here.
		/// </summary>
		private void FullScreenForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point p = new Point(e.X, e.Y);
			ControlHit hitCode = HitTestControl(p);

			switch(hitCode)
			{
				case ControlHit.Exit:
					_screenController.Close();
					break;
				case ControlHit.Left:
					_screenController.Left();
					break;
				case ControlHit.Right:
					_screenController.Right();
					break;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rc = ClientRectangle;
			// Each paint draws the whole client area into an off-screen bitmap and copies it to
			// the screen in one step. With OnPaintBackground suppressed, this avoids flicker.
			Bitmap memoryImage = new Bitmap(rc.Width, rc.Height);
			Graphics memoryGraphics = Graphics.FromImage(memoryImage);
			memoryGraphics.FillRectangle(Brushes.Black, rc);
			
			if (_backgroundImage != null)
			{
				lock (_backgroundImage)
				{
					// Centers the scaled image: a 1440x1080 image on a 1920x1080 form is drawn at
					// x=(1920-1440)/2=240, y=0.
					memoryGraphics.DrawImageUnscaled(_backgroundImage, rc.X + (rc.Width - _backgroundImage.Width)/2, rc.Y + (rc.Height - _backgroundImage.Height)/2, _backgroundImage.Width, _backgroundImage.Height);
				}
			}
			else
				memoryGraphics.FillRectangle(Brushes.Black, rc);

			if (ShowControlBar)
				DrawControls(memoryGraphics, rc);

			memoryGraphics.Flush();
			e.Graphics.DrawImageUnscaled(memoryImage, 0, 0);
			memoryGraphics.Dispose();
			memoryImage.Dispose();
		}

		public bool ShowControlBar
		{
			get
			{
				return _bShowControl;
			}
			set
			{
				bool oldValue = _bShowControl;
				_bShowControl = value;
				// Repaints only the bar area, and only when the value changes after load.
				if (_isLoaded && _bShowControl != oldValue)
				{
					Console.WriteLine("Visibility of control bar changed");
					Invalidate(_ctrlRect);
				}
			}
		}

		/// <summary>
		/// Does not invalidate; a change shows at the next repaint.
		/// </summary>
		public bool ShowArrows
		{
			set
			{
				_bShowArrows = value;
			}
		}

		/// <summary>
		/// Empty until OnLoad lays out the bar.
		/// </summary>
		public Rectangle ControlAreaRect
		{ 
			get
			{
				return _ctrlRect;
			}
		}

		private void DrawControls(Graphics g, Rectangle clipRect)
		{
			if (clipRect.IntersectsWith(_ctrlRect))
			{
				// Subtracting clipRect's origin moves form coordinates into the coordinates of a
				// graphics surface whose origin is clipRect's top-left.
				Rectangle r = new Rectangle(_ctrlRect.X - clipRect.X, _ctrlRect.Y - clipRect.Y, _ctrlRect.Width, _ctrlRect.Height);
				g.FillRectangle(_ctrlBrush, r);
			}

			if (_bShowArrows)
			{
				if (clipRect.IntersectsWith(_leftRect))
				{
					g.DrawImage(_left, _leftRect.X - clipRect.X, _leftRect.Y - clipRect.Y, _leftRect.Width, _leftRect.Height);
				}

				if (clipRect.IntersectsWith(_rightRect))
				{
					g.DrawImage(_right, _rightRect.X - clipRect.X, _rightRect.Y - clipRect.Y, _rightRect.Width, _rightRect.Height);
				}
			}
			
			// The exit button is drawn whenever the bar is shown, with or without arrows.
			if (clipRect.IntersectsWith(_exitFullScreenRect))
			{
				g.DrawImage(_exitFullScreen, _exitFullScreenRect.X - clipRect.X, _exitFullScreenRect.Y - clipRect.Y, _exitFullScreenRect.Width, _exitFullScreenRect.Height);
			}
		}

		private ControlHit HitTestControl(Point point)
		{
			if (!_bShowControl)
				return ControlHit.None;

			// Tests the enlarged hit areas, not the drawn rectangles, in the order right, left,
			// exit.
			if (_bShowArrows && _rightRectHitArea.Contains(point))
				return ControlHit.Right;
			if (_bShowArrows && _leftRectHitArea.Contains(point))
				return ControlHit.Left;
			if (_exitFullScreenRectHitArea.Contains(point))
				return ControlHit.Exit;

			return ControlHit.None;
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			//Stubbed to prevent background from being painted - we'll do it in OnPaint()
		}

		private void FullScreenForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			_screenController.MouseMove(new Point(e.X, e.Y));
		}

		private void FullScreenForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			_screenController.KeyUp(e);
		}

		private void FullScreenForm_DoubleClick(object sender, EventArgs e)
		{
			_screenController.Close();
		}

		#region IThumbnailConsumer Members

		/// <summary>
		/// Results for other items are dropped, so a late reply for an item no longer shown cannot
		/// replace the current image.
		/// </summary>
		void IThumbnailConsumer.ThumbnailAvailable(ViewCollectionItem item, Image img, ImageSize imageSize)
		{
			if (item == _currentItem)
			{
				// Only THUMBNAIL and SCREEN sizes are accepted, and results for items no longer shown
				// are dropped.
				if (imageSize == ImageSize.THUMBNAIL || imageSize == ImageSize.SCREEN)
					CurrentImage = img;			
			}
		}

		public void ItemChanged(ViewCollectionItem item)
		{
			// Clears the shown image to black and asks the cache again, but only if the changed
			// item is the one on screen.
			if (_currentItem == item)
			{
				CurrentImage = null;
				_framework.ThumbnailCache.RequestImage(item, this, false);
				Invalidate();
			}
		}

		#endregion
	}
}
