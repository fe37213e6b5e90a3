namespace SignExpress.UI.Utility.OptionPanel
{
  using System;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using Microsoft.Win32;
  using SignExpress.UI.Utility.Adapter;

  /// <summary>
  /// Option page of a playloop element: the items the zone plays in turn. Items are added from
  /// files, removed, reordered by dragging, given their settings, and the single selected item
  /// is the one the zone previews.
  /// </summary>
  public partial class OptionPanel_Detail_Playloop : UserControl, IOptionPanel_Detail, INotifyPropertyChanged
  {
    private WrapPlayloop _playloop;

    public OptionPanel_Detail_Playloop()
    {
      InitializeComponent();
    }

    public event EventHandler TitleChanged;
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The playloop of the edited element, which the editor page keeps as its meta data.
    /// </summary>
    public WrapPlayloop Playloop
    {
      get { return _playloop; }
    }

    public bool HasPlayloop
    {
      get { return _playloop != null; }
    }

    string IOptionPanel_Detail.Title
    {
      get { return ManagerService.LangManager.Text("Header.OptionPanelPlayloop.Title", true); }
    }

    void IOptionPanel_Detail.UpdateContent()
    {
      _playloop = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
      OnPropertyChanged("Playloop");
      OnPropertyChanged("HasPlayloop");
    }

    public void CultureChanged()
    {
      if (TitleChanged != null)
        TitleChanged(this, new EventArgs());
    }

    private void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      if (_playloop == null)
        return;
      var dlg = new OpenFileDialog()
      {
        Multiselect = true,
        Filter = "Media Files|" + WrapPlayitem.GetOpenFileFilter(_playloop.SupportFileExtension)
      };
      if (true == dlg.ShowDialog(Application.Current.MainWindow))
      {
        _playloop.AppendFiles(dlg.FileNames);
      }
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
      if (_playloop == null)
        return;
      _playloop.RemoveItems(_playloop.SelectedItems);
    }

    private void btnSetting_Click(object sender, RoutedEventArgs e)
    {
      if (_playloop == null || !_playloop.SelectedItems.Any())
        return;
      _playloop.EditPlayitemSetting(_playloop.SelectedItems);
    }

    private void btnOpen_Click(object sender, RoutedEventArgs e)
    {
      _open_selected();
    }

    private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      _open_selected();
    }

    private void _open_selected()
    {
      if (_playloop == null)
        return;
      var item = _playloop.SelectedItems.FirstOrDefault();
      if (item != null && item.CanOpenedByWindowsProgram)
        item.OpenByWindowsProgram();
    }

    /// <summary>
    /// With exactly one item selected, the zone previews that item.
    /// </summary>
    private void lbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_playloop == null || lbItems.SelectedItems.Count != 1)
        return;
      int index = _playloop.Items.IndexOf(lbItems.SelectedItem as WrapPlayitem);
      if (index >= 0 && index != ManagerService.TemplateManager.GetCurrPreviewIndex(_playloop.PlayloopID))
        ManagerService.TemplateManager.SetCurrPreviewIndex(_playloop.PlayloopID, index);
    }
  }
}
