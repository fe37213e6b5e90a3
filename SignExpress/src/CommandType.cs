/*
 * Identifiers of the commands that pages receive through Execute and CanExecute, covering
 * language, navigation, export, sync, playlist and server actions; Unknown is zero, so
 * default(CommandType) is Unknown.
 */
using System.Windows;
using System.Windows.Threading;

namespace SignExpress
{
    public enum CommandType
    {
        Unknown = 0,
        ChangeLang,
        Discrad,
        Export,
        GoToPage,
        GoToPrevPage,
        GoToNextPage,
        SetConfig,
        ShowHideProgressBar,
        RetryExport,
        ViewPlayerStatus,
        UploadToGoogleServer,
        Syncronize,
        CancelSyncronize,
        UploadToCloudServer,
        DeletePlaylist,
        DuplicatePlaylist,
        ConfigCloudServer,
    }
}
