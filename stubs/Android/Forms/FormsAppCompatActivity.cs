// Stands in for Xamarin.Forms' FormsAppCompatActivity: LoadApplication makes the app current and shows its
// main page (renderers made through the Registrar), and the activity's lifecycle runs the app's OnStart,
// OnSleep and OnResume at Android's times (started after create, stopped after pause, restarted after stop).
// Back goes to the modal page on top, then to the main page, and finishes the activity when nothing takes it.
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        enum State { None, Create, Start, Resume, Pause, Stop, Restart, Destroy }

        Xamarin.Forms.Application application;
        State previous, current;

        protected FormsAppCompatActivity() { }

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The app this activity shows (null until LoadApplication).</summary>
        public Xamarin.Forms.Application FormsApplication => application;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(new FrameLayout(this));
            Move(State.Create);
        }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            this.application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.PropertyChanged += ApplicationPropertyChanged;
            application.ModalPushed += (s, e) => Platform.Show(this, application);
            application.ModalPopped += (s, e) => Platform.Show(this, application);
            if (Intent?.Action == Intent.ActionView && Intent.Data != null)
                application.SendOnAppLinkRequestReceived(new Uri(Intent.DataString));
            Platform.Show(this, application);
        }

        void ApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage)) Platform.Show(this, application);
        }

        protected override void OnStart() { base.OnStart(); Move(State.Start); }
        protected override void OnResume()
        {
            base.OnResume();
            Move(State.Resume);
            // The window is attached after the first resume: the page on screen appears then.
            if (!HasResumed && application != null) { HasResumed = true; Platform.Show(this, application); }
            HasResumed = true;
        }

        internal bool HasResumed { get; private set; }
        protected override void OnPause() { base.OnPause(); Move(State.Pause); }
        protected override void OnStop() { base.OnStop(); Move(State.Stop); }
        protected override void OnRestart() { base.OnRestart(); Move(State.Restart); }

        protected override void OnDestroy()
        {
            if (application != null) application.PropertyChanged -= ApplicationPropertyChanged;
            base.OnDestroy();
            Move(State.Destroy);
        }

        protected override void OnNewIntent(Intent intent) => base.OnNewIntent(intent);
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) => base.OnActivityResult(requestCode, resultCode, data);

        async void Move(State next)
        {
            previous = current;
            current = next;
            if (application == null) return;
            if (previous == State.Create && current == State.Start) application.SendStart();
            else if (previous == State.Restart && current == State.Start) application.SendResume();
            else if (previous == State.Pause && current == State.Stop) await application.SendSleepAsync();
        }

        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            if (main != null)
            {
                var modal = main.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                {
                    if (!modal.SendBackButtonPressed()) _ = main.Navigation.PopModalAsync();
                    return;
                }
                if (main.SendBackButtonPressed()) return;
            }
            base.OnBackPressed();
        }
    }
}
