using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#region External APIs
using Awesomium.Windows.Forms;
using Awesomium.Core;
#endregion

namespace ZennoLix.Sign.Manager.Render
{
    #region Render Process
    // 2023/02/26 Some of the inherit class may ran on difference thread and use Dispatcher.Invoke, so the method of this class cannot be synchronous method, otherwise it may occur some busy issue.
    public abstract class ProcessingTask
    {
        #region Getter & Setter
        /// <summary>
        /// False by default. The theme, text, element-info and rectangle tasks set it true in their
        /// constructors.
        /// </summary>
        bool _synchronous = false;
        public bool IsSynchronous
        {
            get { return _synchronous; }
            protected set { _synchronous = value; }
        }
        bool _is_handled = false; // Flag for this task is handled or not
        public bool IsHandled
        {
            get { return _is_handled; }
            private set { _is_handled = value; }
        }
        /// <summary>
        /// IsHandled becomes true only when _do_task returns normally, including its early returns.
        /// If _do_task throws, the flag stays false.
        /// </summary>
        internal void DoTask(ref WebViewInfo info)
        {
            _do_task(ref info);
            IsHandled = true;
        }
        #endregion

        #region Methods
        internal abstract void _do_task(ref WebViewInfo info);
        /// <summary>
        /// Returns a new image the caller owns. Returns null when the surface is neither a
        /// BitmapSurface nor an ImageSurface.
        /// </summary>
        internal static System.Drawing.Image _generateScreenShot(WebView webview, bool adjustPixelAlpha = true)
        {
            System.Drawing.Image ss = null;
            if (webview.Surface is BitmapSurface)
            {
                // The bitmap is sized from the view, not the surface, so both must have the same
                // dimensions for the copy.
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(webview.Width, webview.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    BitmapSurface bitmapSurface = webview.Surface as BitmapSurface;
                    System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, webview.Width, webview.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);
                    // A pixel size of 4 matches Format32bppArgb. Passing the locked stride lets
                    // the copy honour any row padding.
                    bitmapSurface.CopyTo(bmpData.Scan0, bmpData.Stride, 4, false, false);
                    bmp.UnlockBits(bmpData);

                    // 2023/10/27 For ARGB32 component bit format, Awesomium didn't conver alpha to 255 when alpha is 0 but RGB values is not 0.
                    if (adjustPixelAlpha)
                    {
                        // Converts premultiplied colour back to straight alpha: channel * 255 /
                        // alpha. Example: alpha 128, red 64 gives 64 * 255 / 128 = 127.
                        FastBitmap bmpTest = new FastBitmap(bmp);
                        int width = bmp.Width;
                        int height = bmp.Height;
                        bmpTest.LockImage();
                        try
                        {
                            // Each iteration touches only column x, so no two iterations write the
                            // same pixel.
                            System.Threading.Tasks.Parallel.For(0, width, (x) =>
                            {
                                for (int y = 0; y < height; y++)
                                {
                                    byte a = bmpTest.GetPixelAlpha(x, y);
                                    switch (a)
                                    {
                                        // Alpha 0 would divide by zero. Alpha 255 would leave
                                        // every channel unchanged.
                                        case (byte)0: continue;     // Don't need to deal with this case
                                        case (byte)255: continue;   // Don't need to deal with this case

                                        default:
                                            {
                                                bmpTest.SetPixel(x, y, a
                                                , (byte)(bmpTest.GetPixelR(x, y) * 255 / a)
                                                , (byte)(bmpTest.GetPixelG(x, y) * 255 / a)
                                                , (byte)(bmpTest.GetPixelB(x, y) * 255 / a)
                                                );
                                                break;
                                            }
                                    }
                                }
                            });
                        }
                        finally
                        {
                            // Unlocked in finally so the bitmap is released even if the loop
                            // throws.
                            bmpTest.UnlockImage();
                        }
                    }

                    // Cloned before the using block disposes bmp, so the returned image outlives
                    // it.
                    ss = bmp.Clone() as System.Drawing.Image;
                }
            }
            else if (webview.Surface is ImageSurface)
            {
                // A clone, so the result does not share pixels with the surface.
                ss = (webview.Surface as ImageSurface).Image.Clone() as System.Drawing.Image;
            }
            return ss;
        }
        #endregion
    }
    #endregion

    #region JSON Data Type
    /// <summary>
    /// Field names match the keys returned by ia_getMultiElementInfo. A missing key keeps the
    /// default shown here.
    /// </summary>
    class JsonElementInfo
    {
        public string id = string.Empty;
        public int zIndex = -1;
        public string groupname = string.Empty;
        public bool enableChangePos;
        public List<string> contentFilter = new List<string>();
    }
    #endregion

    #region Render Process -- Page Open 
    class Task_Open : ProcessingTask
    {
        #region Getter & Setter
        Uri _filepath;
        public Uri Filepath
        {
            get { return _filepath; }
            set { _filepath = value; }
        }
        #endregion

        #region Methods

        #region ProcessingTask implement
        internal override void _do_task(ref WebViewInfo info)
        {
            info.Webview.ReduceMemoryUsage(); // Reduce memory usage before reload the page
            // info is passed by ref, so this assignment reaches the caller's WebViewInfo even if
            // that is a value type.
            info.uri = Filepath; // Reload webview            
        }
        #endregion
        #endregion
    }
    #endregion

    #region Render Process -- Theme
    class Task_Init_Theme : ProcessingTask
    {
        #region Getter & Setter
        string[] _allThemes; // All themes of this webview document
        string _currTheme = string.Empty; // Current theme of this webview document
        #endregion

        #region Constructors
        public Task_Init_Theme()
        {
            IsSynchronous = true;
        }
        #endregion

        #region Property
        public string[] AllTheme
        {
            get { return _allThemes; }
            private set { _allThemes = value; }
        }
        public string CurrTheme
        {
            get { return _currTheme; }
            private set { _currTheme = value; }
        }
        #endregion

        #region Method

        #region ProcessingTask implement
        /// <summary>
        /// Outputs are reset first. If a call below throws, AllTheme stays null and CurrTheme
        /// empty.
        /// </summary>
        internal override void _do_task(ref WebViewInfo info)
        {
            AllTheme = null;
            CurrTheme = string.Empty;

            // Switch initial theme - CURRENTLY NO INITIALIZATION PHASE
            string s = "ia_initialtheme()";
            // Runs before the reads below, so the current theme is read after initialisation.
            info.Webview.ExecuteJavascript(s);

            s = "ia_getalltheme()"; // Get all themes
            string t = (string)info.Webview.ExecuteJavascriptWithResult(s);            
            s = "ia_getcurrenttheme()"; // Get current theme
            string strCurrentTheme = (string)info.Webview.ExecuteJavascriptWithResult(s);

            // Parse all themes
            // 2022/10/11 add \t as the delimiter of the theme from standard channel
            AllTheme = t.Split(new char[] { ',', ' ', '\t' });
            // Split keeps empty entries and never returns an empty array: "" gives one empty
            // theme. "a, b" gives "a", "", "b".
            if(AllTheme.Length > 0)
            {
                // Find current theme
                int idx = Math.Max(0, Array.FindIndex(AllTheme, (theme) => { return theme.Equals(strCurrentTheme); }));
                // FindIndex gives -1 when the current theme is not listed; the clamp then selects
                // the first theme.
                CurrTheme = AllTheme[idx];
            }
        }
		#endregion
        #endregion
    }

    class Task_Set_Theme : ProcessingTask
    {
        #region Getter & Setter
        string _theme;
        #endregion

        #region Constructors
        public Task_Set_Theme(string theme)
        {
            Theme = theme;
        }
        #endregion

        #region Property
        private string Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }
        #endregion

        #region Method

        #region ProcessingTask implement
        internal override void _do_task(ref WebViewInfo info)
        {
            // Switch specified theme
            string s = "ia_switch_theme(\"" + Theme + "\")";
            // Theme is placed between double quotes as is, so it must not contain a double quote
            // or backslash.
            info.Webview.ExecuteJavascript(s);
        }
		#endregion
        #endregion
    }

    #endregion

    #region Render Process -- Dynamic Text Related
    class Task_Get_Text : ProcessingTask
    {
        #region Getter & Setter
        string _id; // id of textElement
        bool _wrapenable;
        string _text = string.Empty;
        #endregion

        #region Constructors
        public Task_Get_Text(string id)
        {
            // Send to render process synchronous due to the static text of dynamicText should be loaded
            IsSynchronous = true;
            ID = id;
        }
        #endregion

        #region Property
        private string ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Text
        {
            get { return _text; }
            private set { _text = value; }
        }
        public bool WrapEnable
        {
            get { return _wrapenable; }
            private set {_wrapenable = value; }
        }
        #endregion

        #region Method

        #region ProcessingTask implement
        internal override void _do_task(ref WebViewInfo info)
        {
            Text = string.Empty;
            using (JSObject jsObject = (JSObject)info.Webview.ExecuteJavascriptWithResult("document"))
            {
                // there is no object -> no need to handle this textElement
                if (jsObject == null) return;

                // 取內容字串
                string s = "document.getElementById(\"" + ID + "\").innerHTML;";
                // ID is placed inside a quoted script literal unchanged, with the same quote and
                // backslash limit as the theme name.
                string t = (string)info.Webview.ExecuteJavascriptWithResult(s);
                // <br> is turned into a newline before decoding, so an encoded "&lt;br&gt;" stays
                // literal text. Only the exact lowercase form "<br>" is matched.
                Text = System.Net.WebUtility.HtmlDecode(t.Replace(@"<br>", System.Environment.NewLine));

                // 取WRAP旗標
                s = "ia_isWrapEnable(\"" + ID + "\")";
                // Left unchanged when the document check above returns early.
                WrapEnable = (bool)info.Webview.ExecuteJavascriptWithResult(s);
            }
        }
        #endregion

        #endregion
    }
    #endregion

    #region Render Process -- Get ELement Type
    class Task_Get_AllElementStaticInfo : ProcessingTask
    {
        #region Getter & Setter
        List<ElementStaticInfo> _listElement = new List<ElementStaticInfo>();
        #endregion

        #region Constructors
        public Task_Get_AllElementStaticInfo()
        {
            IsSynchronous = true;
        }        
        #endregion

        #region Property
        public IEnumerable<ElementStaticInfo> listElement
        {
            get { return _listElement; }
        }
        #endregion

        #region Method

        #region ProcessingTask implement
        internal override void _do_task(ref WebViewInfo info)
        {
            // Determine possible element id/class in current static content
            info.DicElementType.Clear(); // Element type json string
            // DicElementType is rebuilt on each run, but _listElement is not cleared, so running
            // the task twice appends a second set.
            string s = "ia_getEditableElementTypeString()";
            string t = (string)info.Webview.ExecuteJavascriptWithResult(s);
            // Carete "id1:type1,id2:type2,id3:type3" for info. dictionary and pick up information related to this element type from JSON array
            List<string> listid = new List<string>();
            // Each entry is "id:type", split at the first colon: "title:text" gives id "title",
            // type "text". "a:b:c" gives type "b:c". Entries with no colon or an empty id are
            // skipped. A repeated id keeps the last type but appears twice in listid.
            foreach (string elementstr in t.Split(new char[]{',', '\t'}))
            {
                int idx = elementstr.IndexOf(':');
                if(idx > 0 && idx < elementstr.Length)
                {
                    string id = elementstr.Substring(0, idx);
                    info.DicElementType[id] = elementstr.Substring(idx + 1, elementstr.Length - idx - 1);
                    listid.Add(id);
                }
            }

            // Json convert list of element id to string
            string strJsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(listid);
            // The id list is passed as a JSON array literal, for example ["title","logo"]. The
            // serializer escapes quotes inside ids.
            s = "ia_getMultiElementInfo(" + strJsonInput + ")";
            string strJsonOutput = (string)info.Webview.ExecuteJavascriptWithResult(s);

            // Json convert string to multi-element rectangle information
            List<JsonElementInfo> list;
            try
            {
                // A result of "null" or an empty string deserializes to null and is caught by the
                // check below.
                list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JsonElementInfo>>(strJsonOutput);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return; // Json string cannot be parsed into valid object
            }
            if (list == null)
            {
                return; // Json string cannot be parsed into valid object
            }
            foreach (JsonElementInfo item in list)
            {
                // Looking up the type throws if the script returns an id that was not in the
                // request.
                _listElement.Add(new ElementStaticInfo()
                {
                    id = item.id,
                    elementtype = info.DicElementType[item.id],
                    ZIndex = item.zIndex,
                    groupname = item.groupname,
                    enableChangePos = item.enableChangePos,
                    contentFilter = item.contentFilter
                });
            }
        }
		#endregion

        #endregion
    }
    #endregion

    #region Render Process -- Element Position/Size Check
    class Task_Get_ElementRectangle : ProcessingTask
    {
        #region Getter & Setter
        string _id;
        System.Drawing.Rectangle _rect = System.Drawing.Rectangle.Empty;
        #endregion

        #region Constructors
        public Task_Get_ElementRectangle(string id)
        {
            IsSynchronous = true; // Send to render process synchronous due to video rectangle should be loaded
            ID = id;
        }
        #endregion

        #region Property
        private string ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public System.Drawing.Rectangle Rectangle
        {
            get { return _rect; }
            private set { _rect = value; }
        }
        #endregion
        #region Method

        #region ProcessingTask implement
        internal override void _do_task(ref WebViewInfo info)
        {
            // Reset first, so every failed or invalid result leaves Empty.
            Rectangle = System.Drawing.Rectangle.Empty;
            // Json convert rectangle from JSON string to Information Object
            string s = "ia_getAbsolutePos(\"" + ID + "\")";
            string t = (string)info.Webview.ExecuteJavascriptWithResult(s);
            JsonRectangle json;
            try
            {
                json = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonRectangle>(t);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return; // Json string cannot be parsed into valid object
            }
            if (json == null)
            {
                return; // Json string cannot be parsed into valid object -> nothing to render
            }
            // An invalid rectangle leaves Rectangle empty instead of building one from its values.
            if (json.IsValid)
            {
                Rectangle = new System.Drawing.Rectangle(json.left
                        , json.top
                        , json.width
                        , json.height
                        );
            }
        }
        #endregion
        #endregion
    }

    class Task_Get_MultiElementRectangle : ProcessingTask
    {
        #region Getter & Setter
        IEnumerable<string> _listID;
        List<RectangleInfo> _listRectInfo = new List<RectangleInfo>();
        #endregion

        #region Constructors
        public Task_Get_MultiElementRectangle(IEnumerable<string> listID)
        {
            IsSynchronous = true; // Send to render process synchronous due to video rectangle should be loaded
            IDs = listID;
        }
        #endregion

        #region Property
        private IEnumerable<string> IDs
        {
            get { return _listID; }
            // Copied into a new list, so the input is enumerated once and later changes to the
            // caller's collection have no effect.
            set { _listID = new List<string>(value); }
        }
        public IEnumerable<RectangleInfo> RectInfos
        {
            get { return _listRectInfo; }
        }
        #endregion

        #region Method

        #region ProcessingTask implement
        /// <summary>
        /// _listRectInfo is not cleared, so a second run appends to the earlier results.
        /// </summary>
        internal override void _do_task(ref WebViewInfo info)
        {
            // 1. Json convert list of element id to string
            string strJsonInput = Newtonsoft.Json.JsonConvert.SerializeObject(IDs);

            // 2. Json convert string to multi-element rectangle information
            string s = "ia_getMultiAbsolutePos(" + strJsonInput + ")";
            string t = (string)info.Webview.ExecuteJavascriptWithResult(s);
            List<JsonRectangle> list;
            try
            {
                list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JsonRectangle>>(t);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return; // Json string cannot be parsed into valid object
            }
            if (list == null)
            {
                return; // Json string cannot be parsed into valid object
            }
            foreach (JsonRectangle item in list)
            {
                // Every returned entry is kept, in script order. Invalid ones get an empty
                // rectangle, so each id still appears.
                _listRectInfo.Add(new RectangleInfo()
                {
                    ID = item.id,
                    Rect = item.IsValid ? new System.Drawing.Rectangle(item.left, item.top, item.width, item.height) : System.Drawing.Rectangle.Empty
                }
                );
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
