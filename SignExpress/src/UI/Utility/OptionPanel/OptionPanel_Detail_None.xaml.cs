/*
 * Empty detail view shown when the selected element has no options: its title is a localized
 * header string, and on a culture change it raises TitleChanged so the host panel reads the title
 * again.
 */
namespace SignExpress.UI.Utility.OptionPanel
{
  using System.Windows.Controls;

  /// <summary>
  /// OptionPanel_Detail_None.xaml 的互動邏輯
  /// </summary>
  public partial class OptionPanel_Detail_None : UserControl, IOptionPanel_Detail
  {
    public OptionPanel_Detail_None()
    {
      InitializeComponent();
    }

    string IOptionPanel_Detail.Title
    {
      // The text is looked up on every read, so raising TitleChanged is enough to show the new
      // language.
      get { return ManagerService.LangManager.Text("Header.OptionPanelNone.Title", true); ; }
    }

    void IOptionPanel_Detail.UpdateContent()
    {
      // here is nothing need to do
    }

    public event System.EventHandler TitleChanged;
    public void CultureChanged()
    {
      if (TitleChanged != null)
        TitleChanged(this, new System.EventArgs());
    }
  }
}
