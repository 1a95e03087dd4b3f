// Stand-in for Rg.Plugins.Popup's PopupNavigation: the real stack of open popups, in front of the
// app's pages (the platform shows PopupStack through IPopupPlatform). Push sends Appearing, removal Disappearing and Popped.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>
        /// Only Popped is declared here; Rg's IPopupNavigation also has Pushing, Pushed and Popping
        /// events, so nothing can listen for those in this stub.
        /// </summary>
        event EventHandler<PopupNavigationEventArgs> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    /// <summary>The platform's part (Rg.Plugins.Popup.Android registers it): it puts a pushed popup on the screen
    /// through its renderer, and takes it off when it is removed.</summary>
    public interface IPopupPlatform
    {
        Task AddAsync(PopupPage page);

        Task RemoveAsync(PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public event EventHandler<PopupNavigationEventArgs> Popped;

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (_stack) return _stack.ToArray(); }
            }

            /// <summary>
            /// animate is ignored here: the popup is put on screen at once, whereas Rg plays the
            /// page's Animation when animate is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (_stack)
                {
                    if (_stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already.");
                    _stack.Add(page);
                }
                page.Parent = Application.Current;
                var shown = DependencyService.Get<IPopupPlatform>()?.AddAsync(page);
                page.SendAppearing();
                return shown ?? Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage top;
                lock (_stack)
                {
                    if (_stack.Count == 0) throw new IndexOutOfRangeException("There is no page in PopupStack.");
                    top = _stack[_stack.Count - 1];
                }
                return RemovePageAsync(top, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                if (PopupStack.Count == 0) throw new IndexOutOfRangeException("There is no page in PopupStack.");
                while (PopupStack.Count > 0) await PopAsync(animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                lock (_stack)
                    if (!_stack.Remove(page)) throw new InvalidOperationException("The page is not in PopupStack.");
                page.SendDisappearing();
                var hidden = DependencyService.Get<IPopupPlatform>()?.RemoveAsync(page);
                page.Parent = null;
                Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                return hidden ?? Task.CompletedTask;
            }
        }
    }
}
