/*
 * Empty DatePicker subclass that adds no members or behavior of its own.
 */
using Xamarin.Forms;

namespace TorreVia.Controls
{
    public class CustomiOSDatePicker : DatePicker
    {
        public CustomiOSDatePicker()
        {
        }
    }
}
