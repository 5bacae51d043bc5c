/*
 * Describes a success or failure outcome with a message. The success factory sets the message to
 * empty and the failure factory sets it to the given text. Neither factory sets AdditionalData, so
 * it stays null.
 */
namespace Helpers.Classes
{
    public class ValidationResult
    {
        public bool IsSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public string AdditionalData { get; set; } // @deprecated replaced by validateSubscriptionResult

        public static ValidationResult GetSuccessfulValidationResult()
        {
            return new ValidationResult() { IsSuccessful = true, ErrorMessage = string.Empty };
        }

        public static ValidationResult GetFailedValidationResult(string errorMessage)
        {
            return new ValidationResult() { IsSuccessful = false, ErrorMessage = errorMessage };
        }
    }
}
