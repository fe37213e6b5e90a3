/*
 * Builds a WPF context menu with six items (Add, Open, Play, Remove, Option, Screen off), all
 * created in code by the constructor and all starting collapsed. Each item has three parts. A
 * string dependency property's change callback copies new text into the item's Header. A
 * ControlVisibility dependency property's callback passes its value to
 * ControlVisibilityUtility.SwitchControlVisibility. A bubbling routed event is re-raised from the
 * menu itself when the item is clicked. Consumers show, disable or relabel items by setting
 * properties and react by subscribing to the menu's events rather than to the inner items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// The items are private, so labels, visibility and clicks are reached only through this
    /// class's own dependency properties and routed events.
    /// </summary>
    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
        /// <summary>
        /// Assigned once in the constructor; every change callback below dereferences these fields
        /// without a null check.
        /// </summary>
        private System.Windows.Controls.MenuItem mnuAdd;
        private System.Windows.Controls.MenuItem mnuOpen;
        private System.Windows.Controls.MenuItem mnuPlay;
        private System.Windows.Controls.MenuItem mnuOption;
        private System.Windows.Controls.MenuItem mnuRemove;
        private System.Windows.Controls.MenuItem mnuScreenOff;

        #region Header

        public string AddHeader
        {
            get { return (string)GetValue(AddHeaderProperty); }
            set { SetValue(AddHeaderProperty, value); }
        }
        /// <summary>
        /// The default "Add" equals the text the constructor puts on the item. WPF calls
        /// AddHeaderChanged only when the effective value changes, so assigning "Add" leaves the
        /// Header untouched.
        /// </summary>
        public static readonly DependencyProperty AddHeaderProperty =
            DependencyProperty.Register("AddHeader", typeof(string), typeof(ContextMenu), new PropertyMetadata("Add", AddHeaderChanged));

        /// <summary>
        /// WPF property callbacks are static, so the instance arrives as d and is cast back. A null
        /// NewValue casts to a null string and clears the header.
        /// </summary>
        private static void AddHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ctx.mnuAdd.Header = (string)e.NewValue;
        }

        public string RemoveHeader
        {
            get { return (string)GetValue(RemoveHeaderProperty); }
            set { SetValue(RemoveHeaderProperty, value); }
        }
        public static readonly DependencyProperty RemoveHeaderProperty =
            DependencyProperty.Register("RemoveHeader", typeof(string), typeof(ContextMenu), new PropertyMetadata("Remove", RemoveHeaderChanged));

        private static void RemoveHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ctx.mnuRemove.Header = (string)e.NewValue;
        }

        public string OptionHeader
        {
            get { return (string)GetValue(OptionHeaderProperty); }
            set { SetValue(OptionHeaderProperty, value); }
        }
        public static readonly DependencyProperty OptionHeaderProperty =
            DependencyProperty.Register("OptionHeader", typeof(string), typeof(ContextMenu), new PropertyMetadata("Option", OptionHeaderChanged));

        private static void OptionHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ctx.mnuOption.Header = (string)e.NewValue;
        }

        public string OpenHeader
        {
            get { return (string)GetValue(OpenHeaderProperty); }
            set { SetValue(OpenHeaderProperty, value); }
        }
        public static readonly DependencyProperty OpenHeaderProperty =
            DependencyProperty.Register("OpenHeader", typeof(string), typeof(ContextMenu), new PropertyMetadata("Open", OpenHeaderChanged));

        private static void OpenHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ctx.mnuOpen.Header = (string)e.NewValue;
        }

        public string PlayHeader
        {
            get { return (string)GetValue(PlayHeaderProperty); }
            set { SetValue(PlayHeaderProperty, value); }
        }
        public static readonly DependencyProperty PlayHeaderProperty =
            DependencyProperty.Register("PlayHeader", typeof(string), typeof(ContextMenu), new PropertyMetadata("Play", PlayHeaderChanged));

        private static void PlayHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ctx.mnuPlay.Header = (string)e.NewValue;
        }

        public string ScreenOffHeader
        {
            get { return (string)GetValue(ScreenOffHeaderProperty); }
            set { SetValue(ScreenOffHeaderProperty, value); }
        }
        /// <summary>
        /// The constructor writes "Screen off" to the item, while this default is "ScreenOff". The
        /// item keeps the constructor's text until this property is set to a value that differs
        /// from the default, which is when the callback first fires.
        /// </summary>
        public static readonly DependencyProperty ScreenOffHeaderProperty =
            DependencyProperty.Register("ScreenOffHeader", typeof(string), typeof(ContextMenu), new PropertyMetadata("ScreenOff", ScreenOffHeaderChanged));

        private static void ScreenOffHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ctx.mnuScreenOff.Header = (string)e.NewValue;
        }

        #endregion

        #region Click

        #region Add

        /// <summary>
        /// CLR wrapper so handlers can be attached with += in C# or by attribute in XAML. Handlers
        /// live in the element's routed-event handler store, not in a delegate field.
        /// </summary>
        public event RoutedEventHandler AddClick
        {
            add { AddHandler(AddClickEvent, value); }
            remove { RemoveHandler(AddClickEvent, value); }
        }
        /// <summary>
        /// Bubble strategy: after handlers on the menu run, the event continues up the element tree
        /// unless a handler sets Handled.
        /// </summary>
        public static readonly RoutedEvent AddClickEvent = EventManager.RegisterRoutedEvent("AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextMenu));

        /// <summary>
        /// Relays the private item's Click as AddClick with the menu as source, so subscribers
        /// never need the inner MenuItem. The original Click args are not marked handled and keep
        /// routing on their own.
        /// </summary>
        private void mnuAdd_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(AddClickEvent));
        }
        #endregion

        #region Remove

        public event RoutedEventHandler RemoveClick
        {
            add { AddHandler(RemoveClickEvent, value); }
            remove { RemoveHandler(RemoveClickEvent, value); }
        }
        public static readonly RoutedEvent RemoveClickEvent = EventManager.RegisterRoutedEvent("RemoveClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextMenu));
        /// <summary>
        /// Same relay pattern as mnuAdd_Click; each of the six click handlers differs only in which
        /// event it raises.
        /// </summary>
        private void mnuRemove_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent));
        }
        #endregion

        #region Option

        public event RoutedEventHandler OptionClick
        {
            add { AddHandler(OptionClickEvent, value); }
            remove { RemoveHandler(OptionClickEvent, value); }
        }
        public static readonly RoutedEvent OptionClickEvent = EventManager.RegisterRoutedEvent("OptionClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextMenu));

        private void mnuOption_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OptionClickEvent));
        }
        #endregion

        #region Open

        public event RoutedEventHandler OpenClick
        {
            add { AddHandler(OpenClickEvent, value); }
            remove { RemoveHandler(OpenClickEvent, value); }
        }
        public static readonly RoutedEvent OpenClickEvent = EventManager.RegisterRoutedEvent("OpenClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextMenu));

        private void mnuOpen_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OpenClickEvent));
        }
        #endregion

        #region Play

        public event RoutedEventHandler PlayClick
        {
            add { AddHandler(PlayClickEvent, value); }
            remove { RemoveHandler(PlayClickEvent, value); }
        }
        public static readonly RoutedEvent PlayClickEvent = EventManager.RegisterRoutedEvent("PlayClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextMenu));

        private void mnuPlay_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(PlayClickEvent));
        }
        #endregion

        #region ScreenOff

        public event RoutedEventHandler ScreenOffClick
        {
            add { AddHandler(ScreenOffClickEvent, value); }
            remove { RemoveHandler(ScreenOffClickEvent, value); }
        }
        public static readonly RoutedEvent ScreenOffClickEvent = EventManager.RegisterRoutedEvent("ScreenOffClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextMenu));

        private void mnuScreenOff_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ScreenOffClickEvent));
        }

        #endregion
        #endregion

        #region Visibility

        public ControlVisibility AddVisibility
        {
            get { return (ControlVisibility)GetValue(AddVisibilityProperty); }
            set { SetValue(AddVisibilityProperty, value); }
        }

        /// <summary>
        /// The default Collapsed matches the Visibility the constructor sets, so nothing has to run
        /// at startup. Only assigning Visible or Disabled (or Collapsed after one of those)
        /// triggers AddVisibilityChanged.
        /// </summary>
        public static readonly DependencyProperty AddVisibilityProperty =
            DependencyProperty.Register("AddVisibility", typeof(ControlVisibility), typeof(ContextMenu), new PropertyMetadata(ControlVisibility.Collapsed, AddVisibilityChanged));

        private static void AddVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            // Hands the three-state value to the shared utility, which maps it onto the item's
            // Visibility and IsEnabled.
            ControlVisibilityUtility.SwitchControlVisibility(ctx.mnuAdd, (ControlVisibility)e.NewValue);
        }

        public ControlVisibility OpenVisibility
        {
            get { return (ControlVisibility)GetValue(OpenVisibilityProperty); }
            set { SetValue(OpenVisibilityProperty, value); }
        }

        public static readonly DependencyProperty OpenVisibilityProperty =
            DependencyProperty.Register("OpenVisibility", typeof(ControlVisibility), typeof(ContextMenu), new PropertyMetadata(ControlVisibility.Collapsed, OpenVisibilityChanged));

        private static void OpenVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ControlVisibilityUtility.SwitchControlVisibility(ctx.mnuOpen, (ControlVisibility)e.NewValue);
        }

        public ControlVisibility PlayVisibility
        {
            get { return (ControlVisibility)GetValue(PlayVisibilityProperty); }
            set { SetValue(PlayVisibilityProperty, value); }
        }

        public static readonly DependencyProperty PlayVisibilityProperty =
            DependencyProperty.Register("PlayVisibility", typeof(ControlVisibility), typeof(ContextMenu), new PropertyMetadata(ControlVisibility.Collapsed, PlayVisibilityChanged));

        private static void PlayVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ControlVisibilityUtility.SwitchControlVisibility(ctx.mnuPlay, (ControlVisibility)e.NewValue);
        }

        public ControlVisibility OptionVisibility
        {
            get { return (ControlVisibility)GetValue(OptionVisibilityProperty); }
            set { SetValue(OptionVisibilityProperty, value); }
        }

        public static readonly DependencyProperty OptionVisibilityProperty =
            DependencyProperty.Register("OptionVisibility", typeof(ControlVisibility), typeof(ContextMenu), new PropertyMetadata(ControlVisibility.Collapsed, OptionVisibilityChanged));

        private static void OptionVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ControlVisibilityUtility.SwitchControlVisibility(ctx.mnuOption, (ControlVisibility)e.NewValue);
        }

        public ControlVisibility RemoveVisibility
        {
            get { return (ControlVisibility)GetValue(RemoveVisibilityProperty); }
            set { SetValue(RemoveVisibilityProperty, value); }
        }

        public static readonly DependencyProperty RemoveVisibilityProperty =
            DependencyProperty.Register("RemoveVisibility", typeof(ControlVisibility), typeof(ContextMenu), new PropertyMetadata(ControlVisibility.Collapsed, RemoveVisibilityChanged));

        private static void RemoveVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ControlVisibilityUtility.SwitchControlVisibility(ctx.mnuRemove, (ControlVisibility)e.NewValue);
        }

        public ControlVisibility ScreenOffVisibility
        {
            get { return (ControlVisibility)GetValue(ScreenOffVisibilityProperty); }
            set { SetValue(ScreenOffVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ScreenOffVisibilityProperty =
            DependencyProperty.Register("ScreenOffVisibility", typeof(ControlVisibility), typeof(ContextMenu), new PropertyMetadata(ControlVisibility.Collapsed, ScreenOffVisibilityChanged));

        private static void ScreenOffVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu ctx = (ContextMenu)d;
            ControlVisibilityUtility.SwitchControlVisibility(ctx.mnuScreenOff, (ControlVisibility)e.NewValue);
        }

        #endregion

        /// <summary>
        /// Creates the items in the order Add, Open, Play, Remove, Option, Screen off; the order of
        /// the Items.Add calls is the order shown in the menu. Every item starts collapsed with a
        /// fixed English header, so the menu shows nothing until some Visibility property is set.
        /// </summary>
        public ContextMenu()
        {
            #region Add

            mnuAdd = new System.Windows.Controls.MenuItem();
            Items.Add(mnuAdd);

            mnuAdd.Header = "Add";
            mnuAdd.Visibility = Visibility.Collapsed;
            // Each item gets its own Image instance, because a WPF element can have only one
            // parent and cannot be shared between items.
            mnuAdd.Icon = _bmp2ico("EditorToolbar/add.png");
            mnuAdd.Click += new System.Windows.RoutedEventHandler(this.mnuAdd_Click);
            #endregion

            #region Open

            mnuOpen = new System.Windows.Controls.MenuItem();
            Items.Add(mnuOpen);

            mnuOpen.Header = "Open";
            mnuOpen.Visibility = Visibility.Collapsed;
            // Open is the only item given no icon.
            mnuOpen.Click += new System.Windows.RoutedEventHandler(this.mnuOpen_Click);
            #endregion

            #region Play

            mnuPlay = new System.Windows.Controls.MenuItem();
            Items.Add(mnuPlay);

            mnuPlay.Header = "Play";
            mnuPlay.Visibility = Visibility.Collapsed;
            mnuPlay.Icon = _bmp2ico("EditorToolbar/play.png");
            mnuPlay.Click += new System.Windows.RoutedEventHandler(this.mnuPlay_Click);
            #endregion

            #region Remove

            mnuRemove = new System.Windows.Controls.MenuItem();
            Items.Add(mnuRemove);

            mnuRemove.Header = "Remove";
            mnuRemove.Visibility = Visibility.Collapsed;
            mnuRemove.Icon = _bmp2ico("EditorToolbar/remove.png");
            mnuRemove.Click += new System.Windows.RoutedEventHandler(this.mnuRemove_Click);
            #endregion

            #region Option

            mnuOption = new System.Windows.Controls.MenuItem();
            Items.Add(mnuOption);

            mnuOption.Header = "Option";
            mnuOption.Visibility = Visibility.Collapsed;
            mnuOption.Icon = _bmp2ico("EditorToolbar/option.png");
            mnuOption.Click += new System.Windows.RoutedEventHandler(this.mnuOption_Click);
            #endregion

            #region ScreenOff

            mnuScreenOff = new System.Windows.Controls.MenuItem();
            Items.Add(mnuScreenOff);

            mnuScreenOff.Header = "Screen off";
            mnuScreenOff.Visibility = Visibility.Collapsed;
            mnuScreenOff.Icon = _bmp2ico("ContextMenu/screenoff.jpg");
            mnuScreenOff.Click += new System.Windows.RoutedEventHandler(this.mnuScreenOff_Click);
            #endregion            
        }

        /// <summary>
        /// Builds a 16-pixel-high image from a pack URI inside the mgrlib assembly; src is appended
        /// to the ZennoLix/Panda/Controls/ folder, so it must be a path relative to that folder
        /// with forward slashes.
        /// </summary>
        private static Image _bmp2ico(string src)
        {
            // The prefix is an absolute pack URI, so RelativeOrAbsolute treats the result as
            // absolute. src is appended by plain concatenation, with no separator added.
            BitmapImage bitmapImg = new BitmapImage(new Uri("pack://application:,,,/mgrlib;component/ZennoLix/Panda/Controls/" + src, UriKind.RelativeOrAbsolute));
            // Only Height is fixed. With Image's default Stretch of Uniform, the width follows the
            // bitmap's aspect ratio; for example, a 32x32 source renders at 16x16.
            return new Image { Source = bitmapImg, Height = 16 };
        }
    }
}
