using System.Collections.Generic;
using System.Windows.Controls;

namespace ZennoLix.Sign.Utility.DataValidator
{
    /// <summary>
    /// Keeps the validation errors a window reports through its Validation.Error event (bindings
    /// with NotifyOnValidationError), so the window can tell whether any input is still invalid.
    /// </summary>
    public class ValidationErrorHandler
    {
        private readonly HashSet<ValidationError> _errors = new HashSet<ValidationError>();

        public bool HasError
        {
            get { return _errors.Count > 0; }
        }

        public void ErrorUpdate(ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                _errors.Add(e.Error);
            else
                _errors.Remove(e.Error);
        }
    }
}
