using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZennoLix.Sign.Model.Playloops;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Model of the add-web-media dialog: the address(es) of images or videos on a web server and
    /// the account to fetch them with. An address is accepted when it is an absolute http(s) or
    /// ftp URL whose file extension is one of the allowed media kinds.
    /// </summary>
    public class AddMediaURLViewModel : INotifyPropertyChanged
    {
        private static readonly string[] c_Schemes = new string[] { Uri.UriSchemeHttp, Uri.UriSchemeHttps, Uri.UriSchemeFtp };

        private readonly List<WebMediaPlayitem.WebMediaType> _mediaTypes;
        private readonly bool _allowMultipleURL;
        private string _urlText = string.Empty;
        private string _username = string.Empty;
        private string _password = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <param name="mediaTypes">the kinds of media the zone takes</param>
        /// <param name="allowMultipleURL">whether one address per line may be entered</param>
        public AddMediaURLViewModel(IEnumerable<WebMediaPlayitem.WebMediaType> mediaTypes, bool allowMultipleURL)
        {
            _mediaTypes = new List<WebMediaPlayitem.WebMediaType>(mediaTypes ?? Enumerable.Empty<WebMediaPlayitem.WebMediaType>());
            _allowMultipleURL = allowMultipleURL;
        }

        public bool AllowMultipleURL
        {
            get { return _allowMultipleURL; }
        }

        /// <summary>
        /// The text typed by the user; one address, or one per line when several are allowed.
        /// </summary>
        public string URLText
        {
            get { return _urlText; }
            set
            {
                _urlText = value ?? string.Empty;
                OnPropertyChanged("URLText");
                OnPropertyChanged("IsValid");
                OnPropertyChanged("ErrorMessage");
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value ?? string.Empty;
                OnPropertyChanged("Username");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value ?? string.Empty;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// The extensions the zone takes, e.g. "jpg, jpeg, png".
        /// </summary>
        public string SupportedExtensions
        {
            get { return string.Join(", ", WebMediaPlayitem.GetWebMediaFileExtension(_mediaTypes).Distinct()); }
        }

        /// <summary>
        /// The entered addresses, blank lines left out; only the first when several are not allowed.
        /// </summary>
        public IEnumerable<string> MediaURLs
        {
            get
            {
                var urls = _urlText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(u => u.Trim())
                    .Where(u => u.Length > 0);
                return _allowMultipleURL ? urls.ToList() : urls.Take(1).ToList();
            }
        }

        public bool IsValid
        {
            get { return MediaURLs.Any() && MediaURLs.All(IsAcceptableURL); }
        }

        /// <summary>
        /// Why the entry is not accepted; empty when it is.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                var urls = MediaURLs;
                if (!urls.Any())
                {
                    return string.Empty;
                }
                var wrong = urls.FirstOrDefault(u => !IsAcceptableURL(u));
                return wrong == null ? string.Empty : string.Format("\"{0}\" is not a supported media address ({1}).", wrong, SupportedExtensions);
            }
        }

        public bool IsAcceptableURL(string text)
        {
            Uri url;
            if (!Uri.TryCreate(text, UriKind.Absolute, out url) || !c_Schemes.Contains(url.Scheme))
            {
                return false;
            }
            var type = WebMediaPlayitem.GetWebMediaType(url);
            return type != WebMediaPlayitem.WebMediaType.Unknown && _mediaTypes.Contains(type);
        }
    }
}
