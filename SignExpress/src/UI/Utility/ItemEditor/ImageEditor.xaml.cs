/*
 * A WPF control for editing how one image playitem fills its zone. The user picks Fit, Stretch or
 * Crop, and in Crop mode drags or zooms the image. WholeImage holds the image's rectangle in this
 * control's coordinates, and the crop brush's Viewbox holds the visible fraction of the image;
 * drag and zoom always update both together. Any such edit sets ImageChanged, which turns
 * CancelEnble off. Each brush decodes the file at a width that only grows; after the viewbox
 * settles, an inactivity monitor triggers a crop re-decode on the dispatcher. Button actions leave
 * through EditorEvent, and Loaded/Unloaded pair the event subscriptions.
 */
#pragma warning disable SA1633
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Setting;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.Utility;
using UserInactivityMonitoring;
using Brush = System.Windows.Media.Brush;
using DispatcherOperation = System.Windows.Threading.DispatcherOperation;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Drawing.Size;
using UserControl = System.Windows.Controls.UserControl;

namespace SignExpress.UI.Utility.ItemEditor
{
	/// <summary>
	/// ImageEditor.xaml 的互動邏輯
	/// </summary>
	public partial class ImageEditor: UserControl, INotifyPropertyChanged, IModalControl, IItemEditor
	{
		/// <summary>
		/// Drag state; only IMAGE_BODY is ever entered, on a left press in Crop mode.
		/// </summary>
		private enum Drag_Mode
		{
			NONE = 0,
			IMAGE_BODY = 1,
		}

		/// <summary>
		/// Picks which step constant _is_zoom_in_out_enabled test-runs.
		/// </summary>
		private enum Zoom_In_Out_Mode
		{
			ZoomIn = 0,
			ZoomOut = 1
		}

		#region property changed
		public event PropertyChangedEventHandler? PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			if(null != PropertyChanged)
			{
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion

		#region IModalControl

		/// <summary>The event will be raised when <see cref="CancelEnble"/> is changed.</summary>
		/// <seealso cref="CancelEnble"/>
		public event EventHandler? CancelEnableChanged;

		#region CancelEnble (IModalControl)

		/// <inheritdoc/>
		/// <seealso cref="CancelEnableChanged"/>
		public bool CancelEnble
		{
			get
			{
				return DragMode == Drag_Mode.NONE && ImageChanged == false;
			}//get
		}//property CancelEnble

		#endregion CancelEnble (IModalControl)

		#region Hint (IModalControl)

		/// <inheritdoc/>
		public void Hint()
		{
			var storyboard = FindResource("highlightButtonAnimation") as Storyboard;
			storyboard.Begin();
		}//method Hint

		#endregion Hint (IModalControl)

		#region ResetUICapture (IModalControl)
		/// <inheritdoc/>
		public void ResetUICapture()
		{
			Mouse.Capture(this, CaptureMode.SubTree);
		}//method ResetUICapture

		#endregion ResetUICapture (IModalControl)

		#endregion IModalControl

		#region IItemEditor

		/// <summary>The event will be raised when the editor sends the event to the user interface.</summary>
		public event EventHandler<ItemEditorEventArgs>? EditorEvent;
		/// <summary>
		/// Does nothing when no handler is attached to EditorEvent.
		/// </summary>
		private void _send_event(ItemEditorEvent etype)
		{
			if(null != EditorEvent)
			{
				EditorEvent.Invoke(this, new ItemEditorEventArgs()
				{
					EventType = etype
				});
			}
		}//method _send_event

		#endregion IItemEditor

		/// <summary>
		/// Zoom ratio is 1 + step. Zoom in gives 0.95: WholeImage size is divided by it (2000 px
		/// becomes about 2105 px) and viewbox size is multiplied by it (0.5 becomes 0.475).
		/// </summary>
		private const double ZOOM_IN_TIMES = -0.05;
		/// <summary>
		/// Zoom out gives 1.05, which shrinks the image rectangle and widens the viewbox.
		/// </summary>
		private const double ZOOM_OUT_TIMES = 0.05;
		/// <summary>
		/// Quiet time in ms after the last viewbox change before the crop brush is decoded again.
		/// </summary>
		private const double INTERVAL_CHECK_TO_UPDATE_CROP_IMAGE_BRUSH = 1000;////msec
		/// <summary>
		/// One brush per FillOption. Only the crop brush's Viewbox is edited, and that Viewbox is
		/// the source of ImageViewbox.
		/// </summary>
		private ImageBrush _cropImageBrush = new ImageBrush() { Stretch = Stretch.Uniform };
		private ImageBrush _stretchImageBrush = new ImageBrush() { Stretch = Stretch.Fill };
		private ImageBrush _fitImageBrush = new ImageBrush() { Stretch = Stretch.Uniform };
		private Uri _urifile;
		/// <summary>
		/// Starts as Rect.Empty, which zoom code treats as "nothing to zoom".
		/// </summary>
		private Rect _rectWholeImage = Rect.Empty;
		/// <summary>
		/// Stays zero-sized when the resolution can't be read; the decode caps then skip the
		/// resolution limit.
		/// </summary>
		private Size _resolution;
		/// <summary>
		/// Largest decode width requested so far for each brush; these values only increase.
		/// </summary>
		private int _cropDecode;
		private int _stretchDecode;
		private int _fitDecode;
		private IInactivityMonitor _inactivityMonitor = MonitorCreator.CreateInstance(MonitorType.DeactivationDetector);
		/// <summary>
		/// Last queued crop re-decode; a still-pending one is aborted so only the newest runs.
		/// </summary>
		private DispatcherOperation? _inactivity_operation;
		/// <summary>
		/// Last pointer position during a drag. (0,0) means "no sample yet" and is reset on button
		/// up.
		/// </summary>
		private Point _ptPrevMousePosition;
		private FillOption _filloption = FillOption.Crop;
		private bool _enableSmallerThanControl;
		private bool _enableBiggerThanControl;
		private bool _isDefaultImage;
		private bool _allowLEDControl = false;
		private bool _image_modified = false;
		private Drag_Mode _enumDragging = Drag_Mode.NONE;
		private readonly string _zoneID;
		private readonly ImagePlayitem _imageItem;
		/// <summary>
		/// Order matters here. Zone flags and the file resolution come first. Fill and ImageViewbox
		/// are set before InitializeComponent, so rectImage is still null and _switch_image_brush
		/// skips. Those setters can raise ImageChanged, which is why it is reset to false
		/// afterwards.
		/// </summary>
		public ImageEditor(ImagePlayitem imageItem,Rect rectWholeImage,Rect rectViewbox
			,bool enableBiggerThanControl,bool enableSmallerThanControl,string zoneID,bool isSupportChangeFillOption)
		{
			_zoneID = zoneID;
			_update_UI_flag_by_zoneID();

			_imageItem = imageItem;
			UriFile = new Uri(_imageItem.LocalFilePath);

			this.Fill = _imageItem.FillOption;

			this.IsDefaultImage = _imageItem.IsDefault;

			// Control width equals the initial image width, so zoom bounds start from an image
			// that spans the control horizontally.
			this.Width = rectWholeImage.Width;

			this.WholeImage = rectWholeImage;
			// This goes through the ImageViewbox setter, which enables the inactivity monitor,
			// captures the mouse and sets ImageChanged true.
			this.ImageViewbox = rectViewbox;
			this.EnableBiggerThanControl = enableBiggerThanControl;
			this.EnableSmallerThanControl = enableSmallerThanControl;
			this.IsSupportChangeFillOption = isSupportChangeFillOption;
			// Clears the modified flag raised by the Fill and ImageViewbox setters above, so
			// construction alone doesn't count as an edit.
			ImageChanged = false;
			InitializeComponent();
		}//ctor

		private void _update_UI_flag_by_zoneID()
		{
			// Asks which playitem types this zone accepts under the current presentation's
			// template special type. The result drives the IsSupport* properties.
			var playitemTypes = ManagerService.TemplateManager.GetSupportedPlayloopItemType(_zoneID
				,ManagerService.EditInfoManager.CurrentPresentation.TemplateSpecialType);
			this.IsSupportWidget = playitemTypes.Contains(typeof(WidgetPlayitem));
			this.IsSupportVideoin = playitemTypes.Contains(typeof(VideoinPlayitem));
			this.IsSupportIPTV = playitemTypes.Contains(typeof(IPTVPlayitem));
			this.IsSupportWebMedia = playitemTypes.Contains(typeof(WebImagePlayitem)) || playitemTypes.Contains(typeof(WebVideoPlayitem));
			// Non-short-circuit & evaluates all four checks. The result is true only if lightbar
			// is supported, the playlist has LED enabled, the mode is ByContent, and this zone is
			// the LED control zone (case-insensitive).
			this.AllowLEDControl
				= ManagerService.Settings.SupportFeature.Lightbar == FeatureSupportFlag.Support
				& ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable
				& ManagerService.EditInfoManager.CurrentPlaylist.LEDMode == LEDMode.ByContent
				& _zoneID.Equals(ManagerService.TemplateManager.LEDControlZoneID,StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The brush is switched here because rectImage only exists after InitializeComponent. The
		/// notifications make bindings read the values set during construction.
		/// </summary>
		private void _Loaded(object sender,RoutedEventArgs e)
		{
			ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated
				+= this.CurrentPlaylist_LEDSettingUpdated;
			ManagerService.TemplateManager.LightbarControlZoneChanged
				+= this.TemplateManager_LightbarControlZoneChanged;
			
			this._imageItem.PropertyChanged += this._imageItem_PropertyChanged;

			this._inactivityMonitor.Interval = INTERVAL_CHECK_TO_UPDATE_CROP_IMAGE_BRUSH;
			this._inactivityMonitor.Elapsed += this._inactivityMonitor_Elapsed;
			this._switch_image_brush();

			this.OnPropertyChanged("ImageChanged");
			this.OnPropertyChanged("IsEnableZoonIn");
			this.OnPropertyChanged("IsEnableZoonOut");
		}//method _Loaded

		/// <summary>
		/// Same rule as in _update_UI_flag_by_zoneID, but it takes the enabled flag and mode from
		/// the event args.
		/// </summary>
		private void CurrentPlaylist_LEDSettingUpdated(object sender
			,LEDSettingUpdateEventArgs args)
		{
			AllowLEDControl = ManagerService.Settings.SupportFeature.Lightbar == FeatureSupportFlag.Support
				& args.IsEnabled
				& args.CurrentLEDMode == LEDMode.ByContent
				& _zoneID.Equals(ManagerService.TemplateManager.LEDControlZoneID,StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Compares against the new control zone id from the event instead of
		/// TemplateManager.LEDControlZoneID.
		/// </summary>
		private void TemplateManager_LightbarControlZoneChanged(object sender
			,string controlZoneID)
		{
			AllowLEDControl = ManagerService.Settings.SupportFeature.Lightbar == FeatureSupportFlag.Support
				& ManagerService.EditInfoManager.CurrentPlaylist.IsLEDEnable
				& ManagerService.EditInfoManager.CurrentPlaylist.LEDMode == LEDMode.ByContent
				& _zoneID.Equals(controlZoneID,StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// LEDColor is derived from the item's LEDColorText, so a change to that text is relayed as
		/// a LEDColor notification.
		/// </summary>
		private void _imageItem_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			if(!string.IsNullOrEmpty(e.PropertyName)
				&& e.PropertyName.Equals("LEDColorText"
							,StringComparison.OrdinalIgnoreCase))
			{
				this.OnPropertyChanged("LEDColor");
			}
		}

		/// <summary>
		/// Mirrors _Loaded. The monitor is disabled before its handler is detached, then disposed
		/// and nulled. With the crop brush null, ImageViewbox returns Rect.Empty and its setter
		/// does nothing.
		/// </summary>
		private void _Unloaded(object sender,RoutedEventArgs e)
		{
			ManagerService.EditInfoManager.CurrentPlaylist.LEDSettingUpdated
				-= CurrentPlaylist_LEDSettingUpdated;
			ManagerService.TemplateManager.LightbarControlZoneChanged
				-= TemplateManager_LightbarControlZoneChanged;

			this._imageItem.PropertyChanged -= this._imageItem_PropertyChanged;

			this._inactivityMonitor.Enabled = false;
			this._inactivityMonitor.Elapsed -= this._inactivityMonitor_Elapsed;
			this._inactivityMonitor.Dispose();
			this._inactivityMonitor = null;

			this.rectImage.Fill = null;
			this._cropImageBrush = null;
			this._stretchImageBrush = null;
			this._fitImageBrush = null;
			// Blocks until pending finalizers have run.
			GC.WaitForPendingFinalizers();
		}//method _Unloaded

		public Rect WholeImage
		{
			get
			{
				return _rectWholeImage;
			}
			private set
			{
				_rectWholeImage = value;
			}
		}//property WholeImage

		public bool IsSupportWidget { get; private set; }

		public bool IsSupportVideoin { get; private set; }

		public bool IsSupportIPTV { get; private set; }

		public bool IsSupportWebMedia { get; private set; }

		public bool IsSupportChangeFillOption { get; private set; }

		/// <summary>
		/// CancelEnble depends on this value, so a change raises both PropertyChanged and
		/// CancelEnableChanged. Only the constructor sets it back to false.
		/// </summary>
		public bool ImageChanged
		{
			get
			{
				return _image_modified;
			}
			private set
			{
				if(_image_modified != value)
				{
					_image_modified = value;
					this.OnPropertyChanged("ImageChanged");
					if(CancelEnableChanged != null)
						CancelEnableChanged.Invoke(this,new EventArgs());
				}
			}
		}//property ImageChanged

		/// <summary>
		/// True when one zoom-in step around CentralPoint would pass _getNewImageDimension's size
		/// checks.
		/// </summary>
		public bool IsEnableZoonIn
		{
			get
			{
				return _is_zoom_in_out_enabled(Zoom_In_Out_Mode.ZoomIn);
			}
		}//property IsEnableZoonIn
		public bool IsEnableZoonOut
		{
			get
			{
				return _is_zoom_in_out_enabled(Zoom_In_Out_Mode.ZoomOut);
			}
		}//property IsEnableZoonOut

		/// <summary>
		/// Any real change counts as an edit and swaps the brush on rectImage.
		/// </summary>
		public FillOption Fill
		{
			get
			{
				return _filloption;
			}
			set
			{
				if(_filloption != value)
				{
					_filloption = value;
					this.ImageChanged = true;

					_switch_image_brush();
				}
			}
		}

		/// <summary>
		/// Forced false for a default image. With both limits false, a zoom passes only if the
		/// result exactly matches the control size.
		/// </summary>
		private bool EnableSmallerThanControl
		{
			get
			{
				return _enableSmallerThanControl == true && _isDefaultImage == false;
			}
			set
			{
				_enableSmallerThanControl = value;
			}
		}//property EnableSmallerThanControl

		private bool EnableBiggerThanControl
		{
			get
			{
				return _enableBiggerThanControl == true && _isDefaultImage == false;
			}
			set
			{
				_enableBiggerThanControl = value;
			}
		}//property EnableBiggerThanControl

		public bool IsDefaultImage
		{
			get { return _isDefaultImage; }
			set
			{
				if(_isDefaultImage != value)
				{
					_isDefaultImage = value;
					OnPropertyChanged("IsDefaultImage");
				}
			}
		}

		/// <summary>
		/// Returns null when the text doesn't convert to a SolidColorBrush. The setter writes back
		/// only when the converted string differs.
		/// </summary>
		public Brush? LEDColor
		{
			get
			{
				return new BrushConverter().ConvertFromString(_imageItem.LEDColorText) as SolidColorBrush;
			}
			set
			{
				var strColor = new BrushConverter().ConvertToString(value);
				if(_imageItem.LEDColorText != strColor)
				{
					_imageItem.LEDColorText = strColor;
				}
			}
		}

		public string LightbarColorCategory
		{
			get
			{
				return ManagerService.TemplateManager.FuncFilter.Support_Lightbar.ColorCategory;
			}
		}

		public bool AllowLEDControl
		{
			get
			{
				return _allowLEDControl;
			}
			set
			{
				if(_allowLEDControl != value)
				{
					_allowLEDControl = value;
					OnPropertyChanged("AllowLEDControl");
				}
			}
		}

		private Drag_Mode DragMode
		{
			get
			{
				return _enumDragging;
			}
			set
			{
				if(_enumDragging != value)
				{
					_enumDragging = value;
					OnPropertyChanged("DragMode");
				}
			}
		}//property DragMode

		/// <summary>
		/// A drag starts only when no drag is active, Fill is Crop and the press lands inside
		/// WholeImage. Capture keeps moves outside the control coming in. The event is always
		/// marked handled.
		/// </summary>
		private void _MouseLeftButtonDown(object sender,System.Windows.Input.MouseButtonEventArgs e)
		{
			if(DragMode == Drag_Mode.NONE && Fill == FillOption.Crop)
			{
				if(this.WholeImage.Contains(e.GetPosition(this)))
				{
					Mouse.Capture(this,CaptureMode.SubTree);
					DragMode = Drag_Mode.IMAGE_BODY;
				}
			}
			e.Handled = true;
		}//method _MouseLeftButtonDown

		/// <summary>
		/// Pixel motion becomes a viewbox shift by dividing by the image width. For example,
		/// dragging 100 px right on a 2000 px image lowers Left by 0.05, and the image rectangle
		/// moves (old Left - new Left) * 2000 = 100 px right.
		/// </summary>
		private void _MouseMove(object sender,System.Windows.Input.MouseEventArgs e)
		{
			if(DragMode == Drag_Mode.IMAGE_BODY)
			{
				var newPosition = e.GetPosition(this);
				if(newPosition != _ptPrevMousePosition)
				{
					// The first move after a press only records the position, so there is no jump
					// from the (0,0) default.
					if(_ptPrevMousePosition.X != 0 || _ptPrevMousePosition.Y != 0)
					{
						{
							var xDifference = newPosition.X - _ptPrevMousePosition.X;
							var yDifference = newPosition.Y - _ptPrevMousePosition.Y;

							double fLeft = this.ImageViewbox.Left - xDifference / this.WholeImage.Width;
							double fTop = this.ImageViewbox.Top - yDifference / this.WholeImage.Height;
							if(this.EnableSmallerThanControl == false)
							{
								// Keeps the viewbox inside the image; for a width of 0.5, Left is
								// held in [0, 0.5].
								fLeft = Math.Min(1 - this.ImageViewbox.Width,Math.Max(0,fLeft));
								fTop = Math.Min(1 - this.ImageViewbox.Height,Math.Max(0,fTop));
							}//if smaller mode

							if(fLeft != this.ImageViewbox.Left || fTop != this.ImageViewbox.Top)
							{
								var rectNewViewbox = new Rect(this.ImageViewbox.TopLeft,this.ImageViewbox.Size);

								var rectNewImage = new Rect(this.WholeImage.TopLeft,this.WholeImage.Size);
								// Without EnableBiggerThanControl, an axis moves only when the new
								// offset lies between 1 - width and 0. That requires a viewbox
								// wider than 1, meaning an image narrower than the control.
								if(this.EnableBiggerThanControl == true
									|| (fLeft < 0 && fLeft > -1 * (this.ImageViewbox.Width - 1)))
								{
									rectNewImage.Offset((this.ImageViewbox.Left - fLeft) * this.WholeImage.Width,0);
									rectNewViewbox.X = fLeft;
								}

								if(this.EnableBiggerThanControl == true
									|| (fTop < 0 && fTop > -1 * (this.ImageViewbox.Height - 1)))
								{
									rectNewImage.Offset(0,(this.ImageViewbox.Top - fTop) * this.WholeImage.Height);
									rectNewViewbox.Y = fTop;
								}

								this.WholeImage = rectNewImage;
								// Only the origin changes; the setter marks the edit and restarts
								// the inactivity monitor.
								this.ImageViewbox = new Rect(rectNewViewbox.TopLeft,this.ImageViewbox.Size);
							}//move
						}
					}
				}
				_ptPrevMousePosition = newPosition;
				e.Handled = true;
			}//dragging mode
		}//method _MouseMove

		/// <summary>
		/// Capture is released only if nothing was edited. After an edit it stays with the control
		/// until Save or Cancel releases it.
		/// </summary>
		private void _MouseLeftButtonUp(object sender,System.Windows.Input.MouseButtonEventArgs e)
		{
			DragMode = Drag_Mode.NONE;

			_ptPrevMousePosition.X = 0;
			_ptPrevMousePosition.Y = 0;
			if(ImageChanged == false)
			{
				Mouse.Capture(null);
			}
			e.Handled = true;
		}//method _MouseLeftButtonUp

		private void btnSave_Click(object sender,RoutedEventArgs e)
		{
			Mouse.Capture(null);
			this._send_event(ItemEditorEvent.Save);
		}//method btnSave_Click

		private void btnCancel_Click(object sender,RoutedEventArgs e)
		{
			Mouse.Capture(null);
			this._send_event(ItemEditorEvent.Cancel);
		}//method btnCancel_Click

		/// <summary>
		/// Ignored during a drag. A positive delta zooms in around the pointer.
		/// </summary>
		private void _MouseWheel(object sender,System.Windows.Input.MouseWheelEventArgs e)
		{
			if(this.DragMode == Drag_Mode.NONE && e.Delta != 0)
			{
				this._setViewboxDimension(e.GetPosition(this),e.Delta > 0 ? ZOOM_IN_TIMES : ZOOM_OUT_TIMES);
			}//if not dragging
		}//method _MouseWheel

		private void btnZoomIn_Click(object sender,RoutedEventArgs e)
		{
			_setViewboxDimension(this.CentralPoint,ZOOM_IN_TIMES);
		}//method btnZoomIn_Click

		private void btnZoomOut_Click(object sender,RoutedEventArgs e)
		{
			_setViewboxDimension(this.CentralPoint,ZOOM_OUT_TIMES);
		}//method btnZoomOut_Click

		/// <summary>
		/// Half of the visible image span in control pixels; for a 2000 px image and a viewbox
		/// width of 0.5, X is 500.
		/// </summary>
		private Point CentralPoint
		{
			get
			{
				return new Point(
					this.WholeImage.Width * this.ImageViewbox.Width / 2
					,this.WholeImage.Height * this.ImageViewbox.Height / 2);
			}
		}//property CentralPoint

		private void btnSelectImage_Click(object sender,RoutedEventArgs e)
		{
			this._send_event(ItemEditorEvent.SelectFile);
		}//method btnSelectImage_Click

		private void _setViewboxDimension(Point ptCentral,double p)
		{
			if(this._getNewImageDimension(ptCentral,p
				,out Rect newWholeImageRect,out Rect newViewboxRect))
			{
				this.WholeImage = newWholeImageRect;
				this.ImageViewbox = newViewboxRect;
			}
		}//method _setViewboxDimension

		/// <summary>
		/// Computes one zoom step around ptCentral without applying it. It returns false, leaving
		/// the outputs at the current values, when the result breaks the bigger/smaller limits.
		/// </summary>
		private bool _getNewImageDimension(Point ptCentral,double p
			,out Rect out_rectWholeImage,out Rect out_rectViewbox)
		{
			out_rectWholeImage = this.WholeImage;
			out_rectViewbox = this.ImageViewbox;

			// Nothing to scale before both rectangles exist.
			if(this.WholeImage == Rect.Empty || this.ImageViewbox == Rect.Empty)
			{
				return false;
			}

			var rectCurrViewbox = this.ImageViewbox;
			double dNewRatio = 1 + p;
			// For zoom out, an edge already flush with the border pins the center to it. For an
			// edge still outside, the ratio is capped so that edge lands exactly on the border.
			// For example, X=400 and Left=-10 give (400+10)/400 = 1.025 < 1.05, so the ratio
			// becomes 1.025 and Left maps to 0.
			if(p > 0)
			{
				if(0 == this.WholeImage.Left)
					ptCentral.X = 0;
				if(this.WholeImage.Right == this.Width)
					ptCentral.X = this.Width;
				if(0 == this.WholeImage.Top)
					ptCentral.Y = 0;
				if(this.WholeImage.Bottom == this.Height)
					ptCentral.Y = this.Height;
				var dRatioWest = ptCentral.X != 0 ? (ptCentral.X - this.WholeImage.Left) / (double)ptCentral.X : 0;
				var dRatioEast = this.Width != ptCentral.X ? (this.WholeImage.Right - ptCentral.X) / (double)(this.Width - ptCentral.X) : 0;
				var dRatioNorth = ptCentral.Y != 0 ? (ptCentral.Y - this.WholeImage.Top) / (double)ptCentral.Y : 0;
				var dRatioSouth = this.Height != ptCentral.Y ? (this.WholeImage.Bottom - ptCentral.Y) / (double)(this.Height - ptCentral.Y) : 0;
				if(this.WholeImage.Left != 0 && dRatioWest > 1)
				{
					dNewRatio = Math.Min(dNewRatio,dRatioWest);
				}
				if(this.WholeImage.Right != this.Width && dRatioEast > 1)
				{
					dNewRatio = Math.Min(dNewRatio,dRatioEast);
				}
				if(this.WholeImage.Top != 0 && dRatioNorth > 1)
				{
					dNewRatio = Math.Min(dNewRatio,dRatioNorth);
				}
				if(this.WholeImage.Bottom != this.Height && dRatioSouth > 1)
				{
					dNewRatio = Math.Min(dNewRatio,dRatioSouth);
				}
			}

			// Scales the image rectangle about ptCentral by 1/ratio: new Left = (Left - X)/ratio +
			// X.
			var rect = new Rect(
					(this.WholeImage.Left - ptCentral.X) / dNewRatio + ptCentral.X
					,(this.WholeImage.Top - ptCentral.Y) / dNewRatio + ptCentral.Y
					,this.WholeImage.Width / dNewRatio
					,this.WholeImage.Height / dNewRatio
				);

			// Rejects a result smaller than the control when shrinking is disallowed, and a larger
			// one when growing is disallowed.
			if(this.EnableSmallerThanControl == false)
			{
				if(rect.Width < this.Width || rect.Height < this.Height) return false;
			}//if smaller mode

			if(this.EnableBiggerThanControl == false)
			{
				if(rect.Width > this.Width || rect.Height > this.Height) return false;
			}//if bigger mode

			// The image must cover the control, so gaps are closed by shifting the image back to
			// each border.
			if(this.EnableSmallerThanControl == false)
			{
				if(rect.Left > 0)
				{
					rect.Offset(-rect.Left,0);
				}
				if(rect.Right < this.Width)
				{
					rect.Offset(this.Width - rect.Right,0);
				}
				if(rect.Top > 0)
				{
					rect.Offset(0,-rect.Top);
				}
				if(rect.Bottom < this.Height)
				{
					rect.Offset(0,this.Height - rect.Bottom);
				}
			}//if smaller mode

			// The image must stay inside the control, so any overhang is shifted back in.
			if(this.EnableBiggerThanControl == false)
			{
				if(rect.Left < 0)
				{
					rect.Offset(-rect.Left,0);
				}
				if(rect.Right > this.Width)
				{
					rect.Offset(this.Width - rect.Right,0);
				}
				if(rect.Top < 0)
				{
					rect.Offset(0,-rect.Top);
				}
				if(rect.Bottom > this.Height)
				{
					rect.Offset(0,this.Height - rect.Bottom);
				}
			}//if bigger mode
			out_rectWholeImage = rect;
			// The viewbox origin is the hidden fraction: Left -500 on a 2000 px image gives 0.25.
			// Its size scales by the ratio, the opposite of the image.
			out_rectViewbox = new Rect(
					 -rect.Left / rect.Width
					,-rect.Top / rect.Height
					,rectCurrViewbox.Width * dNewRatio
					,rectCurrViewbox.Height * dNewRatio
				);
			return true;
		}//method _getNewImageDimension

		/// <summary>
		/// Stored in the crop brush's Viewbox and read back from it.
		/// </summary>
		private Rect ImageViewbox
		{
			get
			{
				if(_cropImageBrush == null)
					return Rect.Empty;
				return _cropImageBrush.Viewbox;
			}//get
			// Each change restarts the monitor, so the crop re-decode runs one interval after the
			// last change. It also marks the edit and captures the mouse.
			set
			{
				if(_cropImageBrush != null && _cropImageBrush.Viewbox != value)
				{
					_cropImageBrush.Viewbox = value;
					_inactivityMonitor.Reset();
					_inactivityMonitor.Enabled = true;
					this.OnPropertyChanged("ImageChanged");
					this.OnPropertyChanged("IsEnableZoonIn");
					this.OnPropertyChanged("IsEnableZoonOut");
					this.ImageChanged = true;
					Mouse.Capture(this,CaptureMode.SubTree);
				}
			}//set
		}//property ImageViewbox

		/// <summary>
		/// On a failed resolution read the previous ImageResolution is kept.
		/// </summary>
		private Uri UriFile
		{
			get
			{
				return _urifile;
			}
			set
			{
				_urifile = value;
				Size imgRes = new();
				if(CommonAPIs.GetImageResolution(_urifile,out imgRes))
				{
					this.ImageResolution = imgRes;
				}
			}
		}//UriFile

		private Size ImageResolution
		{
			get { return _resolution; }
			set
			{
				_resolution = value;
			}
		}

		/// <summary>
		/// Write-only. Setting a width re-decodes only when it exceeds the width already decoded.
		/// </summary>
		private int CropImageDecodePixel
		{
			set
			{
				this._update_image_brush(ref this._cropImageBrush,ref this._cropDecode,value);
			}
		}//property CropImageDecodePixel
		private int StretchImageDecodePixel
		{
			set
			{
				this._update_image_brush(ref this._stretchImageBrush,ref this._stretchDecode,value);
			}
		}//property StretchImageDecodePixel
		private int FitImageDecodePixel
		{
			set
			{
				this._update_image_brush(ref this._fitImageBrush,ref this._fitDecode,value);
			}
		}//property FitImageDecodePixel

		/// <summary>
		/// Ref parameters let one helper update any brush together with its own decode counter.
		/// </summary>
		private void _update_image_brush(ref ImageBrush imgBrush
			,ref int decode,int newDecode)
		{
			if(decode < newDecode)
			{
				decode = newDecode;
				imgBrush.ImageSource = CommonAPIs.GetTransform(this.UriFile,decode);
			}
		}//update_image_brush

		private bool _is_zoom_in_out_enabled(Zoom_In_Out_Mode mode)
		{
			if(Rect.Empty == this.WholeImage
				|| Rect.Empty == this.ImageViewbox)
			{
				return false;
			}

			return this._getNewImageDimension(this.CentralPoint,mode == Zoom_In_Out_Mode.ZoomIn ? ZOOM_IN_TIMES : ZOOM_OUT_TIMES,out Rect _,out Rect _);
		}

		/// <summary>
		/// Does nothing until rectImage exists; any other FillOption leaves the current fill in
		/// place.
		/// </summary>
		private void _switch_image_brush()
		{
			if(this.rectImage != null)
			{
				switch(this.Fill)
				{
					case FillOption.Fit:
						this.rectImage.Fill = _fitImageBrush;
						break;
					case FillOption.Stretch:
						this.rectImage.Fill = this._stretchImageBrush;
						break;
					case FillOption.Crop:
						this.rectImage.Fill = this._cropImageBrush;
						break;
				}
			}
		}//_switch_image_brush

		private void AddSpecialItemButton_AddVideoinEvent(object sender)
		{
			this._send_event(ItemEditorEvent.AddVideoin);
		}//method AddSpecialItemButton_AddVideoinEvent

		private void AddSpecialItemButton_SelectWidgetEvent(object sender)
		{
			this._send_event(ItemEditorEvent.SelectWidget);
		}//method AddSpecialItemButton_SelectWidgetEvent

		private void AddSpecialItemButton_AddIPTVEvent(object sender)
		{
			this._send_event(ItemEditorEvent.AddIPTV);
		}//method AddSpecialItemButton_AddIPTVEvent

		private void AddSpecialItemButton_AddWebMediaEvent(object sender)
		{
			this._send_event(ItemEditorEvent.AddWebMedia);
		}//method AddSpecialItemButton_AddWebMediaEvent

		/// <summary>
		/// Mouse.OverrideCursor applies to the whole application, so it is set only for Crop, the
		/// draggable mode, and cleared on leave.
		/// </summary>
		private void rectImage_MouseEnter(object sender,MouseEventArgs e)
		{
			switch(this.Fill)
			{
				default:
					Mouse.OverrideCursor = null;
					break;
				case FillOption.Crop:
					Mouse.OverrideCursor = Cursors.SizeAll;
					break;
			}
		}//method rectImage_MouseEnter

		private void rectImage_MouseLeave(object sender,MouseEventArgs e)
		{
			Mouse.OverrideCursor = null;
		}//method rectImage_MouseLeave

		/// <summary>
		/// A resize can need a sharper decode, and the crop width depends on the current viewbox
		/// width.
		/// </summary>
		private void rectImage_SizeChanged(object sender,SizeChangedEventArgs e)
		{
			this.CropImageDecodePixel = this._get_crop_decode_pixel(this.ImageViewbox.Width);
			this.StretchImageDecodePixel = this._get_stretch_decode_pixel();
			this.FitImageDecodePixel = this._get_fit_decode_pixel();
		}//method rectImage_SizeChanged

		/// <summary>
		/// Gets the pixel amount (width) of decoding the image by specified size.
		/// </summary>
		/// <param name="viewboxWidth">Percentage of the size to be decoded in the original image. By ratio, the value is in [0,1].</param>
		private int _get_crop_decode_pixel(double viewboxWidth)
		{
			// Width in pixels the whole image needs so the visible part fills the rectangle. For
			// 800 px and a viewbox width of 0.25 it is 3200, capped at the file's width when
			// known.
			if(0 == viewboxWidth || this.rectImage == null)
				return 0;
			var nCropDecode = (int)(rectImage.ActualWidth / viewboxWidth);
			if(this.ImageResolution.Width != 0)
			{
				nCropDecode = Math.Min(nCropDecode,this.ImageResolution.Width);
			}
			return nCropDecode;
		}//method _get_crop_decode_pixel
		private int _get_stretch_decode_pixel()
		{
			if(this.rectImage == null)
				return 0;
			// Stretch needs no more than the rectangle's own width.
			var nStretchDecode = (int)rectImage.ActualWidth;
			if(this.ImageResolution.Width != 0)
			{
				nStretchDecode = Math.Min(nStretchDecode,this.ImageResolution.Width);
			}
			return nStretchDecode;
		}//method _get_stretch_decode_pixel
		private int _get_fit_decode_pixel()
		{
			if(this.rectImage == null)
				return 0;
			// Uses the longer side, capped at the file's longer side. IsEmpty is true only when
			// both dimensions are zero.
			var nFitDecode = (int)Math.Max(rectImage.ActualWidth,rectImage.ActualHeight);
			if(this.ImageResolution.IsEmpty == false)
			{
				nFitDecode = Math.Min(nFitDecode,
					Math.Max(this.ImageResolution.Width,this.ImageResolution.Height));
			}
			return nFitDecode;
		}//method _get_fit_decode_pixel

		/// <summary>
		/// One-shot: it disables the monitor until the next viewbox change. Brush and rectImage
		/// access is queued on the dispatcher because those WPF objects belong to the UI thread.
		/// </summary>
		private void _inactivityMonitor_Elapsed(object sender,ElapsedEventArgs e)
		{
			_inactivityMonitor.Enabled = false;
			if(_inactivity_operation != null
				&& _inactivity_operation.Status
					== System.Windows.Threading.DispatcherOperationStatus.Pending)
				_inactivity_operation.Abort();
			_inactivity_operation = this.Dispatcher.BeginInvoke(new Action(() =>
			{
				try
				{
					// A NullReferenceException, which can arise once Unload has set the brush
					// fields to null, is ignored.
					this.CropImageDecodePixel = this._get_crop_decode_pixel(this.ImageViewbox.Width);
				}
				catch(NullReferenceException) { }
			}));
		}//method _inactivityMonitor_Elapsed
	}//class ImageEditor
}
