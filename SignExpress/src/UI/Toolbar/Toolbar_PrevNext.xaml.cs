namespace SignExpress.UI.Toolbar
{
    /// <summary>
    /// Toolbar of the template selector: back to the page it was entered from, on to the editor
    /// with the chosen template. Information shows what is being added.
    /// </summary>
    public partial class Toolbar_PrevNext : ToolbarBase, IToolbar
    {
        public Toolbar_PrevNext()
        {
            InitializeComponent();
        }

        public string PrevText
        {
            get { return ManagerService.LangManager.Text("Button.Back", true); }
        }

        public string NextText
        {
            get { return ManagerService.LangManager.Text("Button.Next", true); }
        }

        public void CultureChanged()
        {
            OnPropertyChanged("PrevText");
            OnPropertyChanged("NextText");
        }
    }
}
