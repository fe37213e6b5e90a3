// Stand-in for the Awesomium HTML renderer (Awesomium.Windows.Forms), written from this program's callers:
// the Windows Forms host control. Like the stand-in core it shows a blank page for any Source.
using System;
using System.Drawing;

namespace Awesomium.Windows.Forms
{
    public class WebControl : System.Windows.Forms.Control
    {
        private Uri _source;

        public WebControl()
        {
            BackColor = Color.White;
        }

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                Invalidate();
            }
        }
    }
}
