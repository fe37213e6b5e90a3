namespace Apex.MVVM
{
    /// <summary>
    /// Class CancelCommandEventArgs.
    /// </summary>
    /// <seealso cref="Apex.MVVM.CommandEventArgs" />
    public class CancelCommandEventArgs : CommandEventArgs
    {        
        /// <summary>
        /// Gets or sets a value indicating whether [cancel].
        /// </summary>
        /// <value><c>true</c> if [cancel]; otherwise, <c>false</c>.</value>
        public bool Cancel { get; set; }        

    }
}
