/*
 * Builds the header cell for each group in the schedules list. A bold label shows the group's Key
 * inside a padded, shaded stack, and the stack sits in a fixed-height cell.
 */
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using MobileControls;
using MobileControls.Common.Constants;
using Prism;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreVia.Common;

namespace TorreVia.Views
{
    public partial class SchedulesList : ContentPage, IInitialize
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The lambda runs each time a header cell is created, so every group gets its own
            // label and layout rather than sharing one instance.
            return new DataTemplate(() =>
            {
                var headerLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14d,
                    TextColor = Color.FromHex("#253241"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The label is hidden from screen readers because the layout below announces the
                // same Key. Without this, each header would be read twice.
                AutomationProperties.SetIsInAccessibleTree(headerLabel, false);
                headerLabel.SetBinding(Label.TextProperty, "Key");

                var headerLayout = new StackLayout
                {
                    Padding = new Thickness(16d, 20d, 16d, 20d),
                    BackgroundColor = Color.FromHex("#F2F2F6"),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                AutomationProperties.SetIsInAccessibleTree(headerLayout, true);
                headerLayout.SetBinding(AutomationProperties.NameProperty, "Key");
                headerLayout.Children.Add(headerLabel);

                // With 20 units of padding above and 20 below, the 60-unit height leaves about 20
                // units for the 14-size label.
                return new ViewCell
                {
                    Height = 60d,
                    View = headerLayout
                };
            });
        }
    }
}
