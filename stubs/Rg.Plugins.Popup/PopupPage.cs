// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage shown over the current page through
// PopupNavigation. A tap on its background closes it when CloseWhenBackgroundIsClicked is true; the
// back button closes it unless OnBackButtonPressed returns true.
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>A tap outside the popup's content (the platform calls this).</summary>
        public Task SendBackgroundClick() =>
            CloseWhenBackgroundIsClicked && PopupNavigation.Instance.PopupStack.Contains(this)
                ? PopupNavigation.Instance.RemovePageAsync(this)
                : Task.CompletedTask;

        /// <summary>False: the back button closes the popup. A popup returns true to stay open.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
