/*
 * Shows each locally installed widget as a tickable entry and reports the caller's choice once the
 * modal window closes. OK sets DialogResult to true. Cancel sets it to false. Select Other sets it
 * to false and also sets IsSelectOther, so the caller reads FileNames or IsSelectOther afterwards.
 */
using ZennoLix.Sign.Utility;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
    /// <summary>
    /// WidgetSelectDialog.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetSelectDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }



        private string _title = string.Empty;
        private ObservableCollection<WidgetSelectionInfo> _selectionInfos = new ObservableCollection<WidgetSelectionInfo>();

        /// <summary>
        /// Builds one entry per local module in module order, passing the base directory and that
        /// module's branches to each entry.
        /// </summary>
        public WidgetSelectDialog(string productName, string baseDir, LocalWidgetXmlEntity widgetEntity)
        {
            InitializeComponent();
            this.TitleText = productName + " Widget Selector";

            foreach (LocalWidgetModule module in widgetEntity.Widgets)
            {
                WidgetSelectionInfo info = new WidgetSelectionInfo(module.Id, module.DisplayName, baseDir, module.Branches);
                this._selectionInfos.Add(info);
            }

            // Set after the list is filled, so the first binding pass already sees every entry.
            this.DataContext = this;
        }

        public string TitleText
        {
            get { return this._title; }
            private set
            {
                this._title = value;
                this.OnPropertyChanged("TitleText");
            }
        }

        public ObservableCollection<WidgetSelectionInfo> SelectionInfos
        {
            get { return this._selectionInfos; }
        }

        /// <summary>
        /// Paths of the ticked entries in list order; an empty array when nothing is ticked.
        /// </summary>
        public string[] FileNames
        {
            get
            {
                return this._selectionInfos
                    .Where(info => info.Selected)
                    .Select(info => info.FilePath)
                    .ToArray();
            }
        }

        /// <summary>
        /// Separates "select other" from a plain cancel, since both leave DialogResult false.
        /// </summary>
        public bool IsSelectOther { get; private set; }

        public static WidgetSelectDialog Create(string productName, string baseDir, LocalWidgetXmlEntity widgetEntity)
        {
            return new WidgetSelectDialog(productName, baseDir, widgetEntity);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = UIHelper.DecideDlgLeft(ActualWidth);
            Top = UIHelper.DecideDlgTop(ActualHeight);
        }

        /// <summary>
        /// Only the vertical position follows size changes; the horizontal position from load is
        /// kept.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Top = UIHelper.DecideDlgTop(ActualHeight);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, so no Close call
            // is needed here.
            this.DialogResult = true;
        }

        private void btnSelectOther_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.IsSelectOther = true;
            this.Close();
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
