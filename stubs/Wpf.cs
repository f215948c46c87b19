// Stand-in for the few WPF types that the app's code outside its windows uses, so that the tests
// build and run under Mono, where WPF is not there. Only the tests compile this file.
using System;
using System.Globalization;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }
}

namespace System.Windows.Media.Effects { }
namespace System.Printing { }
namespace System.Windows.Xps { }
namespace System.Windows.Xps.Serialization { }
namespace System.Windows.Xps.Packaging { }
namespace System.Windows.Documents.Serialization { }

namespace System.Windows.Input
{
    public static class CommandManager
    {
#pragma warning disable CS0067 // WPF raises it on its own schedule; nothing does here.
        public static event EventHandler RequerySuggested;
#pragma warning restore CS0067
    }
}

namespace System.Windows.Controls
{
    public abstract class ValidationRule
    {
        public abstract ValidationResult Validate(object value, CultureInfo cultureInfo);
    }

    public class ValidationResult
    {
        public ValidationResult(bool isValid, object errorContent)
        {
            IsValid = isValid;
            ErrorContent = errorContent;
        }

        public bool IsValid { get; }
        public object ErrorContent { get; }
    }
}
