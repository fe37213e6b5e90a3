using System.ComponentModel;
using System;

namespace Apex.MVVM
{       
    /// <summary>
    /// Notifying Property class.  
    /// </summary>
    public class NotifyingProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyingProperty" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        public NotifyingProperty(string name, Type type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }   
        
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public Type Type { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }
    }

    /// <summary>
    /// Base class for view models that store property values in NotifyingProperty objects and raise
    /// PropertyChanged when SetValue sees a change.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {       
        /// <summary> Raised when a property on this object has a new value. </summary>
        public event PropertyChangedEventHandler PropertyChanged; 
        public virtual void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that a subscriber removed on another thread
            // between the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected object GetValue(NotifyingProperty notifyingProperty)
        {
            return notifyingProperty.Value;
        }
        protected void SetValue(NotifyingProperty notifyingProperty, object value, bool forceUpdate = false)
        {
            // Values are compared with reference equality on object. Setting forceUpdate raises
            // the notification even when the stored value is unchanged.
            if (notifyingProperty.Value != value || forceUpdate)
            {
                notifyingProperty.Value = value;
                NotifyPropertyChanged(notifyingProperty.Name);
            }
        }
    }
}
