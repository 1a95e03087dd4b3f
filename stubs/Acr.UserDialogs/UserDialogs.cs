// Stand-in for Acr.UserDialogs (written from TorreVia's calls): loading indicators and toasts. It keeps
// what a phone would show: the loading indicators up now (newest last) and the toasts shown so far,
// which the phone stand-in reads (UserDialogsState) and prints with the screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public enum ToastPosition { Bottom, Top }

    public interface IProgressDialog : IDisposable
    {
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        IDisposable Toast(ToastConfig cfg);
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }

        public string Message { get; }
        public string Icon { get; set; }
        public TimeSpan Duration { get; private set; } = TimeSpan.FromSeconds(3);
        public ToastPosition Position { get; private set; } = ToastPosition.Bottom;

        public ToastConfig SetDuration(int millis) { Duration = TimeSpan.FromMilliseconds(millis); return this; }

        public ToastConfig SetPosition(ToastPosition position) { Position = position; return this; }
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogsState();

        /// <summary>The Android entry point (MainActivity passes itself); nothing to bind here.</summary>
        public static void Init(object activity) { }
    }

    /// <summary>What the dialogs show now; the phone stand-in reads it through UserDialogs.Instance.</summary>
    public class UserDialogsState : IUserDialogs
    {
        readonly List<Progress> loadings = new List<Progress>();
        readonly List<ToastConfig> toasts = new List<ToastConfig>();

        /// <summary>Titles of the loading indicators that are up, oldest first.</summary>
        public IReadOnlyList<string> LoadingTitles { get { lock (loadings) return loadings.Select(x => x.Title).ToList(); } }

        /// <summary>The toasts shown so far (the last 20), oldest first.</summary>
        public IReadOnlyList<ToastConfig> Toasts { get { lock (toasts) return toasts.ToList(); } }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var progress = new Progress(this, title);
            if (show) lock (loadings) loadings.Add(progress);
            return progress;
        }

        public IDisposable Toast(ToastConfig cfg)
        {
            lock (toasts)
            {
                toasts.Add(cfg);
                if (toasts.Count > 20) toasts.RemoveAt(0);
            }
            return new Progress(null, null);
        }

        sealed class Progress : IProgressDialog
        {
            readonly UserDialogsState owner;
            public string Title { get; }

            public Progress(UserDialogsState owner, string title) { this.owner = owner; Title = title; }

            public void Dispose()
            {
                if (owner != null) lock (owner.loadings) owner.loadings.Remove(this);
            }
        }
    }
}
