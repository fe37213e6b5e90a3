using System.Windows.Controls;

namespace ZennoLix.Sign.Utility.DataValidator
{
    /// <summary>
    /// Base of the project's validation rules: the message a failed check reports.
    /// </summary>
    public abstract class BaseValidator : ValidationRule
    {
        public string ErrorMessage { get; set; }
    }
}
