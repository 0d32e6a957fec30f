/*
 * Opens video playback in VideoPlayerActivity and turns what the player reports back into .NET
 * events. The constructor registers one PlayerEventsReceiver with the in-process broadcast manager
 * for the failed and finished actions. Play starts the activity with an intent, and Stop sends the
 * stop action through the same manager. The receiver maps each broadcast it gets to this service's
 * Failed or Finished event.
 */
using System;
using Android.App;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;
using Elvinia.Tickets.Activities;

namespace Elvinia.Tickets.Services
{
    public class DroidVideoPlayerService : IVideoPlayerService
    {
        private const string StopAction = "com.qualeren.tickets.STOP";
        private const string FailedAction = "com.qualeren.tickets.FAILED";
        private const string FinishedAction = "com.qualeren.tickets.FINISHED";

        public DroidVideoPlayerService()
        {
            // The receiver holds this instance, so each broadcast it gets raises this instance's
            // events.
            var receiver = new PlayerEventsReceiver(this);
            var broadcastManager = LocalBroadcastManager.GetInstance(Application.Context);
            broadcastManager.RegisterReceiver(receiver, new IntentFilter(FailedAction));
            broadcastManager.RegisterReceiver(receiver, new IntentFilter(FinishedAction));
        }

        public event EventHandler Failed;
        public event EventHandler Finished;

        public void Play(string videoUrl, bool closeOnEnd = false, bool ignoreSilentMode = false)
        {
            var intent = new Intent(Application.Context, typeof(VideoPlayerActivity));
            // The URL becomes the intent's data URI, and the activity reads the video address from
            // it.
            intent.SetData(Android.Net.Uri.Parse(videoUrl));
            intent.PutExtra(VideoPlayerActivity.KeyCloseOnEnd, closeOnEnd);
            // Application.Context is not an activity, and Android requires the NewTask flag when
            // an activity is started from such a context.
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        public void Stop()
        {
            // Broadcasts are sent locally, so they reach only receivers in this process that
            // registered for StopAction.
            LocalBroadcastManager.GetInstance(Application.Context).SendBroadcast(new Intent(StopAction));
        }

        private class PlayerEventsReceiver : BroadcastReceiver
        {
            private readonly DroidVideoPlayerService _service;

            public PlayerEventsReceiver(DroidVideoPlayerService service)
            {
                _service = service;
            }

            /// <summary>
            /// Only the failed and finished actions were registered, so any action other than
            /// FailedAction raises Finished. When no one has subscribed, the ?. skips the call.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                (intent.Action == FailedAction ? _service.Failed : _service.Finished)?.Invoke(_service, EventArgs.Empty);
            }
        }
    }
}
