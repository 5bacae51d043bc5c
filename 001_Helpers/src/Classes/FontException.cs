/*
 * Raised when a font's TTF download URL cannot be resolved.
 */
namespace Helpers.Classes
{

    public class FontException : System.Exception
    {
        public FontException(string message):base(message){ }
    }

}
