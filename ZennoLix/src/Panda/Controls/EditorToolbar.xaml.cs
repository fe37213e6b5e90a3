/*
 * EditorToolbar is the code-behind for a toolbar with Search, Add, Remove, Option and Play
 * buttons, plus a drop-down arrow that opens an Add menu. Dependency properties let the host set
 * each button's caption and visibility. Each property's change callback pushes the new value onto
 * the matching named element from the XAML, so all state lives in the dependency property system
 * and the visual tree. Button clicks are re-raised as bubbling routed events owned by the toolbar,
 * so a host can handle them without knowing the inner buttons. The drop-down arrow has no event of
 * its own; it opens a context menu whose items the host fills through AddDropDownMenuItems.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    public partial class EditorToolbar
    {
        #region DependencyProperty

        /// <summary>
        /// The CLR wrapper only forwards to GetValue/SetValue. Bindings, styles and animations
        /// write the registered property directly and bypass this setter, so any side effect has to
        /// go in SearchButtonTextChanged, not here.
        /// </summary>
        public string SearchButtonText
        {
            get
            {
                return (string)GetValue(SearchButtonTextProperty);
            }
            set
            {
                SetValue(SearchButtonTextProperty, value);
            }
        }
        /// <summary>
        /// The default is "Search". WPF calls a change callback only when the effective value
        /// changes, and never for the default itself, so txtSearchButton shows whatever the XAML
        /// gave it until a different string is assigned.
        /// </summary>
        public static readonly DependencyProperty SearchButtonTextProperty =
            DependencyProperty.Register("SearchButtonText",
                                        typeof(string),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata("Search", SearchButtonTextChanged));
        /// <summary>
        /// The callback is static because property metadata is shared by every instance. d is the
        /// toolbar whose value changed, and the cast is to the owner type this property was
        /// registered with.
        /// </summary>
        private static void SearchButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            // The new value is copied as is, null included, into the TextBlock inside the button.
            ctl.txtSearchButton.Text = (string)e.NewValue;
        }

        /// <summary>
        /// This follows the same pattern as SearchButtonText: the caption ends up in txtAddButton,
        /// with "Add" as the unused default.
        /// </summary>
        public string AddButtonText
        {
            get
            {
                return (string)GetValue(AddButtonTextProperty);
            }
            set
            {
                SetValue(AddButtonTextProperty, value);
            }
        }
        public static readonly DependencyProperty AddButtonTextProperty =
            DependencyProperty.Register("AddButtonText",
                                        typeof(string),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata("Add", AddButtonTextChanged));
        /// <summary>
        /// Only the caption TextBlock inside btnAdd changes; the button's content layout stays as
        /// declared in the XAML.
        /// </summary>
        private static void AddButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ctl.txtAddButton.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Remove caption, mirrored into txtRemoveButton by RemoveButtonTextChanged.
        /// </summary>
        public string RemoveButtonText
        {
            get 
            {
                return (string)GetValue(RemoveButtonTextProperty);
            }
            set
            {
                SetValue(RemoveButtonTextProperty, value);
            }
        }
        public static readonly DependencyProperty RemoveButtonTextProperty =
            DependencyProperty.Register("RemoveButtonText",
                                        typeof(string),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata("Remove", RemoveButtonTextChanged));
        private static void RemoveButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ctl.txtRemoveButton.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Option caption, mirrored into txtOptionButton. As with the other captions, the "Option"
        /// default is never pushed by the callback.
        /// </summary>
        public string OptionButtonText
        {
            get
            {
                return (string)GetValue(OptionButtonTextProperty);
            }
            set
            {
                SetValue(OptionButtonTextProperty, value);
            }
        }
        public static readonly DependencyProperty OptionButtonTextProperty =
            DependencyProperty.Register("OptionButtonText",
                                        typeof(string),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata("Option", OptionButtonTextChanged));
        private static void OptionButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ctl.txtOptionButton.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Play caption, mirrored into txtPlayButton.
        /// </summary>
        public string PlayButtonText
        {
            get
            {
                return (string)GetValue(PlayButtonTextProperty);
            }
            set
            {
                SetValue(PlayButtonTextProperty, value);
            }
        }
        public static readonly DependencyProperty PlayButtonTextProperty =
            DependencyProperty.Register("PlayButtonText",
                                        typeof(string),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata("Play", PlayButtonTextChanged));
        private static void PlayButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ctl.txtPlayButton.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Visibility is typed as the project's ControlVisibility, not System.Windows.Visibility.
        /// The callback hands the value and btnSearch to
        /// ControlVisibilityUtility.SwitchControlVisibility, which decides how that value affects
        /// the button.
        /// </summary>
        public ControlVisibility SearchButtonVisibility
        {
            get
            {
                return (ControlVisibility)GetValue(SearchButtonVisibilityProperty);
            }
            set
            {
                SetValue(SearchButtonVisibilityProperty, value);
            }
        }
        /// <summary>
        /// The default is ControlVisibility.Visible. Because the callback does not run for the
        /// default, each button starts in whatever state its XAML declares.
        /// </summary>
        public static readonly DependencyProperty SearchButtonVisibilityProperty =
            DependencyProperty.Register("SearchButtonVisibility",
                                        typeof(ControlVisibility),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata(ControlVisibility.Visible, SearchButtonVisibilityChanged));
        private static void SearchButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ControlVisibilityUtility.SwitchControlVisibility(ctl.btnSearch, (ControlVisibility)e.NewValue);
        }

        /// <summary>
        /// This governs btnAdd only. The drop-down arrow beside it has its own
        /// AddDropDownButtonVisibility, so hiding Add leaves the arrow visible unless that property
        /// is set too.
        /// </summary>
        public ControlVisibility AddButtonVisibility
        {
            get
            {
                return (ControlVisibility)GetValue(AddButtonVisibilityProperty);
            }
            set
            {
                SetValue(AddButtonVisibilityProperty, value);
            }
        }
        public static readonly DependencyProperty AddButtonVisibilityProperty =
            DependencyProperty.Register("AddButtonVisibility",
                                        typeof(ControlVisibility),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata(ControlVisibility.Visible, AddButtonVisibilityChanged));
        private static void AddButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ControlVisibilityUtility.SwitchControlVisibility(ctl.btnAdd, (ControlVisibility)e.NewValue);
        }

        /// <summary>
        /// Controls btnRemove through the same utility call as the other visibility properties.
        /// </summary>
        public ControlVisibility RemoveButtonVisibility
        {
            get
            {
                return (ControlVisibility)GetValue(RemoveButtonVisibilityProperty);
            }
            set
            {
                SetValue(RemoveButtonVisibilityProperty, value);
            }
        }
        public static readonly DependencyProperty RemoveButtonVisibilityProperty =
            DependencyProperty.Register("RemoveButtonVisibility",
                                        typeof(ControlVisibility),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata(ControlVisibility.Visible, RemoveButtonVisibilityChanged));
        private static void RemoveButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ControlVisibilityUtility.SwitchControlVisibility(ctl.btnRemove, (ControlVisibility)e.NewValue);
        }

        /// <summary>
        /// btnAddDropDown is the arrow that opens the Add context menu. Setting this to anything
        /// but Visible hides only the menu trigger, so the plain Add click still works.
        /// </summary>
        public ControlVisibility AddDropDownButtonVisibility
        {
            get
            {
                return (ControlVisibility)GetValue(AddDropDownButtonVisibilityProperty);
            }
            set
            {
                SetValue(AddDropDownButtonVisibilityProperty, value);
            }
        }
        public static readonly DependencyProperty AddDropDownButtonVisibilityProperty =
            DependencyProperty.Register("AddDropDownButtonVisibility",
                                        typeof(ControlVisibility),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata(ControlVisibility.Visible, AddDropDownButtonVisibilityChanged));
        private static void AddDropDownButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ControlVisibilityUtility.SwitchControlVisibility(ctl.btnAddDropDown, (ControlVisibility)e.NewValue);
        }

        /// <summary>
        /// Controls btnOption.
        /// </summary>
        public ControlVisibility OptionButtonVisibility
        {
            get
            {
                return (ControlVisibility)GetValue(OptionButtonVisibilityProperty);
            }
            set
            {
                SetValue(OptionButtonVisibilityProperty, value);
            }
        }
        public static readonly DependencyProperty OptionButtonVisibilityProperty =
            DependencyProperty.Register("OptionButtonVisibility",
                                        typeof(ControlVisibility),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata(ControlVisibility.Visible, OptionButtonVisibilityChanged));
        private static void OptionButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ControlVisibilityUtility.SwitchControlVisibility(ctl.btnOption, (ControlVisibility)e.NewValue);
        }

        /// <summary>
        /// Controls btnPlay.
        /// </summary>
        public ControlVisibility PlayButtonVisibility
        {
            get
            {
                return (ControlVisibility)GetValue(PlayButtonVisibilityProperty);
            }
            set
            {
                SetValue(PlayButtonVisibilityProperty, value);
            }
        }
        public static readonly DependencyProperty PlayButtonVisibilityProperty =
            DependencyProperty.Register("PlayButtonVisibility",
                                        typeof(ControlVisibility),
                                        typeof(EditorToolbar),
                                        new PropertyMetadata(ControlVisibility.Visible, PlayButtonVisibilityChanged));
        private static void PlayButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditorToolbar ctl = (EditorToolbar)d;

            ControlVisibilityUtility.SwitchControlVisibility(ctl.btnPlay, (ControlVisibility)e.NewValue);
        }

        #endregion

        #region RoutedEvent

        /// <summary>
        /// SearchClick is a bubbling routed event owned by EditorToolbar. Because it bubbles, any
        /// ancestor can handle it in XAML as EditorToolbar.SearchClick without a reference to the
        /// toolbar.
        /// </summary>
        public static readonly RoutedEvent SearchClickEvent =
            EventManager.RegisterRoutedEvent("SearchClick",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorToolbar));
        /// <summary>
        /// add and remove go through AddHandler/RemoveHandler, so handlers are stored by the routed
        /// event system rather than in a delegate field. That store is what RaiseEvent walks.
        /// </summary>
        public event RoutedEventHandler SearchClick
        {
            add { AddHandler(SearchClickEvent, value); }
            remove { RemoveHandler(SearchClickEvent, value); }
        }
        /// <summary>
        /// This re-raises the inner button's Click as the toolbar's SearchClick, so listeners see
        /// the toolbar as the raising element. e.Handled is not set, so the button's own Click also
        /// keeps bubbling past the toolbar.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SearchClickEvent));
        }

        /// <summary>
        /// The Add routed event is registered the same way as SearchClick. It is raised only by
        /// btnAdd, not by the drop-down arrow.
        /// </summary>
        public static readonly RoutedEvent AddClickEvent =
            EventManager.RegisterRoutedEvent("AddClick",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorToolbar));
        public event RoutedEventHandler AddClick
        {
            add { AddHandler(AddClickEvent, value); }
            remove { RemoveHandler(AddClickEvent, value); }
        }
        /// <summary>
        /// The arrow beside Add has its own handler, btnAddDropDown_Click, so clicking it opens the
        /// menu and never raises AddClick.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(AddClickEvent));
        }

        /// <summary>
        /// The Remove routed event, raised from btnRemove_Click.
        /// </summary>
        public static readonly RoutedEvent RemoveClickEvent =
            EventManager.RegisterRoutedEvent("RemoveClick",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorToolbar));
        public event RoutedEventHandler RemoveClick
        {
            add { AddHandler(RemoveClickEvent, value); }
            remove { RemoveHandler(RemoveClickEvent, value); }
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RemoveClickEvent));
        }

        /// <summary>
        /// The Option routed event, raised from btnOption_Click.
        /// </summary>
        public static readonly RoutedEvent OptionClickEvent =
            EventManager.RegisterRoutedEvent("OptionClick",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorToolbar));
        public event RoutedEventHandler OptionClick
        {
            add { AddHandler(OptionClickEvent, value); }
            remove { RemoveHandler(OptionClickEvent, value); }
        }
        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OptionClickEvent));
        }

        /// <summary>
        /// The Play routed event, raised from btnPlay_Click.
        /// </summary>
        public static readonly RoutedEvent PlayClickEvent =
            EventManager.RegisterRoutedEvent("PlayClick",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorToolbar));
        public event RoutedEventHandler PlayClick
        {
            add { AddHandler(PlayClickEvent, value); }
            remove { RemoveHandler(PlayClickEvent, value); }
        }
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(PlayClickEvent));
        }

        #endregion

        /// <summary>
        /// Returns the live Items collection of btnAddDropDown's ContextMenu, so items the host
        /// adds appear the next time the arrow is clicked. It relies on the XAML giving
        /// btnAddDropDown a ContextMenu.
        /// </summary>
        public ItemCollection AddDropDownMenuItems
        {
            get
            {
                return btnAddDropDown.ContextMenu.Items;
            }
        }

        /// <summary>
        /// InitializeComponent builds the XAML tree and assigns the named fields (txtSearchButton,
        /// btnAdd and the rest) that every change callback and click handler dereferences.
        /// </summary>
        public EditorToolbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Placement is set on every click, just before IsOpen. The menu is anchored to btnAdd
        /// rather than to the arrow, so PlacementMode.Bottom drops it below the Add button with its
        /// left edge aligned to Add's left edge.
        /// </summary>
        private void btnAddDropDown_Click(object sender, RoutedEventArgs e)
        {
            this.btnAddDropDown.ContextMenu.PlacementTarget = this.btnAdd;
            this.btnAddDropDown.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.btnAddDropDown.ContextMenu.IsOpen = true;
        }
    }
}
