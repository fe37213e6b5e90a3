/*
 * Adapts a widget playlist item, exposing its name, version, icon, duration and the list of user
 * preferences the settings view edits. The constructor subscribes to the model's PropertyChanged
 * and Dispose removes that handler. A Preferences change in the model is relayed as an item-data
 * notice and as property notices for Preferences and IsPreferencesValueValid. Validity of the
 * whole item rests on the preferences: every mandatory one needs a value and every file preference
 * must name an existing file. UpdateSetting copies duration and preference values from another
 * widget wrapper.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SignExpress.UI.Utility.Adapter
{
    internal class WrapWidgetPlayitem : WrapPlayitem, IDuration
    {
        public static string GetTypeName()
        {
            return "widget";
        }

        internal WrapWidgetPlayitem(WidgetPlayitem item, string zoneID) : base(item, zoneID)
        {
            // The subscription is made only when the wrapped item really is a widget, matching the
            // null check in Dispose.
            if(this.WidgetItem != null)
                this.WidgetItem.PropertyChanged += WidgetPlayitem_PropertyChanged;
        }

        private WidgetPlayitem WidgetItem => this.Item as WidgetPlayitem;

        protected override void Dispose(bool disposing)
        {
            if (this.WidgetItem != null)
                this.WidgetItem.PropertyChanged -= WidgetPlayitem_PropertyChanged;

            base.Dispose(disposing);
        }

        private void WidgetPlayitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Preferences property is relayed; other model changes are not forwarded by
            // this handler.
            if (nameof(ZennoLix.Sign.Model.Playloops.WidgetPlayitem.Preferences) == e.PropertyName)
            {
                this.OnItemDataChanged(nameof(Preferences), true);
                this.OnPropertyChanged(nameof(Preferences));
                this.OnPropertyChanged(nameof(this.IsPreferencesValueValid));
            }
        }
        public override BitmapImage Thumbnail {
            get {
                // The icon is loaded only when it exists on disk; otherwise an empty BitmapImage
                // is returned rather than null.
                if (this.WidgetItem != null && 
                    this.WidgetItem.IconPath != null &&
                    System.IO.File.Exists(this.WidgetItem.IconPath.LocalPath) == true)
                {
                    return CommonAPIs.GetBitmapImage(this.WidgetItem.IconPath, sizes: 0);
                }
                else
                {
                    return new BitmapImage();
                }
            }
        }
        public override bool IsSettingValid => this.IsPreferencesValueValid;
        public override string Name
        {
            get
            {
                if (this.WidgetItem == null)
                {
                    return string.Empty;
                }
                return this.WidgetItem.Name;
            }
        }
        public string Version
        {
            get
            {
                if (this.WidgetItem == null)
                {
                    return string.Empty;
                }
                // The model's version gets a leading v, for example 1.2 becomes v1.2.
                return "v" + this.WidgetItem.Version;
            }
        }
        public string FilePath
        {
            get
            {
                if (this.WidgetItem != null)
                {
                    Uri trashFile = new Uri(this.WidgetItem.FilePath);

                    if (this.WidgetItem.IsLocalFile == true)
                    {
                        return trashFile.LocalPath;
                    }
                    else
                    {
                        return trashFile.AbsoluteUri;
                    }
                }

                return string.Empty;
            }
        }
        public int Duration
        {
            get
            {
                return this.WidgetItem.Duration;
            }
            set
            {
                // The setter ignores a missing widget, and equal values raise no notices.
                if (this.WidgetItem == null)
                    return;

                if (this.WidgetItem.Duration != value)
                {
                    this.WidgetItem.Duration = value;
                    this.OnItemDataChanged(nameof(Duration), false);
                    this.OnPropertyChanged(nameof(Duration));
                }
            }
        }

        public IEnumerable<PreferenceInfo> Preferences
        {
            get
            {
                if (this.WidgetItem != null)
                {
                    // Without a widget an empty sequence is returned, so HasMandatoryPreference is
                    // false and IsPreferencesValueValid is true.
                    return this.WidgetItem.Preferences.AsEnumerable();
                }

                return new List<PreferenceInfo>().AsEnumerable();
            }
        }

        public bool HasMandatoryPreference
        {
            get
            {
                foreach(var preference in this.Preferences)
                {
                    if (preference.Mandatory == true)
                        return true;
                }

                return false;
            }
        }

        public bool IsPreferencesValueValid
        {
            get
            {
                foreach (var preference in this.Preferences)
                {
                    // Checks run per preference and the first failure decides the result. A
                    // mandatory preference with a null or empty value fails.
                    if ((preference.Mandatory == true) && string.IsNullOrEmpty(preference.Value) == true)
                    {
                        return false;
                    }

                    // An OpenFile preference fails whenever its value is not an existing file,
                    // mandatory or not. File.Exists returns false for null or empty, so an unset
                    // optional file preference also makes the item invalid. An empty preference
                    // list is valid.
                    if (preference.PreferenceType == PreferenceType.OpenFile && System.IO.File.Exists(preference.Value) == false)
                    {
                        return false;
                    }
                }

                return true;
            }
        }


        /// <summary>
        /// Write-only: UpdateSetting uses it to hand a set of name/value pairs straight to the
        /// model, and it does nothing without a widget.
        /// </summary>
        private WidgetPlayitem.NameValuePair<string, string>[] PreferencesValue
        {
            set
            {
                if (this.WidgetItem != null)
                {
                    this.WidgetItem.PreferencesValue = value;
                }
            }
        }
        public override System.Windows.Media.Color PreviewBackgroundColor
        {
            get
            {
                var color = this.WidgetItem.PreviewBackgroundColor;
                return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }
        public override Uri PreviewThumbnail => this.WidgetItem.IconPath;

        public override WrapPlayitem Clone()
        {
            // Clones the model through Item directly; the new wrapper's constructor subscribes it
            // to the copy.
            return new WrapWidgetPlayitem(Item.Clone() as WidgetPlayitem, this._zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            // Shared settings are copied by the base first. Both the source wrapper and its model
            // must be widgets before duration and preference values are taken over.
            base.UpdateSetting(itemNewSetting);

            var newItem = itemNewSetting as WrapWidgetPlayitem;
            if(newItem == null)
            {
                return;
            }

            var newWidget = newItem.Item as WidgetPlayitem;
            if (newWidget == null)
                return;

            this.Duration = newItem.Duration;
            this.PreferencesValue = newWidget.PreferencesValue;
        }
    }
}
