using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.ItemEditor
{
    /// <summary>
    /// Editor shown over a ticker zone: the rendered text as a picture, a button to pick another
    /// text file, and a double click that opens the ticker settings.
    /// </summary>
    public partial class TickerEditor : UserControl, IItemEditor, INotifyPropertyChanged
    {
        private Uri _thumbnailFilePath;

        public TickerEditor()
        {
            InitializeComponent();
        }

        public event EventHandler<ItemEditorEventArgs> EditorEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The picture of the ticker text.
        /// </summary>
        public Uri ThumbnailFilePath
        {
            get { return _thumbnailFilePath; }
            set
            {
                _thumbnailFilePath = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ThumbnailFilePath"));
                    PropertyChanged(this, new PropertyChangedEventArgs("PreviewImage"));
                }
            }
        }

        public ImageSource PreviewImage
        {
            get { return _thumbnailFilePath == null ? null : CommonAPIs.GetBitmapImage(_thumbnailFilePath); }
        }

        private void _send_event(ItemEditorEvent etype)
        {
            if (EditorEvent != null)
            {
                EditorEvent(this, new ItemEditorEventArgs { EventType = etype });
            }
        }

        private void btnSelectFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _send_event(ItemEditorEvent.SelectFile);
        }

        private void This_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _send_event(ItemEditorEvent.DoubleClick);
        }

        private void This_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled here so the click does not also start a drag in the page below.
            e.Handled = true;
        }
    }
}
