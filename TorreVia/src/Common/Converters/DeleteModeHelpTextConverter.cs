/*
 * Picks screen-reader help for a notification row from the delete mode of the page passed as the
 * converter parameter. That page's BindingContext must be a NotificationsPageViewModel. Any other
 * parameter gives an empty string. ConvertBack is not supported.
 */
using TorreVia.Views;
using System;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class DeleteModeHelpTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is NotificationsPage page)
            {
                var param = (ViewModels.NotificationsPageViewModel)page.BindingContext;

                if (param.InDeleteMode)
                {
                    // In delete mode the bound value is the row's selected flag. True gives
                    // Selected followed by DoubleTapToUnselect; false gives DoubleTapToSelect.
                    return (bool)value ? Resx.ScreenReaderLanguageResources.Selected + " " + Resx.ScreenReaderLanguageResources.DoubleTapToUnselect : Resx.ScreenReaderLanguageResources.DoubleTapToSelect;
                }
                else
                {
                    return Resx.ScreenReaderLanguageResources.DoubleTapToOpenNotification;
                }
            }
            else
                return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
