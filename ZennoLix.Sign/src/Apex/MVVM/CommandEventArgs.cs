using System;

namespace Apex.MVVM
{    
    
    /// <summary>
    /// Class CommandEventArgs.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        /// <value>The parameter.</value>
        public object Parameter { get; set; }        

    }
}
