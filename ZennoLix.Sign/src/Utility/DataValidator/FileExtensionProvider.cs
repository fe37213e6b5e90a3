using System.Collections.Generic;
using System.Windows;

namespace ZennoLix.Sign.Utility.DataValidator
{
    /// <summary>
    /// Carries the accepted file extensions (without the dot) to a FileExtensionValidator. A
    /// validation rule is not part of the element tree, so the list is bound here, on a Freezable,
    /// which takes part in binding when declared as a resource.
    /// </summary>
    public class FileExtensionProvider : Freezable
    {
        public static readonly DependencyProperty FileExtensionsProperty = DependencyProperty.Register(
            "FileExtensions", typeof(IEnumerable<string>), typeof(FileExtensionProvider), new PropertyMetadata(new string[0]));

        public IEnumerable<string> FileExtensions
        {
            get { return (IEnumerable<string>)GetValue(FileExtensionsProperty); }
            set { SetValue(FileExtensionsProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new FileExtensionProvider();
        }
    }
}
