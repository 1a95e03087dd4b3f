namespace TorreVia.Model
{
    /// <summary>
    /// wrapper of data for populating decimal zones dropdown
    /// </summary>
    public class TemperatureCarouselItem
    {
        /// <summary>
        /// One choice in the temperature picker: the text shown and the integer value behind it.
        /// </summary>
        public string DisplayText { get; set; }

        public int Value { get; set; }
    }
}
