/*
 * Represents a widget package (.wgt) in a playloop: when FilePath changes it loads the widget file
 * and rebuilds editable preferences cloned from the widget's own. User choices live in two places,
 * the PreferenceInfo objects in _OriginalPreferences and a name-to-value override map that wins
 * when values are read or preferences rebuilt. PreferencesValue merges both for XML, and each
 * preference Value change re-runs the condition checks that decide which preferences can be
 * edited.
 */
using ZennoLix.Sign.Manager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.Playloops
{
  public class WidgetPlayitem : FilePlayitem, IDuration
  {
    private const int c_DefaultDuration = 30;
    private const int c_NullDuration = -1;
    public static string[] SupportFileExtension
    {
      get { return c_SupportFileExtension; }
    }

    private int _duration = c_DefaultDuration;
    private WidgetFile _widgetfile;
    /// <summary>
    /// Overrides keyed by preference name; they survive a rebuild and are applied over the widget's
    /// values.
    /// </summary>
    private Dictionary<string, string> _preferencesValue = new Dictionary<string, string>();
    /// <summary>
    /// Preferences cloned from the loaded widget, in the widget's order; empty until a widget
    /// loads.
    /// </summary>
    private List<PreferenceInfo> _OriginalPreferences = new List<PreferenceInfo>();


    public WidgetPlayitem()
    {
      // Listening to its own notifications lets a FilePath change reload the widget and its
      // preferences.
      PropertyChanged += WidgetPlayitem_PropertyChanged;
    }

    ~WidgetPlayitem()
    {
      PropertyChanged -= WidgetPlayitem_PropertyChanged;
    }
    #region Xml Serialization

    [XmlElement("duration", typeof(int))]
    public int Duration
    {
      get { return _duration; }
      set
      {
        if (_duration != value)
        {
          _duration = value < 0 ? c_NullDuration : value;
          OnPropertyChanged("Duration");
        }
      }
    }

    [XmlIgnore]
    public string Name
    {
      get
      {
        if (_widgetfile != null)
          return _widgetfile.Name;
        return string.Empty;
      }
    }

    [XmlIgnore]
    public string Version
    {
      get
      {
        if (_widgetfile != null)
          return _widgetfile.Version;
        return string.Empty;
      }
    }

    /// <summary>
    /// Name/value pair written for each preference; equality compares both Name and Value, which
    /// lets the PreferencesValue setter skip arrays equal to the current state.
    /// </summary>
    [Serializable]
    public struct NameValuePair<K, V>
    {
      public K Name { get; set; }
      public V Value { get; set; }


      public static bool operator ==(NameValuePair<K, V> p1, NameValuePair<K, V> p2)
      {
        return p1.Equals(p2);
      }

      public static bool operator !=(NameValuePair<K, V> p1, NameValuePair<K, V> p2)
      {
        return !p1.Equals(p2);
      }

      public bool Equals(NameValuePair<K, V> other)
      {
        return object.Equals(other, this);
      }

      //覆寫Equal方法
      public override bool Equals(object obj)
      {
        if (obj == null || GetType() != obj.GetType())
          return false;

        NameValuePair<K, V> mypair = (NameValuePair<K, V>)obj;
        if (mypair.Name.Equals(Name))
          return mypair.Value.Equals(Value);

        return false;
      }
      //覆寫GetHashCode方法
      public override int GetHashCode()
      {
        return Name.GetHashCode() + Value.GetHashCode();
      }
    }

    [XmlElement("preferences")]
    public NameValuePair<string, string>[] PreferencesValue
    {
      get
      {
        // Builds one pair per loaded preference, taking the override when one exists and the
        // preference's own Value otherwise; with no widget loaded the array is empty.
        List<NameValuePair<string, string>> prefValues = new List<NameValuePair<string, string>>();
        foreach (var pref in _OriginalPreferences)
        {
          var prefValuePair = new NameValuePair<string, string>();
          prefValuePair.Name = pref.Name;
          if (_preferencesValue.ContainsKey(pref.Name))
            prefValuePair.Value = _preferencesValue[pref.Name];
          else
            prefValuePair.Value = pref.Value;

          prefValues.Add(prefValuePair);
        }

        return prefValues.ToArray();
      }
      set
      {
        var oldPrefValues = PreferencesValue;
        // Null and arrays matching the current merged values leave everything untouched.
        if (value == null) return;
        if (oldPrefValues.SequenceEqual(value)) return;

        _preferencesValue.Clear();
        // An empty array clears all overrides and rebuilds from the widget's values.
        if (value != null && value.Count() > 0)
        {
          // If every incoming name matches a loaded preference, values are written straight into
          // those preferences; Single expects each name to occur once. Otherwise, as when no
          // widget has loaded yet and the list is empty, all pairs become overrides and the list
          // is rebuilt, so they apply once the widget loads.
          bool needResetAll = false;
          List<string> oldPrefNames = new List<string>();
          foreach (var pref in _OriginalPreferences)
            oldPrefNames.Add(pref.Name);

          foreach (var pair in value)
          {
            if (oldPrefNames.Contains(pair.Name) == false)
            {
              needResetAll = true;
              break;
            }
          }

          if (needResetAll == false)
          {
            foreach (var pair in value)
              _OriginalPreferences.Single(x => x.Name == pair.Name).Value = pair.Value;
          }
          else
          {
            foreach (var p in value)
              _preferencesValue[p.Name] = p.Value;

            _init_preferences();
          }
        }
        else
          _init_preferences();

        OnPropertyChanged("Preferences");
        OnPropertyChanged("PreviewBackgroundColor");
      }
    }

    [XmlIgnore]
    public IEnumerable<PreferenceInfo> Preferences
    {
      get { return _OriginalPreferences.AsEnumerable(); }
    }

    [XmlIgnore]
    public bool IsValid
    {
      get { return _widgetfile != null && _widgetfile.IsValid; }
    }

    [XmlIgnore]
    public Uri IconPath
    {
      get
      {
        if (_widgetfile != null && _widgetfile.IconPath != null)
          return _widgetfile.IconPath;

        // Without a widget icon, falls back to AppData/images/icon_widget.png under the
        // application startup path.
        return new Uri(Path.Combine(new List<string>() { Manager.Settings.GetInstance().ApplicationStartupPath, @"AppData", "images", "icon_widget.png" }.ToArray()));
      }
    }

    [XmlIgnore]
    public Color PreviewBackgroundColor
    {
      get
      {
        // Starts opaque black; the last Color preference marked IsPreviewBgColor sets RGB and the
        // last ColorOpacity preference sets alpha from a percentage. Example: opacity "50" gives
        // 50 × 255 / 100.0 = 127.5, which Math.Round turns into 128.
        Color previewBackgroundColor = Color.Black;
        byte colorOpacity = 255;
        foreach (var pref in Preferences)
        {
          if (pref.PreferenceType == PreferenceType.Color && pref.IsPreviewBgColor)
          {
            ColorConverter colorConverter = new ColorConverter();
            previewBackgroundColor = (Color)colorConverter.ConvertFromString(pref.Value);
          }
          else if (pref.PreferenceType == PreferenceType.ColorOpacity && pref.Value != null)
          {
            colorOpacity = (byte)Math.Round((Convert.ToInt32(pref.Value) * 255) / 100.0);
          }
        }

        if (colorOpacity != previewBackgroundColor.A)
        {
          previewBackgroundColor = Color.FromArgb(colorOpacity, previewBackgroundColor.R, previewBackgroundColor.G, previewBackgroundColor.B);
        }

        return previewBackgroundColor;
      }
    }
    #endregion

    #region Private Methods
    private static readonly string[] c_SupportFileExtension = new string[] { "wgt" };

    private void WidgetPlayitem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "FilePath")
      {
        _init_widget_file();
        _init_preferences();

        OnPropertyChanged("Preferences");
        OnPropertyChanged("PreviewBackgroundColor");
      }
    }

    private void _init_widget_file()
    {
      // Any failure, or a missing local file, leaves no widget loaded, so Name and Version become
      // empty and IsValid false.
      _widgetfile = null;

      try
      {
        if (File.Exists(LocalFilePath))
        {
          _widgetfile = WidgetFile.GetWidgetFile(new Uri(LocalFilePath));
        }
      }
      catch (Exception)
      {
        _widgetfile = null;
      }
    }

    private void _init_preferences()
    {
      // Handlers are detached from the old preference objects before they are replaced, so
      // discarded objects no longer drive this item.
      foreach (var p in _OriginalPreferences)
      {
        p.PropertyChanged -= this.PreferenceInfo_PropertyChanged;
      }
      if (_widgetfile != null)
      {
        _OriginalPreferences.Clear();
        foreach (var p in _widgetfile.Preferences)
        {
          var pref = (PreferenceInfo)p.Clone();
          // Value precedence: override, then the widget's value, then its Default, then an empty
          // string.
          if (string.IsNullOrEmpty(pref.Value))
            pref.Value = !string.IsNullOrEmpty(pref.Default) ? pref.Default : string.Empty;

          if (_preferencesValue.ContainsKey(pref.Name))
            pref.Value = _preferencesValue[pref.Name];

          bool enableEdit = true;
          // A condition names another preference and the value it must hold; the named preference
          // must already be in the list, i.e. earlier in widget order, or editing is disabled.
          // Checkbox values compare as booleans, so "True" matches "true"; others compare as exact
          // strings. All conditions must hold.
          foreach (var condition in pref.Condition)
          {
            PreferenceInfo item = _OriginalPreferences.Where(nvp => nvp.Name == condition.Key).FirstOrDefault();
            if (item == null)
            {
              enableEdit = false;
            }
            else
            if (_OriginalPreferences.First(p1 => p1.Name == (condition.Key)).PreferenceType == PreferenceType.Checkbox)
              enableEdit = enableEdit && Convert.ToBoolean(item.Value) == Convert.ToBoolean(condition.Value);
            else
              enableEdit = enableEdit && item.Value == condition.Value;

            if (!enableEdit)
              break;
          }

          pref.EnableEdit = enableEdit;
          pref.PropertyChanged += PreferenceInfo_PropertyChanged;
          _OriginalPreferences.Add(pref);
        }
            }
    }

    private void PreferenceInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName != "Value")
        return;

      var pref = (PreferenceInfo)sender;
      if (pref == null)
        return;

      string value = pref.Value;
      // Color values are normalized to opaque HTML form, e.g. an ARGB color with alpha 128 and RGB
      // 255,0,0 is stored as "#FF0000".
      if (PreferenceType.Color == pref.PreferenceType)
      {
        ColorConverter colorConverter = new ColorConverter();
        Color color = (Color)colorConverter.ConvertFromString(value);
        color = Color.FromArgb(255, color.R, color.G, color.B);
        value = ColorTranslator.ToHtml(color);
      }
      // A value equal to one of the option values is stored as that option's key.
      if (pref.Options.ContainsValue(value))
      {
        value = pref.Options.FirstOrDefault(x => x.Value == value).Key;
      }
      // An unchanged override stops here, so no notifications fire.
      if (_preferencesValue.ContainsKey(pref.Name) && _preferencesValue[pref.Name] == value)
        return;
      _preferencesValue[pref.Name] = value;

      // Conditions are re-evaluated for every preference against the merged snapshot, which
      // already includes the new override.
      var oldPref = this.PreferencesValue;

      foreach (var p in _OriginalPreferences)
      {
        bool enableEdit = true;
        foreach (var condition in p.Condition)
        {
          var item = oldPref.Where(nvp => nvp.Name == condition.Key).FirstOrDefault();
          if (_OriginalPreferences.First(p1 => p1.Name == (condition.Key)).PreferenceType == PreferenceType.Checkbox)
            enableEdit = enableEdit && Convert.ToBoolean(item.Value) == Convert.ToBoolean(condition.Value);
          else
            enableEdit = enableEdit && item.Value == condition.Value;

          if (!enableEdit)
            break;
        }

        p.EnableEdit = enableEdit;
      }

      OnPropertyChanged("Preferences");
      OnPropertyChanged("PreviewBackgroundColor");
    }

    #endregion
    public override Playitem Clone()
    {
      // FilePath is assigned before PreferencesValue so copied pairs can match the loaded
      // preferences; if none loaded, they are kept as overrides.
      return new WidgetPlayitem()
      {
        Duration = this.Duration,
        FilePath = this.FilePath,
        LEDColorText = this.LEDColorText,
        PreferencesValue = this.PreferencesValue,
      };
    }
  }
}
