/*
 * Plays a single video full screen with ExoPlayer, taking the media URI and a close-on-end flag
 * from the launching intent. The player is built and released at lifecycle points chosen by API
 * level. Between releases, the window index, position and play-when-ready state are kept in fields
 * and in the saved-instance bundle, so a new player resumes where the old one stopped. Progress is
 * reported to other components by local broadcasts for the finished and failed cases. A local stop
 * broadcast, the close button or the end of playback with close-on-end set all go through Stop.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.LocalBroadcastManager.Content;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Util;
using System;
using Android.Views;

namespace Elvinia.Tickets.Activities
{
    /// <summary>
    /// Rotation and screen-size changes are handled in place, so they do not recreate the activity
    /// or interrupt the player.
    /// </summary>
    [Activity(Label = "VideoPlayerActivity", Theme = "@style/MainTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class VideoPlayerActivity : AppCompatActivity, IPlaybackPreparer, IPlayerEventListener
    {
        /// <summary>
        /// Serves both as the intent extra name read in InitializePlayer and as the bundle key in
        /// OnSaveInstanceState.
        /// </summary>
        public const String KeyCloseOnEnd = "CloseOnEnd";

        private const String KeyPlayWhenReady = "PlayWhenReady";
        private const String KeyCurrentWindowIndex = "CurrentWindowIndex";
        private const String KeyPlaybackPosition = "PlaybackPosition";

        /// <summary>
        /// Passed to Util.GetUserAgent as the application name part of the HTTP user agent.
        /// </summary>
        private const String DefaultUserAgent = "userAgent";

        /// <summary>
        /// Shared by the data source factory and the adaptive track selection, so measured
        /// throughput feeds track choice.
        /// </summary>
        private readonly DefaultBandwidthMeter _bandwidthMeter = new DefaultBandwidthMeter();

        private Boolean _playWhenReady;
        private Boolean _closeOnEnd;
        private Int32 _currentWindow;
        private Int64 _playbackPosition;

        /// <summary>
        /// Carries the player's PlayWhenReady across a release and the next InitializePlayer;
        /// OnCreate resets it to true.
        /// </summary>
        private Boolean _shouldAutoPlay = true;

        private PlayerView _playerView;
        private SimpleExoPlayer _player;
        private ProgressBar _progressBar;
        private ImageButton _closeButton;

        private IDataSourceFactory _dataSourceFactory;
        private IMediaSource _mediaSource;

        private VideoPlayerActivityBroadcastReceiver _playerActivityBroadcastReceiver;

        /// <summary>
        /// Releases before finishing, so the player is gone even if lifecycle callbacks run late.
        /// </summary>
        public void Stop()
        {
            this.ReleasePlayer();
            this.Finish();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            this.SetContentView(Resource.Layout.ActivityAdVideoPlayer);

            _playerView = FindViewById<PlayerView>(Resource.Id.player_view);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.exo_progress);
            _closeButton = FindViewById<ImageButton>(Resource.Id.exo_close);

            _playerView.RequestFocus();

            // Restores state only on recreation; otherwise the position is cleared so playback
            // starts at the media's default position.
            if (savedInstanceState != null)
            {
                _closeOnEnd = savedInstanceState.GetBoolean(KeyCloseOnEnd, false);

                _playWhenReady = savedInstanceState.GetBoolean(KeyPlayWhenReady, false);
                _currentWindow = savedInstanceState.GetInt(KeyCurrentWindowIndex, 0);
                _playbackPosition = savedInstanceState.GetLong(KeyPlaybackPosition, 0L);
            }
            else
            {
                this.ClearStartPosition();
            }

            _shouldAutoPlay = true;

            var userAgent = Util.GetUserAgent(this, DefaultUserAgent);

            _dataSourceFactory = new DefaultDataSourceFactory(this, userAgent, _bandwidthMeter);

            // The receiver holds this activity and calls Stop on the stop action; OnDestroy
            // unregisters it.
            _playerActivityBroadcastReceiver = new VideoPlayerActivityBroadcastReceiver(this);
            var intentFilter = new IntentFilter("com.qualeren.tickets.STOP");

            LocalBroadcastManager.GetInstance(this).RegisterReceiver(_playerActivityBroadcastReceiver, intentFilter);

            _closeButton.Click += OnCloseButtonClick;
        }

        /// <summary>
        /// Drops the current player and position and swaps in the new intent; the next OnResume
        /// sees a null player and rebuilds from the new Data URI.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            this.ReleasePlayer();
            this.ClearStartPosition();
            
            this.Intent = intent;
        }

        /// <summary>
        /// Above API 23 the player lives from OnStart to OnStop, so it keeps playing while visible
        /// but paused, as in multi-window.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            if (Util.SdkInt > 23)
            {
                this.InitializePlayer();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            this.HideSystemUi();
            // At API 23 and below the player lives from OnResume to OnPause; the null check also
            // rebuilds after OnNewIntent on newer levels.
            if (Util.SdkInt <= 23 || _player == null)
            {
                this.InitializePlayer();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            if (Util.SdkInt <= 23)
            {
                this.ReleasePlayer();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (Util.SdkInt > 23)
            {
                this.ReleasePlayer();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The finally clears the receiver field even if unregistering throws.
            try
            {
                LocalBroadcastManager.GetInstance(this).UnregisterReceiver(_playerActivityBroadcastReceiver);
                _closeButton.Click -= OnCloseButtonClick;
            }
            finally
            {
                _playerActivityBroadcastReceiver = null;
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Captures the live player's state first; if the player is already released, the
            // fields still hold what ReleasePlayer stored.
            this.UpdateCurrentPosition();

            outState.PutBoolean(KeyCloseOnEnd, _closeOnEnd);

            outState.PutBoolean(KeyPlayWhenReady, _playWhenReady);
            outState.PutInt(KeyCurrentWindowIndex, _currentWindow);
            outState.PutLong(KeyPlaybackPosition, _playbackPosition);

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Builds a player only when none exists, reading the URI and close-on-end flag from the
        /// current intent. It then always seeks, if a start position is known, and prepares. Called
        /// again with a live player, as from PreparePlayback, it re-prepares the same source.
        /// </summary>
        private void InitializePlayer()
        {
            if (_player == null)
            {
                Android.Net.Uri uri = this.Intent.Data;
                
                _closeOnEnd = this.Intent.GetBooleanExtra(KeyCloseOnEnd, false);

                var trackSelectionFactory = new AdaptiveTrackSelection.Factory(_bandwidthMeter);
                var trackSelector = new DefaultTrackSelector(trackSelectionFactory);

                _player = ExoPlayerFactory.NewSimpleInstance(this, trackSelector);

                _playerView.Player = _player;

                _playerView.SetPlaybackPreparer(this);
                _player.AddListener(this);

                _player.PlayWhenReady = _shouldAutoPlay;

                var mediaSourceFactory = new ExtractorMediaSource.Factory(_dataSourceFactory);
                
                _mediaSource = mediaSourceFactory.CreateMediaSource(uri);
            }

            // Example: after recreation with window 0 and position 12000, this is true, so the
            // player seeks to 12 s and prepares without resetting position; after
            // ClearStartPosition the window is IndexUnset and prepare resets to the default
            // position.
            bool haveStartPosition = _currentWindow != C.IndexUnset;

            if (haveStartPosition)
            {
                _player.SeekTo(_currentWindow, _playbackPosition);
            }

            _player.Prepare(_mediaSource, !haveStartPosition, false);
        }

        /// <summary>
        /// Does nothing when no player exists, so Stop followed by OnPause or OnStop does not
        /// release twice.
        /// </summary>
        private void ReleasePlayer()
        {
            if (_player == null)
            {
                return;
            }

            // State is read before Release, since the fields are the only record once _player is
            // null.
            this.UpdateCurrentPosition();
            _shouldAutoPlay = _player.PlayWhenReady;

            if (_playerView != null)
            {
                // Detaches this activity as preparer so the view stops calling back for a released
                // player.
                _playerView.SetPlaybackPreparer(null);
            }

            _player.RemoveListener(this);
            _player.Release();
            _player = null;

            _mediaSource = null;
        }

        /// <summary>
        /// Leaves the fields untouched when no player exists, so previously saved values survive.
        /// </summary>
        private void UpdateCurrentPosition()
        {
            if (_player == null)
            {
                return;
            }

            _playbackPosition = _player.CurrentPosition;
            _currentWindow = _player.CurrentWindowIndex;
            _playWhenReady = _player.PlayWhenReady;
        }

        /// <summary>
        /// IndexUnset marks "no start position" for InitializePlayer; play-when-ready is reset to
        /// true.
        /// </summary>
        private void ClearStartPosition()
        {
            _playWhenReady = true;
            _currentWindow = C.IndexUnset;
            _playbackPosition = C.TimeUnset;
        }

        /// <summary>
        /// Enters sticky immersive full screen; it is reapplied on every OnResume.
        /// </summary>
        private void HideSystemUi()
        {
            _playerView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LowProfile |
                                                    SystemUiFlags.Fullscreen |
                                                    SystemUiFlags.LayoutHideNavigation |
                                                    SystemUiFlags.LayoutStable |
                                                    SystemUiFlags.HideNavigation |
                                                    SystemUiFlags.ImmersiveSticky);
        }

        #region Event handlers

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            Stop();
        }

        #endregion

        #region IPlaybackPreparer implementation

        /// <summary>
        /// PlayerView calls this to prepare playback again, for example when retrying after an
        /// error.
        /// </summary>
        public void PreparePlayback()
        {
            this.InitializePlayer();
        }

        #endregion

        #region IPlayerEventListener implementation

        /// <summary>
        /// The listener callbacks below are left empty; only OnPlayerError and OnPlayerStateChanged
        /// act.
        /// </summary>
        public void OnIsPlayingChanged(bool p0)
        {
            // Not used
        }

        public void OnPlaybackSuppressionReasonChanged(int p0)
        {
            // Not used
        }

        public void OnLoadingChanged(bool p0)
        {
            // Not used
        }

        public void OnPlaybackParametersChanged(PlaybackParameters p0)
        {
            // Not used
        }

        public void OnTimelineChanged(Timeline p0, int p1)
        {
            // Not used
        }

        /// <summary>
        /// Hides the spinner, then either restarts or keeps the position, and broadcasts the
        /// failure in both cases.
        /// </summary>
        public void OnPlayerError(ExoPlaybackException e)
        {
            _progressBar.Visibility = ViewStates.Gone;
            
            var isBehindLiveWindow = IsBehindLiveWindow(e);

            // Falling behind a live window clears the position, so InitializePlayer re-prepares
            // the existing player with a position reset to the default.
            if (isBehindLiveWindow)
            {
                this.ClearStartPosition();
                this.InitializePlayer();
            }
            else
            {
                // For other errors, the current position is kept so a later retry resumes from it.
                this.UpdateCurrentPosition();
            }

            var broadcastIntent = new Intent("com.qualeren.tickets.FAILED");
            LocalBroadcastManager.GetInstance(this).SendBroadcast(broadcastIntent);
        }

        public void OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
            switch (playbackState)
            {
                // Idle and buffering both show the spinner; only ready and ended hide it.
                case Com.Google.Android.Exoplayer2.Player.StateIdle:
                case Com.Google.Android.Exoplayer2.Player.StateBuffering:
                    _progressBar.Visibility = ViewStates.Visible;
                    
                    break;
                case Com.Google.Android.Exoplayer2.Player.StateReady:
                    _progressBar.Visibility = ViewStates.Gone;
                    
                    break;
                // Broadcasts the finish first, then closes only if the intent asked for
                // close-on-end, which defaults to false.
                case Com.Google.Android.Exoplayer2.Player.StateEnded:
                    _progressBar.Visibility = ViewStates.Gone;

                    var broadcastIntent = new Intent("com.qualeren.tickets.FINISHED");
                    LocalBroadcastManager.GetInstance(this).SendBroadcast(broadcastIntent);

                    if (_closeOnEnd)
                    {
                        this.Stop();
                    }

                    break;
            }
        }

        public void OnPositionDiscontinuity(int p0)
        {
            // Not used
        }

        public void OnRepeatModeChanged(int p0)
        {
            // Not used
        }

        public void OnSeekProcessed()
        {
            // Not used
        }

        public void OnShuffleModeEnabledChanged(bool p0)
        {
            // Not used
        }

        public void OnTimelineChanged(Timeline p0, Java.Lang.Object p1, int p2)
        {
            // Not used
        }

        public void OnTracksChanged(Com.Google.Android.Exoplayer2.Source.TrackGroupArray p0, Com.Google.Android.Exoplayer2.Trackselection.TrackSelectionArray p1)
        {
            // Not used
        }

        #endregion

        /// <summary>
        /// Only source-type errors qualify; the cause chain is walked until a
        /// BehindLiveWindowException is found or the chain ends.
        /// </summary>
        private static bool IsBehindLiveWindow(ExoPlaybackException e)
        {
            if (e.Type != ExoPlaybackException.TypeSource)
            {
                return false;
            }

            Java.Lang.Throwable cause = e.SourceException;
            while (cause != null)
            {
                if (cause is BehindLiveWindowException)
                {
                    return true;
                }

                cause = cause.Cause;
            }

            return false;
        }

        /// <summary>
        /// The parameterless constructor lets the framework instantiate the receiver; the instance
        /// built in OnCreate is given the activity. OnReceive calls Stop without inspecting the
        /// intent.
        /// </summary>
        [BroadcastReceiver(Exported = false)]
        [IntentFilter(new[] { "com.qualeren.tickets.STOP" })]
        private class VideoPlayerActivityBroadcastReceiver : BroadcastReceiver
        {
            public VideoPlayerActivityBroadcastReceiver()
            {
            }

            public VideoPlayerActivityBroadcastReceiver(VideoPlayerActivity videoPlayerActivity)
            {
                this.VideoPlayerActivity = videoPlayerActivity;
            }

            private VideoPlayerActivity VideoPlayerActivity { get; }

            public override void OnReceive(Context context, Intent intent)
            {
                this.VideoPlayerActivity.Stop();
            }
        }
    }
}
