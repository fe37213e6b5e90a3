/*
 * Drives a PowerPoint instance through COM automation to export a presentation either as one image
 * per slide or as a single video, returning file URIs with their durations in seconds.
 * IsPowerpointInstalled lazily starts a shared Application object that every later export reuses,
 * and the private export routines throw PowerpointIsNotInstalledException when that check fails.
 * Both routines write into an output folder and regenerate only when the folder was just created,
 * expected files are missing, or the presentation was modified after the folder. Image export
 * first raises PowerPoint's bitmap export resolution in the current user's registry. The instance
 * and all settings are static, so every caller shares them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;

using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

using Microsoft.Office.Interop.PowerPoint;
using System.Drawing.Imaging;
using Microsoft.Win32;

namespace ZennoLix.Sign.Translator.Item
{
    /// <summary>
    /// Thrown by both export routines when the PowerPoint availability check returns false.
    /// </summary>
    internal class PowerpointIsNotInstalledException : Exception
    {
        public PowerpointIsNotInstalledException()
            : base()
        { }
        public PowerpointIsNotInstalledException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// Describes one exported file: its URI, its play duration in seconds, and whether its source
    /// slide is hidden. The defaults are 7 seconds, no path, and not hidden.
    /// </summary>
    public class PPTTranslateOutput
    {
        public int Duration { set; get; }
        public Uri FilePath { set; get; }
        public bool IsHidden { set; get; }
        public PPTTranslateOutput()
        {
            Duration = 7;
            FilePath = null;
            IsHidden = false;
        }
    }
        
    public class PowerPointTranslateHelper
    {
        /// <summary>
        /// Vertical resolution passed to CreateVideo when Translate exports a video.
        /// </summary>
        public static readonly int DIMENTION_HEIGHT = 1080;
        public static readonly int ADDITINAL_LENGTH = 10;
        /// <summary>
        /// Registry value name and minimum value that _update_export_dpi writes before slides are
        /// saved as images.
        /// </summary>
        public static readonly string EXPORT_BITMAP_RESOLUTION_KEYNAME = "ExportBitmapResolution";
        public static readonly int EXPORT_BITMAP_RESOLUTION_DPI = 200;

        private enum SlideDurationType
        {
            Hide = -1,
            AdvanceOnClick = -2
        };
        public enum TranslateType
        {
            Images,
            Video
        }

        /// <summary>
        /// Computed once and cached in c_IsPowerpointInstalled. The first call creates the shared
        /// Application, adds and closes an empty presentation to prove automation works, and keeps
        /// the instance in m_PowerpointInstanse. Any exception caches false and clears the
        /// instance, so later calls never retry.
        /// </summary>
        public static bool IsPowerpointInstalled
        {
            get
            {
                if (c_IsPowerpointInstalled.HasValue == false)
                {
                    try
                    {
                        Type.GetTypeFromProgID("Powerpoint.Application");
                        m_PowerpointInstanse = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                        m_PowerpointInstanse.Presentations.Add(Microsoft.Office.Core.MsoTriState.msoFalse).Close();

                        c_IsPowerpointInstalled = true;
                    }
                    catch (Exception)
                    {
                        c_IsPowerpointInstalled = false;
                        m_PowerpointInstanse = null;
                    }
                }

                return c_IsPowerpointInstalled.Value;
            }
        }

        /// <summary>
        /// Decided from the running instance's Version string: "11.0" and unrecognised versions
        /// give false, and "12.0" through "16.0" give true. It is also false when PowerPoint is
        /// unavailable.
        /// </summary>
        public static bool IsSupportExtensionPPTX
        {
            get
            {
                if (IsPowerpointInstalled == false)
                {
                    return false;
                }

                string version = m_PowerpointInstanse.Version;

                if (version == "11.0")
                {
                    return false;
                }
                else if (version == "12.0"
                        || version == "13.0"
                        || version == "14.0"
                        || version == "15.0"
                        || version == "16.0")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Defaults to Jpeg; OutputExtensionWithoutDot accepts only Jpeg, Bmp and Png.
        /// </summary>
        public static System.Drawing.Imaging.ImageFormat OutputImageFormat
        {
            get { return c_OutputImageFormat; }
            set { c_OutputImageFormat = value; }
        }

        /// <summary>
        /// Duration in seconds for slides without timed advance, also passed to CreateVideo; it
        /// starts at 7.
        /// </summary>
        public static int DefaultSlideDuration
        {
            set { m_default_duration = value; }
            get { return m_default_duration; }
        }

        /// <summary>
        /// Maps the configured format to "jpg", "bmp" or "png"; any other format throws
        /// ArgumentException.
        /// </summary>
        private static string OutputExtensionWithoutDot
        {
            get
            {
                string format = string.Empty;

                if (c_OutputImageFormat == System.Drawing.Imaging.ImageFormat.Jpeg)
                {
                    format = "jpg";
                }
                else if (c_OutputImageFormat == System.Drawing.Imaging.ImageFormat.Bmp)
                {
                    format = "bmp";
                }
                else if (c_OutputImageFormat == System.Drawing.Imaging.ImageFormat.Png)
                {
                    format = "png";
                }
                else
                {
                    throw new ArgumentException("PowerPoint transcoder: Invalid output format \"" + c_OutputImageFormat.ToString() + "\"");
                }

                return format;
            }
        }

        /// <summary>
        /// Returns an empty read-only list when the presentation file does not exist. Images
        /// exports the visible slides. Video exports at DIMENTION_HEIGHT and yields one entry whose
        /// duration is read back from the written file, or no entry if that file is absent.
        /// </summary>
        public static ReadOnlyCollection<PPTTranslateOutput> Translate(string pptpath, string outputfolder, PowerPointTranslateHelper.TranslateType ttype)
        {
            List<PPTTranslateOutput> result = new List<PPTTranslateOutput>();
            if (File.Exists(pptpath))
            {
                switch (ttype)
                {
                    case PowerPointTranslateHelper.TranslateType.Images:
                        // showHide is passed as false, so hidden slides are left out of the
                        // result.
                        _save_ppt_to_image(pptpath, outputfolder, false, ref result);
                        return result.AsReadOnly();
                    case PowerPointTranslateHelper.TranslateType.Video:
                        {
                            string video = _output_to_video(pptpath, outputfolder, PowerPointTranslateHelper.DIMENTION_HEIGHT);
                            if (File.Exists(video))
                            {
                                PPTTranslateOutput output = new PPTTranslateOutput();
                                output.FilePath = new Uri(video);
                                output.Duration = _get_video_duration(video);
                                result.Add(output);
                            }
                        }
                        break;
                }
            }
            return result.AsReadOnly();
        }
        /// <summary>
        /// Replaces the contents of pptTranslateInfos with one entry per slide, keeping only
        /// visible slides unless showHide is set. Every slide gets a target name from
        /// _get_slide_image_filename in slide order, so hidden slides still take an index. The PNG
        /// export reruns only when the folder is new, a listed file is missing, or the presentation
        /// is newer than the folder.
        /// </summary>
        private static void _save_ppt_to_image(string pptPath, string outputFolder, bool showHide, ref List<PPTTranslateOutput> pptTranslateInfos)
        {
            if (IsPowerpointInstalled == false)
            {
                throw new PowerpointIsNotInstalledException();
            }
            if (File.Exists(pptPath) == false)
            {
                throw new FileNotFoundException();
            }

            // Set when the folder is created here, and later also when files are missing or stale;
            // whenever it ends up true, the images are regenerated.
            bool root_out_folder_does_not_exist = false;
            if (Directory.Exists(outputFolder) == false)
            {
                try
                {
                    Directory.CreateDirectory(outputFolder);
                    root_out_folder_does_not_exist = true;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // Runs before the presentation is opened, so the export resolution is already in place
            // for SaveAs.
            _update_export_dpi();
            Presentation pptinstance = null;
            try
            {
                // ppt function name : OpenPresentation(FileName, ReadOnly, Untitled, WithWindow)
                pptinstance = m_PowerpointInstanse.Presentations.Open(
                                                    pptPath,
                                                    Microsoft.Office.Core.MsoTriState.msoTrue,  // read only
                                                    Microsoft.Office.Core.MsoTriState.msoFalse, // untitled
                                                    Microsoft.Office.Core.MsoTriState.msoFalse  // with window
                                                    );
                List<PPTTranslateOutput> outputList = new List<PPTTranslateOutput>();
                int packIndex = 0;
                foreach (Slide slide in pptinstance.Slides)
                {
                    string image_path = Path.Combine(outputFolder, _get_slide_image_filename(pptPath, packIndex, System.Drawing.Imaging.ImageFormat.Png));
                    PPTTranslateOutput info = new PPTTranslateOutput();
                    {
                        info.FilePath = new Uri(image_path);
                        // Timed slides use AdvanceTime cast to int, so 2.7 seconds becomes 2; all
                        // other slides use m_default_duration.
                        info.Duration = (slide.SlideShowTransition.AdvanceOnTime == Microsoft.Office.Core.MsoTriState.msoTrue) ?
                                            ((int)slide.SlideShowTransition.AdvanceTime) :
                                                m_default_duration;
                        // Any state other than msoFalse counts as hidden.
                        info.IsHidden = (slide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoFalse);
                    }
                    outputList.Add(info);
                    packIndex++;
                }
                // This is a lazy filter, evaluated by the Any check and again by AddRange.
                IEnumerable<PPTTranslateOutput> notHiddenList =
                     !showHide ?
                            outputList.Where(info => info.IsHidden == false) :
                                        outputList;


                root_out_folder_does_not_exist |= (notHiddenList.Any(info => File.Exists(info.FilePath.LocalPath) == false));
                // A presentation saved after the folder was last written forces regeneration, for
                // example when it was edited after an earlier export.
                root_out_folder_does_not_exist |= (File.GetLastWriteTimeUtc(pptPath) > Directory.GetLastWriteTimeUtc(outputFolder));

                if (root_out_folder_does_not_exist)
                {
                    // Deleting and recreating the folder empties it, so after SaveAs it holds only
                    // the exported files.
                    if (Directory.Exists(outputFolder))
                    {
                        Directory.Delete(outputFolder, true);
                        Directory.CreateDirectory(outputFolder);
                    }

                    // Saving PPT save all *.png files in this folder, overwrite them if it is name confliction
                    pptinstance.SaveAs(outputFolder, PpSaveAsFileType.ppSaveAsPNG, Microsoft.Office.Core.MsoTriState.msoFalse);   //export file name is slideX.png
                    packIndex = 0;
                    // Exported files are renamed in creation-time order, so the nth created file
                    // takes the nth slide's name. This assumes the export writes one file per
                    // slide, in slide order.
                    foreach (string file in Directory.GetFiles(outputFolder).OrderBy(f => new FileInfo(f).CreationTime))
                    {
                        File.Move(file, outputList[packIndex].FilePath.LocalPath);
                        packIndex++;
                    }
                }
                // The caller's list is cleared and refilled, not appended to.
                pptTranslateInfos.Clear();
                pptTranslateInfos.AddRange(notHiddenList);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new FileLoadException(ex.Message);
            }
            catch
            {
                throw;
            }
            finally
            {
                // The presentation is closed on every path, but the shared Application stays open.
                if (pptinstance != null)
                    pptinstance.Close();
            }
        }
        
        /// <summary>
        /// Opens the Options key under the running PowerPoint version in HKEY_CURRENT_USER. It sets
        /// ExportBitmapResolution to 200 as a DWORD when the value is absent or lower, and leaves a
        /// higher value alone. When the key does not exist, nothing changes.
        /// </summary>
        private static void _update_export_dpi()
        {
            try
            {
                string key_name = "Software\\Microsoft\\Office\\" + m_PowerpointInstanse.Version + "\\PowerPoint\\Options";
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key_name, true))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(EXPORT_BITMAP_RESOLUTION_KEYNAME, null);
                        if (value == null || (((int)value) < EXPORT_BITMAP_RESOLUTION_DPI))
                        {
                            key.SetValue(EXPORT_BITMAP_RESOLUTION_KEYNAME, EXPORT_BITMAP_RESOLUTION_DPI, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                        key.Close();
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the path of the WMV for the given height. The video is built only when the
        /// folder was just made, the presentation is newer than the folder, or the file is missing;
        /// outputVideoExists holds the first two conditions.
        /// </summary>
        private static string _output_to_video(string pptPath, string outputFolder, int height)
        {
            bool outputVideoExists = false;
            if (IsPowerpointInstalled == false)
            {
                throw new PowerpointIsNotInstalledException();
            }
            if (File.Exists(pptPath) == false)
            {
                throw new FileNotFoundException();
            }

            if (Directory.Exists(outputFolder) == false)
            {
                try
                {
                    Directory.CreateDirectory(outputFolder);
                }
                catch
                {
                    throw;
                }
                outputVideoExists = true;
            }
            else
            {
                if (File.GetLastWriteTimeUtc(pptPath) > Directory.GetLastWriteTimeUtc(outputFolder))
                {
                    outputVideoExists = true;
                }
            }

            string vedioPath = Path.Combine(outputFolder, _get_video_filename(pptPath, height));
            if (outputVideoExists || File.Exists(vedioPath) == false)
            {
                Presentation pptinstance = null;
                try
                {
                    // ppt function name : OpenPresentation(FileName, ReadOnly, Untitled, WithWindow)
                    pptinstance = m_PowerpointInstanse.Presentations.Open(
                                                        pptPath,
                                                        Microsoft.Office.Core.MsoTriState.msoTrue,  // read only
                                                        Microsoft.Office.Core.MsoTriState.msoFalse, // untitled
                                                        Microsoft.Office.Core.MsoTriState.msoFalse  // with window
                                                        );

                    // ppt function name: PpMediaQualityPreset( 1080, 30, 85) => CreateVideo(FileName, UseTimingsAndNarrarions, DefaultSlideDuration, VertResolution, FramesPerSecond, Quality)
                    pptinstance.CreateVideo(vedioPath, true, DefaultSlideDuration, height, 30, 85);

                    // CreateVideo works in the background, so this loop polls its status every
                    // millisecond until it leaves the queued and in-progress states.
                    while (pptinstance.CreateVideoStatus == PpMediaTaskStatus.ppMediaTaskStatusQueued ||
                            pptinstance.CreateVideoStatus == PpMediaTaskStatus.ppMediaTaskStatusInProgress)
                    {
                        System.Threading.Thread.Sleep(1);
                    }

                    // Any final status other than done becomes a COMException, so it is reported
                    // through the same FileLoadException path.
                    if (pptinstance.CreateVideoStatus != PpMediaTaskStatus.ppMediaTaskStatusDone)
                    {
                        throw new System.Runtime.InteropServices.COMException();
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    vedioPath = string.Empty;
                    throw new FileLoadException(ex.Message);
                }
                finally
                {
                    if (pptinstance != null)
                        pptinstance.Close();
                }
            }

            return vedioPath;
        }
        private static string _get_slide_image_filename(string ppt_path, int slide_index, System.Drawing.Imaging.ImageFormat format)
        {
            string base_file = Path.GetFileName(ppt_path);

            string ext = "png";
            if (format == System.Drawing.Imaging.ImageFormat.Png)
            {
                ext = "png";
            }
            else if (format == System.Drawing.Imaging.ImageFormat.Jpeg)
            {
                ext = "jpg";
            }
            else
            {
                ext = "bmp";
            }
            return base_file + ".S" + String.Format("{0:00000}", slide_index) + "." + ext;
        }
        /// <summary>
        /// For example, deck.pptx at height 1080 gives deck.pptx.video1080.wmv.
        /// </summary>
        private static string _get_video_filename(string ppt_path, int height)
        {
            return String.Format("{0}.video{1}.wmv", Path.GetFileName(ppt_path), height);
        }
        /// <summary>
        /// Reads the shell's media duration as display text, parses it with Convert.ToDateTime, and
        /// sums its hours, minutes and seconds, so "00:01:05" gives 65.
        /// </summary>
        private static int _get_video_duration(string filePath)
        {
            string szTime;
            using (ShellObject so = ShellObject.FromParsingName(filePath))
            {
                //used by video    file only
                szTime = so.Properties.System.Media.Duration.FormatForDisplay(PropertyDescriptionFormatOptions.None);
            }
            DateTime dt = Convert.ToDateTime(szTime);
            return (dt.Hour * 3600 + dt.Minute * 60 + dt.Second);
        }
        /// <summary>
        /// Stays null until IsPowerpointInstalled first runs.
        /// </summary>
        private static bool? c_IsPowerpointInstalled = null;
        /// <summary>
        /// Shared automation instance, set only by a successful availability check.
        /// </summary>
        private static Microsoft.Office.Interop.PowerPoint.Application m_PowerpointInstanse = null;
        private static System.Drawing.Imaging.ImageFormat c_OutputImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
        private static int m_default_duration = 7;
    }
}
