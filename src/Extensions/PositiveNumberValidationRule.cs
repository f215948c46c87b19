/*
 * Validates text typed into a bound WPF field as a positive number of the type named by
 * ValidationType, optionally allowing zero.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;

namespace RealOptionsTool.Extensions
{
    class PositiveNumberValidationRule : ValidationRule
    {
        public Type ValidationType { get; set; }
        public bool CanBeZero { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;
            // A null or non-string value counts as length zero and fails as empty.
            int valueLength = stringValue == null ? 0 : stringValue.Length;

            if (valueLength <= 0)
                return new ValidationResult(false, "Field cannot be empty.");

            // Only the type names Double and Int32 are recognised, and ValidationType has to be
            // set before validation runs.
            switch (ValidationType.Name)
            {
                case "Double":
                    double resultDouble;
                    // Parsing uses the current thread's culture and NumberStyles.Any, not the
                    // cultureInfo argument. With CanBeZero an input of 0 passes; without it, 0
                    // fails. Negatives fail either way.
                    if (!double.TryParse(stringValue, System.Globalization.NumberStyles.Any, Thread.CurrentThread.CurrentCulture, out resultDouble) || (CanBeZero && resultDouble < 0) || !CanBeZero && resultDouble <= 0)
                        return new ValidationResult(false, "Please insert valid positive decimal number.");
                    break;
                case "Int32":
                    int resultInt;
                    if (!int.TryParse(stringValue, System.Globalization.NumberStyles.Any, Thread.CurrentThread.CurrentCulture, out resultInt) || (CanBeZero && resultInt < 0) || (!CanBeZero && resultInt <= 0))
                        return new ValidationResult(false, "Please insert valid positive integer number.");
                    break;
                default:
                    return new ValidationResult(false, "Type of field is missing.");
            }
            return new ValidationResult(true, null);
        }
    }
}
