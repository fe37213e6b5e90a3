using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib.CloudServer;

namespace SignExpress.UI.Toolbar
{
    /// <summary>
    /// Toolbar of the presentation editor and the schedule page: back to the main page, switch
    /// between editor and schedule, discard the edits, and export the playlist to a USB folder,
    /// to its LAN players or to one of the configured cloud servers.
    /// </summary>
    public partial class Toolbar_Editor : ToolbarBase, IToolbar
    {
        public Toolbar_Editor()
        {
            InitializeComponent();
        }

        public string HomeText { get { return ManagerService.LangManager.Text("Header.Playlist", true); } }
        public string EditorText { get { return ManagerService.LangManager.Text("Header.Presentation", true); } }
        public string ScheduleText { get { return ManagerService.LangManager.Text("Header.Schedule.Title", true); } }
        public string DiscardText { get { return ManagerService.LangManager.Text("Button.Discard", true); } }
        public string ExportText { get { return ManagerService.LangManager.Text("Button.Export", true); } }

        public void CultureChanged()
        {
            OnPropertyChanged("HomeText");
            OnPropertyChanged("EditorText");
            OnPropertyChanged("ScheduleText");
            OnPropertyChanged("DiscardText");
            OnPropertyChanged("ExportText");
        }

        /// <summary>
        /// The export targets are listed when the button is pressed, so cloud servers added in
        /// the meantime show up; each entry runs the Export command with its mode.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            mnuExport.Items.Clear();
            mnuExport.Items.Add(_create_export_item("USB", new ExportCommandParams() { mode = ExportMode.USB }));
            mnuExport.Items.Add(_create_export_item("LAN", new ExportCommandParams() { mode = ExportMode.Player }));

            if (ManagerService.Settings.SupportFeature.CloudServer != ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.NotAvailable)
            {
                var servers = ManagerService.CloudServerManager.AllCloudServerProperty;
                if (servers != null && servers.Any())
                {
                    mnuExport.Items.Add(new Separator());
                    foreach (ICloudServerProperty server in servers)
                    {
                        mnuExport.Items.Add(_create_export_item(server.Name, new ExportCommandParams() { mode = ExportMode.CloudServer, parameters = server.Uuid }));
                    }
                }
            }

            mnuExport.PlacementTarget = btnExport;
            mnuExport.Placement = PlacementMode.Bottom;
            mnuExport.IsOpen = true;
        }

        private MenuItem _create_export_item(string header, ExportCommandParams param)
        {
            return new MenuItem()
            {
                Header = header,
                Command = Commands.Export,
                CommandParameter = param
            };
        }
    }
}
