namespace SignExpress.UI.Toolbar
{
    /// <summary>
    /// Toolbar of the main page. The page carries its own actions, so this toolbar only shows
    /// Information; MainWindow creates it hidden.
    /// </summary>
    public partial class Toolbar_System : ToolbarBase, IToolbar
    {
        public Toolbar_System()
        {
            InitializeComponent();
        }

        public void CultureChanged()
        {
            OnPropertyChanged("Information");
        }
    }
}
