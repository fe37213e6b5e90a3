/*
 * Hosts one of three detail views (none, text, playloop) and switches between them according to
 * the type of the selected element. The constructor fills the view list once and makes the control
 * its own DataContext, so the XAML binds to CurrentPageViewModel and PanelTitle on this instance.
 * ChangeContent maps an element ID to a view type, swaps the current view only when the type
 * differs, and then asks that view to refresh. On every swap the current view's TitleChanged event
 * is re-subscribed and passed on as a PanelTitle change, so a culture switch inside a detail view
 * updates the panel header.
 */
namespace SignExpress.UI.Utility.OptionPanel
{
  using System.ComponentModel;
  using System.Linq;
  using ZennoLix.Sign.Utility;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using ZennoLix.Sign.Model;

  public partial class OptionPanel : UserControl, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public OptionPanel()
    {
      InitializeComponent();
      PageViewModels.Add(new OptionPanel_Detail_None());
      PageViewModels.Add(new OptionPanel_Detail_Text());
      PageViewModels.Add(new OptionPanel_Detail_Playloop());
      
      // set current page value
      this.CurrentPageViewModel = PageViewModels[0];
      // XAML bindings resolve against this control's own properties, such as CurrentPageViewModel
      // and PanelTitle.
      this.DataContext = this;
    }

    public void CultureChanged()
    {
      // Only the view currently shown is told about the culture change; the hidden views in
      // PageViewModels are not notified.
      this.CurrentPageViewModel.CultureChanged();
    }

    public IOptionPanel_Detail CurrentPageViewModel
    {
      get { return _currentPageViewModel; }
      set
      {
        // Unhooking the old view before hooking the new one keeps one TitleChanged handler
        // attached, so a hidden view can no longer raise PanelTitle.
        if (_currentPageViewModel != value)
        {
          if (_currentPageViewModel != null) {
            _currentPageViewModel.TitleChanged -= OptionPanelDetail_TitleChanged;
          }
          
          _currentPageViewModel = value;
          _currentPageViewModel.TitleChanged += OptionPanelDetail_TitleChanged;
          OnPropertyChanged("CurrentPageViewModel");
          // The title comes from the current view, so it must be re-read whenever the view
          // changes.
          OnPropertyChanged("PanelTitle");
        }
      }
    }

    public List<IOptionPanel_Detail> PageViewModels
    {
      get
      {
        if (_pageViewModels == null)
          _pageViewModels = new List<IOptionPanel_Detail>();

        return _pageViewModels;
      }
    }

    public string PanelTitle
    {
      get {
        if (CurrentPageViewModel != null) {
          return CurrentPageViewModel.Title;
        }
        return string.Empty;
      }
    }

    public void ChangeContent(string strID)
    {
      System.Type optionDetailIndex = typeof(OptionPanel_Detail_None);
      switch (ManagerService.TemplateManager.GetElementType(strID))
      {
      case ELEMENT_TYPE.Text: optionDetailIndex = typeof(OptionPanel_Detail_Text); break;
      case ELEMENT_TYPE.Playloop: optionDetailIndex = typeof(OptionPanel_Detail_Playloop); break;
      // Background music has no options of its own and falls through to the empty view.
      case ELEMENT_TYPE.BackgroundMusic:
      default: optionDetailIndex = typeof(OptionPanel_Detail_None); break;
      }
      
      // The instance stored in PageViewModels is reused rather than created again; for example,
      // selecting two text elements in a row keeps the same Text view and only calls
      // UpdateContent.
      if (CurrentPageViewModel==null || CurrentPageViewModel.GetType() != optionDetailIndex) {
        CurrentPageViewModel = PageViewModels.FirstOrDefault(vm=>vm.GetType()==optionDetailIndex);
      }
      CurrentPageViewModel.UpdateContent();
    }

    private void OptionPanelDetail_TitleChanged(object sender, System.EventArgs e)
    {
      OnPropertyChanged("PanelTitle");
    }

    protected void OnPropertyChanged(string name)
    {
      var handler = this.PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(name));
    }

    private IOptionPanel_Detail _currentPageViewModel;
    private List<IOptionPanel_Detail> _pageViewModels;
  }
}
