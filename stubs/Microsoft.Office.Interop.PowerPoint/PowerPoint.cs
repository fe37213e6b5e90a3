// Stand-in for the PowerPoint interop assembly (and the MsoTriState of the Office core types), written from
// this program's callers. It behaves as a machine without PowerPoint: creating the application fails with the
// COMException COM gives when the class is not registered (REGDB_E_CLASSNOTREG), so no other member is ever reached.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    public enum PpSaveAsFileType
    {
        ppSaveAsPNG = 18
    }

    public enum PpMediaTaskStatus
    {
        ppMediaTaskStatusQueued = 1,
        ppMediaTaskStatusInProgress = 2,
        ppMediaTaskStatusDone = 3
    }

    public interface Application
    {
        string Version { get; }

        Presentations Presentations { get; }
    }

    public interface Presentations
    {
        Presentation Add(MsoTriState WithWindow);

        Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow);
    }

    public interface Presentation
    {
        Slides Slides { get; }

        PpMediaTaskStatus CreateVideoStatus { get; }

        void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts);

        void CreateVideo(string FileName, bool UseTimingsAndNarrations, int DefaultSlideDuration, int VertResolution, int FramesPerSecond, int Quality);

        void Close();
    }

    public interface Slides : IEnumerable
    {
    }

    public interface Slide
    {
        SlideShowTransition SlideShowTransition { get; }
    }

    public interface SlideShowTransition
    {
        MsoTriState AdvanceOnTime { get; }

        float AdvanceTime { get; }

        MsoTriState Hidden { get; }
    }

    /// <summary>The PowerPoint application class; PowerPoint is not installed, so it cannot be created.</summary>
    public class ApplicationClass : Application
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public ApplicationClass()
        {
            throw NotInstalled();
        }

        public string Version
        {
            get { throw NotInstalled(); }
        }

        public Presentations Presentations
        {
            get { throw NotInstalled(); }
        }

        private static COMException NotInstalled()
        {
            return new COMException("Retrieving the COM class factory for the PowerPoint application failed: Class not registered (Exception from HRESULT: 0x80040154 (REGDB_E_CLASSNOTREG)).", REGDB_E_CLASSNOTREG);
        }
    }
}
