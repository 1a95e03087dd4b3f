using System.Collections.Generic;

namespace TorreVia.Model
{
    /// <summary>
    /// Result of the day picker: the periods of FromDay are to be copied to each of ToDays.
    /// </summary>
    public class CopyToDaysPopupResult
    {
        public short FromDay { get; set; }
        public List<short> ToDays { get; set; }
    }
}
