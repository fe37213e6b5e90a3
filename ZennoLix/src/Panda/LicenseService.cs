/*
 * Gates startup on a stored license. Verify reads a COA from license.xml in the given data folder.
 * When that file is absent or unreadable, it loops through an input dialog, a format and checksum
 * test on the entered COA, and a background worker that writes the COA back to the file. While the
 * worker runs, a connecting dialog blocks the calling thread; the worker's completed event closes
 * it, and the next loop pass rereads the file and succeeds. m_Coa carries the key between the
 * dialogs, the checks and the worker, and m_ConnectingDialog is shared between the blocking show
 * and the completion handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;

namespace ZennoLix.Panda
{
    public class LicenseService
    {
        /// <summary>
        /// Loop state that picks which variant of the input dialog is shown next; Missing selects
        /// the plain prompt.
        /// </summary>
        private enum Result
        {
            Missing,
            ServerUnavailable,
            InvalidCoa,
            CoaRegisted,
            Verified
        }

        private System.Type m_DialogClass;
        private FileInfo m_LicenseFile;
        private Uri m_Server;
        private BackgroundWorker m_Worker;
        private ILicenseDialog m_ConnectingDialog;
        /// <summary>
        /// Maps each COA character to a value from -1 to 31; the checksum in Verify XORs only the
        /// positive values, so '-' and '0' never change it.
        /// </summary>
        private Dictionary<char, int> m_CoaCharMap = new Dictionary<char, int>();
        private string m_Coa;
        private string m_ProductCode;

        /// <summary>
        /// The dialog type must implement ILicenseDialog and be creatable by
        /// Activator.CreateInstance with no arguments, or every dialog display fails; the license
        /// file is always license.xml inside allUserDataFolder.
        /// </summary>
        public LicenseService(Type dialogClass, string productCode, Uri server, DirectoryInfo allUserDataFolder)
        {
            m_DialogClass = dialogClass;
            m_Worker = new BackgroundWorker();
            m_Worker.DoWork += _backgroundworker_dowork;
            m_Worker.RunWorkerCompleted += _backgroundworker_completed;

            m_ProductCode = productCode;
            m_Server = server;
            m_LicenseFile = new FileInfo(Path.Combine(allUserDataFolder.FullName, "license.xml"));

            // '-' gets -1 so the hyphens inserted during reformatting are skipped by the
            // positive-value test.
            m_CoaCharMap.Add('-', -1);
            m_CoaCharMap.Add('0', 0);
            m_CoaCharMap.Add('1', 1);
            m_CoaCharMap.Add('2', 2);
            m_CoaCharMap.Add('3', 3);
            m_CoaCharMap.Add('4', 4);
            m_CoaCharMap.Add('5', 5);
            m_CoaCharMap.Add('6', 6);
            m_CoaCharMap.Add('7', 7);
            m_CoaCharMap.Add('8', 8);
            m_CoaCharMap.Add('9', 9);
            m_CoaCharMap.Add('A', 10);
            m_CoaCharMap.Add('B', 11);
            m_CoaCharMap.Add('C', 12);
            m_CoaCharMap.Add('D', 13);
            m_CoaCharMap.Add('E', 14);
            m_CoaCharMap.Add('F', 15);
            m_CoaCharMap.Add('G', 16);
            m_CoaCharMap.Add('H', 17);
            m_CoaCharMap.Add('J', 18);
            m_CoaCharMap.Add('K', 19);
            m_CoaCharMap.Add('M', 20);
            m_CoaCharMap.Add('N', 21);
            m_CoaCharMap.Add('P', 22);
            m_CoaCharMap.Add('R', 23);
            m_CoaCharMap.Add('S', 24);
            m_CoaCharMap.Add('T', 25);
            m_CoaCharMap.Add('U', 26);
            m_CoaCharMap.Add('V', 27);
            m_CoaCharMap.Add('W', 28);
            m_CoaCharMap.Add('X', 29);
            m_CoaCharMap.Add('Y', 30);
            m_CoaCharMap.Add('Z', 31);

            m_CoaCharMap.Add('I', 1);
            m_CoaCharMap.Add('L', 1);
            m_CoaCharMap.Add('O', 0);
            m_CoaCharMap.Add('Q', 0);
        }

        /// <summary>
        /// Verify if current device is licensed by specified product.
        /// </summary>
        /// <returns>
        /// True if current device is licensed by the product, otherwise false.
        /// </returns>
        public bool Verify()
        {
            // A null server turns licensing off and counts as verified.
            if(m_Server == null)
                return true;

            var state = Result.Missing;

            // The loop is left only through the break after a successful read, so every path that
            // returns gives true; cancelling the dialog, or a worker still busy after the
            // connecting dialog, ends the process with exit code 1 instead.
            while (state != Result.Verified)
            {
                var showDialog = false;
                // FileInfo caches Exists, so Refresh is needed for the pass after the worker has
                // written the file to see it.
                m_LicenseFile.Refresh();
                if (m_LicenseFile.Exists)
                {
                    // A file that exists but does not deserialize to LicenseXml yields null and
                    // sends the user back to the dialog with the current state.
                    var licenseXml = ZennoLix.Utility.Xml.DeserializeToObject(typeof(LicenseXml), m_LicenseFile) as LicenseXml;
                    if (licenseXml == null)
                    {
                        // Only happens when user broke the license file.
                        showDialog = true;
                    }
                    else
                    {
                        m_Coa = licenseXml.Coa;
                        state = Result.Verified;
                        // Go out of loop
                        break;
                    }
                }
                else
                {
                    showDialog = true;
                }

                if (showDialog)
                {
                    // Display input dialog and wait user to input.
                    if (!_show_input_dialog(state))
                        // Terminate because user cancel the input dialog.
                        Environment.Exit(1);

                    // Hyphens are stripped first, so any grouping is accepted; the 16 remaining
                    // characters must be digits or letters other than I, L, O and Q, in either
                    // case.
                    var regexCoa = new Regex(@"^[0-9a-hjkmnpr-zA-HJKMNPR-Z]{16}$", RegexOptions.CultureInvariant);
                    if (!regexCoa.IsMatch(m_Coa.Replace("-", "")))
                    {
                        state = Result.InvalidCoa;
                        continue;
                    }
                    // Re-format COA.
                    m_Coa = m_Coa.ToUpperInvariant();
                    m_Coa = m_Coa.Replace("-", "");
                    // Inserting at 12, then 8, then 4 works from the end so earlier positions stay
                    // put: "abcd2345efgh6789" is uppercased to "ABCD2345EFGH6789" and becomes
                    // "ABCD-2345-EFGH-6789".
                    m_Coa = m_Coa.Insert(12, "-");
                    m_Coa = m_Coa.Insert(8, "-");
                    m_Coa = m_Coa.Insert(4, "-");
                    // The XOR of all positive character values must be 0. For
                    // "2345-2345-0000-0000", 2^3^4^5 appears twice and cancels to 0, so it passes;
                    // changing any one character to a different value leaves a nonzero sum and
                    // reopens the dialog with the invalid-COA message.
                    var sum = 0;
                    foreach (var c in m_Coa)
                    {
                        if (m_CoaCharMap.ContainsKey(c) && m_CoaCharMap[c] > 0)
                            sum = sum ^ m_CoaCharMap[c];
                    }

                    if (sum != 0)
                    {
                        state = Result.InvalidCoa;
                        continue;
                    }
                }

                // This is reached only with a COA that passed both checks; the worker writes it to
                // the license file on another thread while this thread blocks in the connecting
                // dialog.
                m_Worker.RunWorkerAsync();

                _show_connecting_dialog();

                // If the connecting dialog returned before the worker finished, the process exits
                // rather than starting another pass while the write is still running.
                if (m_Worker.IsBusy)
                    Environment.Exit(1);
            }
            return (state == Result.Verified);
        }

        /// <summary>
        /// Shows a fresh input dialog prefilled with the current COA and picks the prompt variant
        /// from state. On confirm, m_Coa takes the entered text; on cancel, it becomes empty and
        /// false is returned so Verify exits.
        /// </summary>
        private bool _show_input_dialog(Result state)
        {
            var dialog = Activator.CreateInstance(m_DialogClass) as ILicenseDialog;
            // A type that does not implement ILicenseDialog yields null from the as-cast and is
            // reported here.
            if (dialog == null)
                throw new ArgumentException(GetType().ToString() + ": Cannot create ILicenseDialog");
            dialog.Coa = m_Coa;
            var ret = false;
            switch (state)
            {
                case Result.ServerUnavailable:
                    ret = dialog.ShowEnterCoaWithServerError();
                    break;
                case Result.InvalidCoa:
                    ret = dialog.ShowEnterCoaWithCoaInvalidError();
                    break;
                case Result.CoaRegisted:
                    ret = dialog.ShowEnterCoaWithCoaRegisteredError();
                    break;
                default:
                    ret = dialog.ShowEnterCoa();
                    break;
            }
            m_Coa = ret ? dialog.Coa : string.Empty;
            return ret;
        }

        /// <summary>
        /// Blocks in ShowConnecting until _close_connecting_dialog calls Close from the worker's
        /// completed event; afterwards, a worker that is still busy ends the process.
        /// </summary>
        private void _show_connecting_dialog()
        {
            m_ConnectingDialog = Activator.CreateInstance(m_DialogClass) as ILicenseDialog;
            if (m_ConnectingDialog == null)
                throw new ArgumentException(GetType().ToString() + ": Cannot create ILicenseDialog");
            // Show Connecting message.
            m_ConnectingDialog.ShowConnecting();
            if (m_Worker.IsBusy)
                Environment.Exit(1);
        }

        private void _close_connecting_dialog()
        {
            if (m_ConnectingDialog != null)
            {
                // Calling Close will cause ShowConnecting unblocked.
                m_ConnectingDialog.Close();
                // Clearing the field after Close makes a second call do nothing.
                m_ConnectingDialog = null;
            }
        }

        /// <summary>
        /// Runs on the worker thread and serializes the current COA as LicenseXml into license.xml
        /// under the LicenseRequestXml namespace, creating the data folder first if needed. If this
        /// throws, the completed event still fires, so the connecting dialog closes and Verify
        /// starts another pass.
        /// </summary>
        private void _backgroundworker_dowork(object sender, DoWorkEventArgs e)
        {
            // Write data to license file
            var licenseXml = new LicenseXml();
            licenseXml.Coa = m_Coa; 
      
            if (!m_LicenseFile.Directory.Exists)
                m_LicenseFile.Directory.Create();
            ZennoLix.Utility.Xml.SerializeToXml(licenseXml, m_LicenseFile.FullName, LicenseRequestXml.Namespace);
        }

        private void _backgroundworker_completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork finishes, whether it succeeded or not, and unblocks the connecting
            // dialog.
            _close_connecting_dialog();
        }
    }
}
