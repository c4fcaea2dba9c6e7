using System.Globalization;
using System.Windows.Controls;

namespace talnelor
{
    /// <summary>
    /// The rule behind the "already exists" errors that the rename and snippet name boxes show.
    /// </summary>
    public class FileExistsValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var path = value as string;
            if (Library.FileOrDirectoryExists(path))
            {
                return new ValidationResult(false, TranslationProvider.Translate("rename-already-exists"));
            }
            return ValidationResult.ValidResult;
        }
    }
}
