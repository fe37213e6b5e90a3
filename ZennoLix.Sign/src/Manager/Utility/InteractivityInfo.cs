/*
 * Wraps an InteractivitySetting and exposes its fields as properties, so callers read and write
 * the setting through this object. Each getter falls back to a fixed default when no setting is
 * held, while setters write straight through and need a non-null setting. Thumbnail, Clone and
 * Duplicate each hand back new objects built from the setting's own.
 */
using System;
using System.Drawing;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager.Utility
{
    public class InteractivityInfo
    {
        /// <summary>
        /// Held by reference: the setting passed to the constructor is the object every setter
        /// changes.
        /// </summary>
        private InteractivitySetting _setting;

        /// <summary>
        /// Exposes the model's InteractivityIndex_None, which InteractivityIndex also returns when
        /// no setting is held.
        /// </summary>
        public static int InteractivityIndexNone
        {
            get { return Model.InteractivitySetting.InteractivityIndex_None; }
        }
        public static double DefaultBlinkInterval
        {
            get { return Model.InteractivitySetting.DefaultBlinkInterval; }
        }

        public InteractivityInfo(Model.InteractivitySetting setting)
        {
            _setting = setting;
        }

        /// <summary>
        /// Builds a fresh setting with the given id, so an instance made this way always has a
        /// setting.
        /// </summary>
        public InteractivityInfo(Guid id)
        {
            _setting = new InteractivitySetting(id);
        }

        public System.Guid UUID
        {
            get
            {
                if (_setting == null) { return Guid.Empty; }
                return _setting.UUID;
            }
        }
        public String Name
        {
            get
            {
                if (_setting == null) { return String.Empty; }
                return _setting.Name;
            }
            set
            {
                _setting.Name = value;
            }
        }
        public InteractivityMode Mode
        {
            get
            {
                if (_setting == null) { return InteractivityMode.BUTTON; }
                return _setting.Mode;
            }
            set
            {
                _setting.Mode = value;
            }
        }
        public int InteractivityIndex
        {
            get
            {
                if (_setting == null) { return Model.InteractivitySetting.InteractivityIndex_None; }
                return _setting.InteractivityIndex;
            }
            set
            {
                _setting.InteractivityIndex = value;
            }
        }
        public bool Interruptable
        {
            get
            {
                if (_setting == null) { return true; }
                return _setting.Interruptable;
            }
            set
            {
                _setting.Interruptable = value;
            }
        }
        public PlaybackBehavior Behavior
        {
            get
            {
                if (_setting == null) { return PlaybackBehavior.Once; }
                return _setting.Behavior;
            }
            set
            {
                _setting.Behavior = value;
            }
        }

        public ButtonEffect ButtonEffect
        {
            get
            {
                if (_setting == null) { return ButtonEffect.Blink; }
                return _setting.ButtonEffect;
            }
            set
            {
                _setting.ButtonEffect = value;
            }
        }
        public double ButtonEffectBlinkInterval
        {
            get
            {
                if (_setting == null) { return Model.InteractivitySetting.DefaultBlinkInterval; }
                return _setting.ButtonEffectBlinkInterval;
            }
            set
            {
                _setting.ButtonEffectBlinkInterval = value;
            }
        }

        public bool ButtonEffectApplyToAll
        {
            get
            {
                if (_setting == null) { return true; }
                return _setting.ButtonEffectApplyToAll;
            }
            set
            {
                _setting.ButtonEffectApplyToAll = value;
            }
        }
        public Image Thumbnail
        {
            get
            {
                if (_setting != null)
                {
                    // The setting's image is disposed as soon as it has been cloned, so the caller
                    // owns the returned copy and must dispose it. The result is null when there is
                    // no setting or no image.
                    using(var thumbnail = _setting.Thumbnail)
                    {
                        if(thumbnail != null)
                        {
                            return (thumbnail as Image).Clone() as Image;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Clone and Duplicate each call the same-named method on the setting and wrap its result
        /// in a new instance; both need a non-null setting.
        /// </summary>
        public InteractivityInfo Clone()
        {
            return new InteractivityInfo(_setting.Clone() as InteractivitySetting);
        }
        public InteractivityInfo Duplicate()
        {
            return new InteractivityInfo(_setting.Duplicate() as InteractivitySetting);
        }
    }
}
