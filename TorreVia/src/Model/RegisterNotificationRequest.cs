/*
 * Carries a registration id and a PnsHandle value.
 */
namespace TorreVia.Model
{
    public class RegisterNotificationRequest
    {
        public string RegistrationId { get; set; }

        public string PnsHandle { get; set; }
    }
}
