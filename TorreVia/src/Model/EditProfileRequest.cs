namespace TorreVia.Model
{
    public class EditProfileRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// The English name of the user's country (CountryListItem.Name).
        /// </summary>
        public string Country { get; set; }
    }
}
