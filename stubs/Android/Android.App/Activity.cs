// Stand-in for Xamarin.Android's Android.App.Activity: the screen the system creates, starts and
// sends the back key to. The device plays the system: it calls PerformCreate, PerformStart and
// OnBackPressed as Android calls onCreate, onStart and onBackPressed.
using System;
using Android.OS;

namespace Android.App
{
    public class Activity
    {
        /// <summary>
        /// True once Finish has been called: the activity is closing and the app is left.
        /// </summary>
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Raised when the activity finishes (the system then shows the home screen).
        /// </summary>
        public event EventHandler Finished;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        /// <summary>
        /// The back key when nothing in the activity handles it: the activity finishes.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Finished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// What the system does when it launches the activity (onCreate).
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        /// <summary>
        /// What the system does when the activity becomes visible (onStart).
        /// </summary>
        public void PerformStart()
        {
            OnStart();
        }
    }
}
