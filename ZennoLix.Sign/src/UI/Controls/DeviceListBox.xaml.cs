/*
 * A WPF user control that shows a bindable collection of Device objects in the inner ListBox
 * _lbDevices and turns clicks in its templates into bubbling routed events for the host. Selection
 * is held in two places: the ListBox keeps the current item, while each Device carries its own
 * IsSelected flag, which SelectedItems filters on. The SelectedItem dependency property and the
 * ListBox are kept in step both ways: a user selection is copied into the property, and a property
 * change goes back through the CLR setter onto the ListBox. Per-device actions such as retry,
 * cancel, password entry and status double-click raise events whose source is the Device found in
 * the clicked element's DataContext.
 */
using ZennoLix.Sign.UI.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ZennoLix.Sign.UI.Controls
{
    // Inside ZennoLix.* the name Device finds mgrlib's namespace ZennoLix.Device first.
    using Device = ZennoLix.Sign.UI.Utility.Device;

    /// <summary>
    /// DeviceListBox.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceListBox : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is subscribed;
        /// the null check skips the call otherwise.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        #endregion
        //===============================================
        //
        //   Constructor
        //
        //===============================================
        #region Constructor
        public DeviceListBox()
        {
            // Builds the XAML tree and assigns _lbDevices, which the SelectedItem wrapper and
            // ScrollIntoView dereference, so those members can only be used after construction.
            InitializeComponent();
        }

        #endregion
        //===============================================
        //
        //   Properties
        //
        //===============================================
        #region Properties
        //-----------------------------------------------
        // Dependency Property: Devices
        //-----------------------------------------------
        #region Devices
        public static readonly DependencyProperty DevicesProperty =
          DependencyProperty.Register(
              "Devices",
              typeof(ObservableCollection<Device>),
              typeof(DeviceListBox),
              new PropertyMetadata(DevicesUpdated));
        /// <summary>
        /// Never returns null: when nothing is stored, the getter creates an empty collection and
        /// stores it with SetCurrentValue, so any binding on Devices is kept and later reads return
        /// that same instance.
        /// </summary>
        public ObservableCollection<Device> Devices
        {
            get
            {
                ObservableCollection<Device> deviceCol = (ObservableCollection<Device>)GetValue(DevicesProperty);
                if (deviceCol == null)
                {
                    deviceCol = new ObservableCollection<Device>();
                    // This store fires DevicesUpdated with the new empty collection as its
                    // NewValue.
                    SetCurrentValue(DevicesProperty, deviceCol);
                }
                return deviceCol;
            }
            set
            {
                SetValue(DevicesProperty, value);
            }
        }

        /// <summary>   
        /// 控件值更新時事件，當綁定Devices的值更新時觸發此事件   
        /// </summary>   
        private static void DevicesUpdated(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DeviceListBox node = obj as DeviceListBox;

            if (node != null)
            {
                var deviceCol = e.NewValue as ObservableCollection<Device>;
                // This writes the incoming value back as a current value, which keeps any binding.
                // It equals the current value, so the property system raises no second change and
                // the callback does not recurse.
                node.SetCurrentValue(DevicesProperty, deviceCol);
            }
        }
        #endregion
        #region SelectedItem
        /// <summary>
        /// This dependency property only forwards to the wrapper below, whose getter reads the
        /// inner ListBox. After a user click, the selection handler copies the ListBox selection
        /// into the stored value.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
          DependencyProperty.Register(
              "SelectedItem",
              typeof(Device),
              typeof(DeviceListBox),
              new PropertyMetadata(null, SelectedItemUpdated));


        // container property 取value
        public Device SelectedItem
        {
            get
            {
                // Reads the ListBox directly rather than the stored dependency value, so it
                // reflects the ListBox even before the selection handler has copied the item into
                // SelectedItemProperty.
                return (Device)_lbDevices.SelectedItem;
            }
            set
            {
                // Marks the Device itself as selected, which SelectedItems and the context-menu
                // check depend on; a null value clears only the ListBox selection and leaves every
                // IsSelected flag as it was.
                if (value != null)
                   value.IsSelected = true;
                
                _lbDevices.SelectedItem = value;
                _lbDevices.ScrollIntoView(value);

            }
        }
        // value properity 
        private static void SelectedItemUpdated(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DeviceListBox node = obj as DeviceListBox;
            if (node != null)
            {
                Device device = e.NewValue as Device;
                // Goes through the CLR setter instead of SetValue, so a bound or code-set value
                // reaches the ListBox. When the change came from the ListBox itself, assigning the
                // same item again does not change its SelectedItem, so no new SelectionChanged
                // follows and the two handlers do not loop.
                node.SelectedItem = device;
            }
        }

        #endregion
        #region SelectedItems
        public IList<Device> SelectedItems
        {
            get
            {
                // Builds a new list on each call by filtering Devices on IsSelected, so it follows
                // the Device flags rather than the ListBox selection; an empty collection yields
                // an empty list, and the Devices getter keeps this from seeing null.
                return this.Devices.Where(d => { return d.IsSelected; }).ToList<Device>();
            }
        }
        #endregion
        #region SelectionMode
        public static readonly DependencyProperty SelectionModeProperty =
         DependencyProperty.Register(
             "SelectionMode",
             typeof(SelectionMode),
             typeof(DeviceListBox),
             new PropertyMetadata(SelectionMode.Single));
        public SelectionMode SelectionMode
        {
            get
            {
                return (SelectionMode)(GetValue(SelectionModeProperty));
            }
            set
            {
                SetValue(SelectionModeProperty, value);
            }
        }
        #endregion
        #region IsDragSource
        public static readonly DependencyProperty IsDragSourceProperty =
           DependencyProperty.Register(
               "IsDragSource",
               typeof(bool),
               typeof(DeviceListBox),
               new PropertyMetadata(false));
        public bool IsDragSource
        {
            get
            {
                return (bool)GetValue(IsDragSourceProperty);
            }
            set
            {
                // Skipping equal writes keeps an existing binding on the property in place,
                // because a local SetValue can replace a one-way binding even when the value is
                // unchanged.
                if ((bool)GetValue(IsDragSourceProperty) != value)
                {
                    SetValue(IsDragSourceProperty, value);
                }
            }
        }
        #endregion
        #region IsWrapPanel
        public static readonly DependencyProperty IsWrapPanelProperty =
          DependencyProperty.Register(
              "IsWrapPanel",
              typeof(bool),
              typeof(DeviceListBox),
              new PropertyMetadata(false));
        public bool IsWrapPanel
        {
            get
            {
                return (bool)GetValue(IsWrapPanelProperty);
            }
            set
            {
                SetValue(IsWrapPanelProperty, value);
            }
        }
        #endregion
        #region IsSelectItemFromDevice
        /// <summary>
        /// The property is registered under the name IsDefaultNoSelectItem, so XAML bindings and
        /// styles must use that registered name while code uses this field and wrapper.
        /// </summary>
        public static readonly DependencyProperty IsSelectItemFromDeviceProperty =
          DependencyProperty.Register(
              "IsDefaultNoSelectItem",
              typeof(bool),
              typeof(DeviceListBox),
              new PropertyMetadata(false));
        public bool IsSelectItemFromDevice
        {
            get
            {
                return (bool)GetValue(IsSelectItemFromDeviceProperty);
            }
            set
            {
                SetValue(IsSelectItemFromDeviceProperty, value);
            }
        }
        #endregion
        #region ScrollIntoView
        public void ScrollIntoView(Device item)
        {
            // The Contains check makes a Device that is not in the list a no-op instead of being
            // passed to the ListBox.
            if (_lbDevices.Items.Contains(item))
                _lbDevices.ScrollIntoView(item);
        }

        #endregion
        #region Remove Event
        public static readonly RoutedEvent RemoveClickEvent = EventManager.RegisterRoutedEvent(
        "RemoveClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));
        public event RoutedEventHandler RemoveClick
        {
            add { AddHandler(RemoveClickEvent, value); }
            remove { RemoveHandler(RemoveClickEvent, value); }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The remove button and the Delete menu item both raise RemoveClick with the clicked
            // element as source, so handlers must work out the Device from that element.
            this.RaiseEvent(new RoutedEventArgs(RemoveClickEvent, sender));
        }
        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(RemoveClickEvent, sender));
        }
        #endregion
        #region Config Event
        public static readonly RoutedEvent ConfigClickEvent = EventManager.RegisterRoutedEvent(
        "ConfigClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));
        public event RoutedEventHandler ConfigClick
        {
            add { AddHandler(ConfigClickEvent, value); }
            remove { RemoveHandler(ConfigClickEvent, value); }
        }
        private void MenuItemConfig_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(ConfigClickEvent, sender));
        }
        #endregion
        #region Rename Event
        public static readonly RoutedEvent RenameClickEvent = EventManager.RegisterRoutedEvent(
        "RenameClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));
        public event RoutedEventHandler RenameClick
        {
            add { AddHandler(RenameClickEvent, value); }
            remove { RemoveHandler(RenameClickEvent, value); }
        }
        /// <summary>
        /// The Rename menu item and the edit-name button share RenameClick, with the clicked
        /// element as source in both cases.
        /// </summary>
        private void MenuItemRename_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(RenameClickEvent, sender));
        }
        private void btnEditName_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(RenameClickEvent, sender));
        }

        #endregion
        #region EnableRS232 Event
        public static readonly RoutedEvent EnableRS232ClickEvent = EventManager.RegisterRoutedEvent(
        "EnableRS232Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));
        public event RoutedEventHandler EnableRS232Click
        {
            add { AddHandler(EnableRS232ClickEvent, value); }
            remove { RemoveHandler(EnableRS232ClickEvent, value); }
        }
        #endregion
        #region SelectionChanged
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
        "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Clears the ListBox selection on a mouse-down that reaches this handler; if an item was
        /// selected, the ListBox then raises SelectionChanged, which writes null into
        /// SelectedItemProperty while the Device's IsSelected flag stays set.
        /// </summary>
        private void _lbDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((ListBox)sender).SelectedItem = null;
        }

        private void _lbDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the ListBox selection into the dependency property before raising the event,
            // so SelectionChanged handlers and bindings see the new value; SetCurrentValue keeps
            // any binding, a non-Device item becomes null, and the property callback then marks
            // the Device selected and scrolls to it.
            SetCurrentValue(SelectedItemProperty, _lbDevices.SelectedItem as Device);
            this.RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }
        #endregion
        //===============================================
        //
        //   Status Page
        //
        //===============================================
        #region Status Page
        #region Status Double Click
        public static readonly RoutedEvent StatusMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
        "StatusMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));

        public event RoutedEventHandler StatusMouseDoubleClick
        {
            add { AddHandler(StatusMouseDoubleClickEvent, value); }
            remove { RemoveHandler(StatusMouseDoubleClickEvent, value); }
        }

        private void ctrlStatus_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // sender must be a FrameworkElement; the event is raised, with the Device as its
            // source, only when that element's DataContext is a Device.
            Device device = ((FrameworkElement)sender).DataContext as Device;
            if (device != null)
                this.RaiseEvent(new RoutedEventArgs(DeviceListBox.StatusMouseDoubleClickEvent, device));
        }
        #endregion
        // 接續密碼
        #region EnterPassword Event
        // EnterPasswordClick
        public static readonly RoutedEvent EnterPasswordClickEvent = EventManager.RegisterRoutedEvent(
        "EnterPasswordClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));

        public event RoutedEventHandler EnterPasswordClick
        {
            add { AddHandler(EnterPasswordClickEvent, value); }
            remove { RemoveHandler(EnterPasswordClickEvent, value); }
        }

        private void btn_Password_Click(object sender, RoutedEventArgs e)
        {
            Device device = ((FrameworkElement)sender).DataContext as Device;
            // sender must be an EnterTextToolbar, since this cast throws otherwise; a missing
            // Device or a null or empty password raises nothing, and otherwise the args carry the
            // Device's Uuid and Job_Detail together with the typed password.
            string password = ((EnterTextToolbar)sender).Password;
            if (device != null && !string.IsNullOrEmpty(password))
                this.RaiseEvent(new EnterPasswordClickRoutedEventArgs(DeviceListBox.EnterPasswordClickEvent, device.Uuid, password, device.Job_Detail));
        }
        #endregion
        // 失敗後重試按鈕
        #region Device Job Retry / Cancel
        public static readonly RoutedEvent DeviceJobRetryEvent = EventManager.RegisterRoutedEvent(
        "DeviceJobRetry", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));

        public event RoutedEventHandler DeviceJobRetry
        {
            add { AddHandler(DeviceJobRetryEvent, value); }
            remove { RemoveHandler(DeviceJobRetryEvent, value); }
        }

        public static readonly RoutedEvent DeviceJobCancelEvent = EventManager.RegisterRoutedEvent(
        "DeviceJobCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceListBox));

        public event RoutedEventHandler DeviceJobCancel
        {
            add { AddHandler(DeviceJobCancelEvent, value); }
            remove { RemoveHandler(DeviceJobCancelEvent, value); }
        }


        /// <summary>
        /// Retry and Abort share one pattern: the Device from the button's DataContext becomes the
        /// event source, so handlers read it from e.Source, and nothing is raised when the
        /// DataContext is not a Device.
        /// </summary>
        private void btn_Retry_Click(object sender, RoutedEventArgs e)
        {
            Device device = ((FrameworkElement)sender).DataContext as Device;
            if (device != null)
                this.RaiseEvent(new RoutedEventArgs(DeviceListBox.DeviceJobRetryEvent, device));
        }
        private void btn_Abort_Click(object sender, RoutedEventArgs e)
        {
            Device device = ((FrameworkElement)sender).DataContext as Device;
            if (device != null)
                this.RaiseEvent(new RoutedEventArgs(DeviceListBox.DeviceJobCancelEvent, device));
        }
        #endregion
        #region Menu Item
        private void DeviceMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu ctMenu = sender as ContextMenu;
            if (ctMenu == null)
                return;

            // foreach casts every menu entry to MenuItem, so the context menu must hold only
            // MenuItem entries.
            foreach (MenuItem item in ctMenu.Items)
            {
                // Rename is hidden first and shown only when exactly one Device has IsSelected
                // set, the ListBox has a selected Device and that Device allows renaming; for
                // example, two flagged devices keep it collapsed even if one is selected in the
                // ListBox.
                if (item.Name == "MenuItem_Rename")
                {
                    item.Visibility = Visibility.Collapsed;
                    if (1 == SelectedItems.Count())
                    {
                        var device = SelectedItem;
                        if (device != null && device.CapableOfRename)
                            item.Visibility = Visibility.Visible;
                    }
                }

            }
        }
        #endregion
        #endregion
        #endregion
    }
}
