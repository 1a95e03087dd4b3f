/*
 * Request with one flag: whether the user agreed to logging.
 */
namespace TorreVia.Model
{
    public class UpdateLoggingPreferencesRequest
    {
        public bool AgreedToLogging { get; set; }
    }
}
