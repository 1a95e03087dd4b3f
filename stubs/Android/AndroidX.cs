// Stands in for AndroidX: AppCompatActivity (with its support fragment manager), fragments and dialog
// fragments (a shown dialog is listed in its manager until dismissed), and NotificationCompat.Builder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        AndroidX.Fragment.App.FragmentManager fragments;
        public AndroidX.Fragment.App.FragmentManager SupportFragmentManager => fragments ??= new AndroidX.Fragment.App.FragmentManager(this);
    }
}

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        FragmentManager children;
        internal Context Context { get; set; }
        public int Id { get; internal set; }
        public string Tag { get; internal set; }
        public View View { get; internal set; }
        public bool IsDetached { get; internal set; }
        public FragmentManager ChildFragmentManager => children ??= new FragmentManager(Context);

        /// <summary>Builds the fragment's views (called when it is shown).</summary>
        protected virtual View OnCreateView(Context context) => null;
        internal void Create(Context context) { Context = context; View = OnCreateView(context); }
    }

    public class DialogFragment : Fragment, IDialogInterface
    {
        FragmentManager manager;

        public bool IsShowing => manager != null;

        /// <summary>Shows the dialog now: its views exist when this returns.</summary>
        public void ShowNow(FragmentManager manager, string tag)
        {
            Tag = tag;
            Create(manager.Context);
            this.manager = manager;
            manager.Add(this);
            OnShown();
        }

        protected virtual void OnShown() { }

        public void Dismiss()
        {
            if (manager == null) return;
            manager.Remove(this);
            manager = null;
            OnDismissed();
        }

        protected virtual void OnDismissed() { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(Context context) { Context = context; }
        internal Context Context { get; }

        /// <summary>The fragments shown, the newest last (dialogs among them).</summary>
        public IList<Fragment> Fragments { get { lock (fragments) return fragments.ToList(); } }

        internal void Add(Fragment f) { lock (fragments) fragments.Add(f); }
        internal void Remove(Fragment f) { lock (fragments) fragments.Remove(f); }

        public Fragment FindFragmentById(int id) { lock (fragments) return fragments.LastOrDefault(f => f.Id == id); }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction();
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly List<Action> ops = new List<Action>();
        bool committed;

        /// <summary>
        /// Only a flag changes here. A real detach also tears down the fragment's view hierarchy,
        /// and attach rebuilds it.
        /// </summary>
        public FragmentTransaction Detach(Fragment fragment) { ops.Add(() => fragment.IsDetached = true); return this; }
        public FragmentTransaction Attach(Fragment fragment) { ops.Add(() => fragment.IsDetached = false); return this; }

        public void CommitNow()
        {
            if (committed) throw new Java.Lang.IllegalStateException("commit already called");
            committed = true;
            foreach (var op in ops) op();
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// Every call returns the same Notification, so a setter called after Build changes one
            /// already built. AndroidX builds a new Notification on each call.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}
