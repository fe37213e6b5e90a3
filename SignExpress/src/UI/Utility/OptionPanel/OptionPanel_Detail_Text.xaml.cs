namespace SignExpress.UI.Utility.OptionPanel
{
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using ZennoLix.Sign.Model;
  using SignExpress.UI.Utility.Adapter;

  /// <summary>
  /// Option page of a text element: font, size and colour of the element's text group. Each
  /// change is written to TemplateManager at once; Reset drops the group's own style so the
  /// template's style applies again.
  /// </summary>
  public partial class OptionPanel_Detail_Text : UserControl, IOptionPanel_Detail, INotifyPropertyChanged
  {
    private static FontInfoViewModel s_fonts;
    private WrapTextStyle _style;
    private TextStyle _textStyle;
    private string _groupName = string.Empty;

    public OptionPanel_Detail_Text()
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
    /// The installed fonts, listed once for all text pages.
    /// </summary>
    public FontInfoViewModel Fonts
    {
      get
      {
        if (s_fonts == null)
          s_fonts = new FontInfoViewModel();
        return s_fonts;
      }
    }

    /// <summary>
    /// The edited style (a WrapTextStyle); null when the element has none.
    /// </summary>
    public object TextStyleInfo
    {
      get { return _style; }
    }

    public bool HasStyle
    {
      get { return _style != null; }
    }

    public bool IsCustomized
    {
      get { return !string.IsNullOrEmpty(_groupName) && ManagerService.TemplateManager.IsCustomizeTextStyleExist(_groupName); }
    }

    string IOptionPanel_Detail.Title
    {
      get { return ManagerService.LangManager.Text("Header.OptionPanelText.Title", true); }
    }

    /// <summary>
    /// Reads the style of the text group the edited element belongs to.
    /// </summary>
    void IOptionPanel_Detail.UpdateContent()
    {
      if (_style != null)
        _style.PropertyChanged -= Style_PropertyChanged;
      _style = null;
      _textStyle = null;

      string id = ManagerService.EditInfoManager.CurrEditElementID;
      _groupName = string.IsNullOrEmpty(id) ? string.Empty : ManagerService.TemplateManager.GetGroupName(id);
      TextStyle style;
      if (!string.IsNullOrEmpty(_groupName) && ManagerService.TemplateManager.GetTextStyle(out style, _groupName) && style != null)
      {
        _textStyle = style;
        _style = new WrapTextStyle(style);
        _style.PropertyChanged += Style_PropertyChanged;
      }
      OnPropertyChanged("TextStyleInfo");
      OnPropertyChanged("HasStyle");
      OnPropertyChanged("IsCustomized");
    }

    public void CultureChanged()
    {
      if (TitleChanged != null)
        TitleChanged(this, new EventArgs());
    }

    private void Style_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      ManagerService.TemplateManager.SetTextStyle(_groupName, _textStyle);
      OnPropertyChanged("IsCustomized");
    }

    private void btnReset_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty(_groupName))
        return;
      ManagerService.TemplateManager.ClearCustomizeTextStyle(_groupName);
      ((IOptionPanel_Detail)this).UpdateContent();
    }
  }
}
