/*
 * Wraps one TaskFileInfo for display in a template list, supplying its thumbnail, localized
 * resolution and design-type labels, and a sort order through CompareTo. Every accessor tolerates
 * a null TaskFileInfo by returning an empty image, empty text, Guid.Empty, zero or false.
 * CompareTo sorts landscape before portrait, empty layouts before designed templates, then by a
 * fixed resolution ranking, then by zone count or design type, and finally by name and UUID in
 * descending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;

using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    public class TemplateInfo : ZennoLix.Sign.Utility.ValueConverter.IDynamicImage, IComparable
    {
        #region IDynamicImage override
        /// <summary>
        /// Builds the thumbnail at the requested width from the task's ThumbnailPath, which must
        /// form a valid Uri; with no task an empty BitmapImage is returned.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource CreateImage(int width)
        {
            if (this.TaskFileInfo == null)
                return new System.Windows.Media.Imaging.BitmapImage();
            return CommonAPIs.GetBitmapImage(new Uri(TaskFileInfo.ThumbnailPath), width);
        }
        #endregion

        private TaskFileInfo _taskfileInfo;

        /// <summary>
        /// A negative result places this instance first. Any exception is logged and the pair is
        /// reported as -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            try
            {
                var cmpObj = obj as TemplateInfo;

                // 安全防衛，從不應該發生
                if (cmpObj == null) return -1;

                // 極度特異狀況（不應該發生，只有比較兩份完全一樣的版本才會出現）
                if (this == cmpObj) return 0;

                // 直橫版一致化
                if (this.IsLandscape != cmpObj.IsLandscape)
                    return this.IsLandscape ? -1 : 1;

                // Once orientation is equal, empty layouts sort ahead of designed templates.
                if (this.IsEmptyLayout != cmpObj.IsEmptyLayout)
                    return this.IsEmptyLayout ? -1 : 1;

                // 解析度一致化：
                //     1. FHD > 4K > SD > HD
                //     2. 其餘解析度只能比較自己（Other）
                ResolutionType thisResolutionType = ResolutionTypeConverter.GetResolutionType(this.Resolution, this.TemplateSpecialType);
                ResolutionType cmpResolutionType = ResolutionTypeConverter.GetResolutionType(cmpObj.Resolution, cmpObj.TemplateSpecialType);

                if (thisResolutionType != cmpResolutionType)
                {
                    // If either side's type is in SEQ_RESOLUTION, the one listed earlier wins.
                    // Example: HD against Other matches HD first, so an Other instance returns 1
                    // and sorts after HD; FullHD against SD puts FullHD first.
                    var result = SEQ_RESOLUTION.Any(p => thisResolutionType == p || cmpResolutionType == p);
                    if (result == true)
                    {
                        var winner = SEQ_RESOLUTION.First(p => thisResolutionType == p || cmpResolutionType == p);
                        return (thisResolutionType == winner ? -1 : 1);
                    }
                    // Neither type is ranked (e.g. LegacySD against Other): the larger enum value
                    // sorts first.
                    return (thisResolutionType > cmpResolutionType ? -1 : 1);
                }

                // 以下為解析度一致的比較

                // 版型優先於範本
                if (this.IsEmptyLayout == true)
                {
                    // 比較 ZoneCount
                    if (this.ZoneCount != cmpObj.ZoneCount)
                        return this.ZoneCount > cmpObj.ZoneCount ? 1 : -1;
                }
                else
                {
                    // hardcode 的設計類型先後順序
                    if (this.HasDesignTypeHospitality != cmpObj.HasDesignTypeHospitality)
                        return this.HasDesignTypeHospitality ? -1 : 1;

                    // Reached only when both sides have, or both lack, Hospitality; then a
                    // template with Retail goes first, and so on through Education and QSR.
                    if (this.HasDesignTypeRetail != cmpObj.HasDesignTypeRetail)
                        return this.HasDesignTypeRetail ? -1 : 1;

                    if (this.HasDesignTypeEducation != cmpObj.HasDesignTypeEducation)
                        return this.HasDesignTypeEducation ? -1 : 1;

                    if (this.HasDesignTypeQSR != cmpObj.HasDesignTypeQSR)
                        return this.HasDesignTypeQSR ? -1 : 1;
                }

                // 不管是哪種比較，最後以：
                //     1. 檔名
                //     2. UUID
                //  來區別範本及版型的排序。
                {
                    // The name comparison is negated, so names sort in descending order, e.g. "B"
                    // before "A"; any nonzero result is folded to 1 or -1.
                    int result = this.Name.CompareTo(cmpObj.Name) * -1;
                    if (result != 0) return result >= 0 ? 1 : -1;
                }
                // Last tie-break, UUID in descending order; two instances compare as 0 only when
                // name and UUID are both equal.
                return this.UUID.CompareTo(cmpObj.UUID) * -1;
            }
            // 極度特異狀況（不應該引發例外，除非是一些極度特異狀況，當作非正常處理）
            catch (Exception ex)
            {
                SignApp.Web.Logger.SignStaticLogger.LogError(ex.Message);
                return -1;
            }
        }

        #region Attributes
        public TaskFileInfo TaskFileInfo
        {
            get { return _taskfileInfo; }
            private set { _taskfileInfo = value; }
        }
        #endregion

        #region Private static
        /// <summary>
        /// Resolution ranking for CompareTo: earlier entries sort first, and any type listed here
        /// sorts ahead of one that is not.
        /// </summary>
        private static readonly IEnumerable<ResolutionType> SEQ_RESOLUTION = new List<ResolutionType>()
        {
            ResolutionType.FullHD,
            ResolutionType.UltraHD_4k,
            ResolutionType.SD,
            ResolutionType.HD
        };

        #endregion

        #region Constructor

        /// <summary>
        /// The task may be null; every property then returns its empty default.
        /// </summary>
        public TemplateInfo(TaskFileInfo task)
        {
            TaskFileInfo = task;
        }

        #endregion

        #region Public attributes

        /// <summary>
        /// Loads the image from the task's thumbnail path again on every read.
        /// </summary>
        public Image Thumbnail
        {
            get
            {
                if (_taskfileInfo == null) return null;
                return CommonAPIs.GetImage(new System.Uri(_taskfileInfo.ThumbnailPath));
            }
        }

        public System.Guid UUID
        {
            get
            {
                if (_taskfileInfo == null) return Guid.Empty;
                return _taskfileInfo.UUID;
            }
        }

        public String Name
        {
            get
            {
                if (_taskfileInfo == null) return String.Empty;
                return _taskfileInfo.Name;
            }
        }

        public TemplateSpecialType TemplateSpecialType
        {
            get
            {
                if (_taskfileInfo == null) return TemplateSpecialType.None;
                return _taskfileInfo.TemplateSpecialType;
            }
        }

        /// <summary>
        /// Localized label for the resolution type; for Other it is built from the actual size.
        /// </summary>
        public String ResolutionString
        {
            get
            {
                if (_taskfileInfo != null)
                {
                    var size = _taskfileInfo.Resolution;
                }
                else return String.Empty;

                String ToString = String.Empty;
                switch (ResolutionTypeConverter.GetResolutionType(TaskFileInfo.Resolution, _taskfileInfo.TemplateSpecialType))
                {
                    case ResolutionType.SD: ToString = ManagerService.LangManager.Text("Text.Template.Resolution.SD", true);break;
                    case ResolutionType.HD: ToString = ManagerService.LangManager.Text("Text.Template.Resolution.HD", true); break;
                    case ResolutionType.FullHD: ToString = ManagerService.LangManager.Text("Text.Template.Resolution.FullHD", true); break;
                    case ResolutionType.UltraHD_4k: ToString = ManagerService.LangManager.Text("Text.Template.Resolution.UltraHD", true);break;
                    case ResolutionType.LegacySD: ToString = ManagerService.LangManager.Text("Text.Template.Resolution.LegacySD", true); break;
                    case ResolutionType.Other: ToString = "Other (" + _taskfileInfo.Resolution.Width.ToString() + " x " + _taskfileInfo.Resolution.Height.ToString() + ")"; break;
                }
                // For portrait sizes the text from the first '(' on is replaced with the real
                // dimensions, e.g. "... (1080 x 1920)"; the label must contain '(' for this step.
                if (_taskfileInfo.Resolution.Width < _taskfileInfo.Resolution.Height)
                {
                    var right_flag_delimiter = ToString.IndexOf('(');
                    ToString = ToString.Substring(0, right_flag_delimiter) +"(" + _taskfileInfo.Resolution.Width.ToString() +" x "+ _taskfileInfo.Resolution.Height.ToString() + ")";
                }

                return ToString;
            }
        }

        /// <summary>
        /// Design types are shown only for designed templates, never for empty layouts.
        /// </summary>
        public Boolean IsShowDesignType
        {
            get { return !this.IsEmptyLayout; }
        }

        /// <summary>
        /// Joins the localized names of the task's design types with ", " in the order CompareTo
        /// uses; the text is empty when the task has none or is null.
        /// </summary>
        public String DesignType
        {
            get
            {
                var ret_val = new List<String>();

                if (this.HasDesignTypeHospitality) ret_val.Add(ManagerService.LangManager.Text("Text.Template.DesignType.Hospitality", true));
                if (this.HasDesignTypeRetail) ret_val.Add(ManagerService.LangManager.Text("Text.Template.DesignType.Retail", true));
                if (this.HasDesignTypeEducation) ret_val.Add(ManagerService.LangManager.Text("Text.Template.DesignType.Education", true));
                if (this.HasDesignTypeQSR) ret_val.Add(ManagerService.LangManager.Text("Text.Template.DesignType.QSR", true));

                return String.Join<String>(", ", ret_val);
            }
        }
        #endregion

        #region Private properties

        /// <summary>
        /// Size.Empty when there is no task, which IsLandscape treats as not landscape.
        /// </summary>
        private System.Drawing.Size Resolution
        {
            get
            {
                if (this._taskfileInfo == null)
                {
                    return System.Drawing.Size.Empty;
                }
                return this._taskfileInfo.Resolution;
            }
        }

        /// <summary>
        /// Strictly wider than tall; a square or missing size counts as not landscape and so sorts
        /// with the portrait entries.
        /// </summary>
        private Boolean IsLandscape
        {
            get
            {
                if (this.Resolution.IsEmpty)
                    return false;

                return Resolution.Width > Resolution.Height;
            }
        }

        private Boolean IsEmptyLayout
        {
            get
            {
                if (this._taskfileInfo == null)
                    return false;

                return this._taskfileInfo.IsEmptyLayout;
            }
        }

        private Int32 ZoneCount
        {
            get
            {
                if (this._taskfileInfo == null)
                    return 0;

                return this._taskfileInfo.ZoneCount;
            }
        }

        private Boolean HasDesignTypeHospitality
        {
            get
            {
                if (this._taskfileInfo == null)
                    return false;

                return this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.Hospitality);
            }
        }

        private Boolean HasDesignTypeRetail
        {
            get
            {
                if (this._taskfileInfo == null)
                    return false;

                return this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.Retail);
            }
        }

        private Boolean HasDesignTypeEducation
        {
            get
            {
                if (this._taskfileInfo == null)
                    return false;

                return this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.Education);
            }
        }

        private Boolean HasDesignTypeQSR
        {
            get
            {
                if (this._taskfileInfo == null)
                    return false;

                return this._taskfileInfo.HasDesignType(TaskFileInfo.DesignType.QSR);
            }
        }


        #endregion
    }
}
