/*
 * Presents one slide setting for editing. It keeps its own SlideSetting and lists the slide's
 * interactivity settings as InteractivityInfo wrappers ordered by index. A new slide starts with
 * composite content holding one default activity, and Thumbnail reads from that default activity.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;


using Drawing = System.Drawing;

using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager.Utility
{
    public class SlideInfo
    {
        public Guid UUID
        {
            get
            {
                if (_setting == null) return Guid.Empty;
                return _setting.UUID;
            }
        }
        public Drawing.Image Thumbnail
        {
            get
            {
                if (_setting != null && _setting.DefaultActivity != null)
                {
                    // Clones the default activity's thumbnail and disposes the original, so the
                    // caller owns the result. It returns null when there is no setting, no default
                    // activity or no image.
                    using(var thumbnail = _setting.DefaultActivity.Thumbnail)
                    {
                        if(thumbnail != null)
                        {
                            return thumbnail.Clone() as Drawing.Image;
                        }
                    }
                }
                return null;
            }
        }

        public int Duration
        {
            get
            {
                if (_setting == null) return 0;
                return _setting.Duration;
            }
            set
            {
                _setting.Duration = value;
            }
        }
        public ObservableCollection<InteractivityInfo> Interactivity
        {
            get { return _interactivity; }
        }

        //Private
        private SlideSetting _setting;
        private ObservableCollection<InteractivityInfo> _interactivity = new ObservableCollection<InteractivityInfo>();
   

        /// <summary>
        /// The default activity added here is the one Thumbnail reads later.
        /// </summary>
        public SlideInfo()
        {
            _setting = new SlideSetting();

            var composite = new Composite();
            composite.Add(new DefaultActivitySetting());
            _setting.Content = composite;
        }
        public SlideInfo(SlideSetting s)
        {
            // Works on s.Clone() rather than on s, so edits through this object are not made on
            // the caller's setting.
            _setting = s.Clone() as SlideSetting;

            // Only decorators that are InteractivitySetting become entries; each wrapper shares
            // its setting with the cloned content.
            var decorators = Component.GetComponentList<Decorator>(_setting.Content);
            var interactives = new List<InteractivityInfo>();
            foreach (var decorator in decorators)
            {
                if (decorator is InteractivitySetting)
                {
                    interactives.Add(new InteractivityInfo(decorator as InteractivitySetting));
                }
            }
            // OrderBy is stable, so entries with equal InteractivityIndex keep the order in which
            // the decorators were listed.
            foreach (var act in interactives.OrderBy(a => a.InteractivityIndex))
            {
                _interactivity.Add(act);
            }
        }
    }
}
