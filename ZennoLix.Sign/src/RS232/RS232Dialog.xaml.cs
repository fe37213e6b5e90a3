/*
 * Window for choosing, saving under a new name, deleting or turning off the RS-232 protocol of the
 * current playlist, with protocol data changed only through the view model that also serves as the
 * XAML data context. The select and save-as buttons validate the commands first and leave the
 * window open when validation fails. Select, save-as and disable then mark or clear the protocol
 * on the current playlist and close with DialogResult true. Delete only confirms and removes,
 * leaving the window open.
 */
namespace ZennoLix.Sign.RS232
{
    #region using

    using ZennoLix.Localization;
    using ZennoLix.Sign.Manager;
    using ZennoLix.Sign.Model;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    #endregion using

    public partial class RS232Dialog : Window
    {
        private System.Guid _bindID = System.Guid.Empty;
        private RS232BindType _bindType;
        private string _bindName = string.Empty;
        private RS232ViewModel _rs232ViewModel;

        /// <summary>新增的時候使用此建構子
        /// </summary>
        public RS232Dialog(String lastProtocolName, Guid bindID, RS232BindType bindType, String bindName)
        {
            InitializeComponent();

            if (_rs232ViewModel == null)
            {
                _rs232ViewModel = new RS232ViewModel(lastProtocolName);
            }
            this.DataContext = _rs232ViewModel;

            // The bind ID and type are used only when saving; disabling passes the playlist ID
            // instead.
            _bindID = bindID;
            _bindType = bindType;
            this._bindName = bindName;
        }
        #region
        /// <summary>
        /// Passed as the duplicate-check callback of the name query dialog; the comparison is
        /// current-culture and case-sensitive, so "Lobby" and "lobby" count as different names.
        /// </summary>
        private Boolean _isNameDuplicate(String name)
        {
            var find = from i in _rs232ViewModel.ProtocolNameSet where i.Equals(name, System.StringComparison.CurrentCulture) select i;
            if (find.FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }
        #endregion

        // ASCII / HEX: the setter clears the commands only when the format really changes.
        private void radioBtn_ascii_Checked(Object sender, RoutedEventArgs e)
        {
            _rs232ViewModel.DataFormat = RS232_DataFormat.ASCII;
        }

        private void radioBtn_hex_Checked(Object sender, RoutedEventArgs e)
        {
            _rs232ViewModel.DataFormat = RS232_DataFormat.Binary;
        }

        // 移除通訊協定
        private void btnDel_Click(Object sender, RoutedEventArgs e)
        {
            // The localized text is a format string whose placeholder receives the view model's
            // display name; nothing is removed unless the user picks OK.
            if (System.Windows.MessageBox.Show(String.Format(LangManager.GetInstance().Text("Text.RS232.RemoveRequest", true), _rs232ViewModel.DisplayName), null, System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
            {
                _rs232ViewModel.DeleteProtocol();
            }
        }

        // 選取通訊協定 (Select)
        private void btnSelect_Click(Object sender, RoutedEventArgs e)
        {
            if (!_rs232ViewModel.CheckCmdValid())
            {
                return;
            }

            Playlist playlist = EditInfoManager.GetInstance().CurrentPlaylist;
            // Without a current playlist nothing is saved, yet the dialog still closes with
            // DialogResult true.
            if (null != playlist)
            {
                // 儲存設定
                _rs232ViewModel.SaveProtocol(_bindID, _bindType);

                // 更改此知單的 RS232 啟用狀態
                playlist.IsRS232Enable = true;

                // 紀錄選用通訊協定名稱
                playlist.SelectedRS232ProtcolName = _rs232ViewModel.DisplayName;
            }

            // The disable button returns the same DialogResult, so the caller cannot tell select
            // from disable by this value alone.
            this.DialogResult = true;
        }

        // 更名儲存通訊協定 (Save and select)
        private void btnSelectSave_Click(Object sender, RoutedEventArgs e)
        {
            if (!_rs232ViewModel.CheckCmdValid())
            {
                return;
            }

            // The query dialog receives _isNameDuplicate as its duplicate check over the view
            // model's protocol names.
            RS232ProtocolNameQueryDialog dlg = new RS232ProtocolNameQueryDialog(new RS232ProtocolNameQueryViewModel.CheckNameDuplicateCallback(_isNameDuplicate));
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            // Cancelling the name query returns to this dialog without saving anything.
            if (false == dlg.ShowDialog())
            {
                return;
            }

            Playlist playlist = EditInfoManager.GetInstance().CurrentPlaylist;
            if (null != playlist)
            {
                // 儲存設定
                _rs232ViewModel.SaveProtocol(dlg.ProtocolName, _bindID, _bindType);

                // 更改此知單的 RS232 啟用狀態
                playlist.IsRS232Enable = true;

                // 紀錄選用通訊協定名稱
                playlist.SelectedRS232ProtcolName = _rs232ViewModel.DisplayName;
            }

            this.DialogResult = true;
        }

        // 停用此知單通訊協定
        private void btnDisable_Click(Object sender, RoutedEventArgs e)
        {
            Playlist playlist = EditInfoManager.GetInstance().CurrentPlaylist;
            if (null != playlist)
            {
                playlist.IsRS232Enable = false;
                playlist.SelectedRS232ProtcolName = null;

                // The playlist flag and name are cleared first, then the view model is told to
                // disable the protocol for this playlist's ID.
                _rs232ViewModel.DisableProtocol (playlist.ID);
            }

            this.DialogResult = true;
        }
    }
}
