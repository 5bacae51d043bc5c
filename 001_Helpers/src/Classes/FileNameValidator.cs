/*
 * Validates an event name for a WPF binding: non-string input asks for a name, and strings are
 * rejected when IsInValidName finds them blank, padded with a space or holding a character no file
 * name may contain.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace Helpers.Classes
{
    public class FileNameValidator : ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (!(value is string str))
            {
                return new System.Windows.Controls.ValidationResult(false, $"Enter Event Name");
            }

            if (IsInValidName(str))
            {
                return new System.Windows.Controls.ValidationResult(false, $"Invalid Event Name");
            }

            return new System.Windows.Controls.ValidationResult(true, string.Empty);
        }

        public static bool IsInValidName(string value)
        {

            // Null, empty and whitespace-only names are all invalid, so "   " fails here.
            if (string.IsNullOrWhiteSpace(value))
            {
                return true;
            }

            // Only a literal leading or trailing space is checked, so " Gala" fails while "Summer
            // Gala" passes.
            if (value.StartsWith(" ", StringComparison.Ordinal) || value.EndsWith(" ", StringComparison.Ordinal))
            {
                return true;
            }

            return value.Any(f => Path.GetInvalidFileNameChars().Contains(f));

        }

    }

}
