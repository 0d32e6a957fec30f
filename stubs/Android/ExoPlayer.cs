// Stand-in for the Android device/SDK surface (ExoPlayer 2.11: Com.Google.Android.Exoplayer2.*): a player that
// keeps its media, position and play-when-ready state and tells its listeners, on the main thread, of its state.
// The device has no video decoder, so a prepared player stays buffering and its position does not move.
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;

namespace Com.Google.Android.Exoplayer2
{
    public static class C
    {
        public const int IndexUnset = -1;
        public const long TimeUnset = long.MinValue + 1;
    }

    public static class Player
    {
        public const int StateIdle = 1;
        public const int StateBuffering = 2;
        public const int StateReady = 3;
        public const int StateEnded = 4;
    }

    public interface IPlayer : global::Android.Runtime.IJavaObject
    {
        bool PlayWhenReady { get; set; }

        long CurrentPosition { get; }

        int CurrentWindowIndex { get; }
    }

    public interface IPlaybackPreparer : global::Android.Runtime.IJavaObject
    {
        void PreparePlayback();
    }

    public interface IPlayerEventListener : global::Android.Runtime.IJavaObject
    {
        void OnIsPlayingChanged(bool isPlaying);

        void OnLoadingChanged(bool isLoading);

        void OnPlaybackParametersChanged(PlaybackParameters playbackParameters);

        void OnPlaybackSuppressionReasonChanged(int playbackSuppressionReason);

        void OnPlayerError(ExoPlaybackException error);

        void OnPlayerStateChanged(bool playWhenReady, int playbackState);

        void OnPositionDiscontinuity(int reason);

        void OnRepeatModeChanged(int repeatMode);

        void OnSeekProcessed();

        void OnShuffleModeEnabledChanged(bool shuffleModeEnabled);

        void OnTimelineChanged(Timeline timeline, int reason);

        void OnTimelineChanged(Timeline timeline, Java.Lang.Object manifest, int reason);

        void OnTracksChanged(TrackGroupArray trackGroups, TrackSelectionArray trackSelections);
    }

    public class PlaybackParameters : Java.Lang.Object
    {
    }

    public abstract class Timeline : Java.Lang.Object
    {
    }

    public class ExoPlaybackException : Java.Lang.Exception
    {
        public const int TypeSource = 0;

        public ExoPlaybackException(int type, Java.IO.IOException sourceException)
            : base(sourceException?.Message, sourceException)
        {
            Type = type;
        }

        public int Type { get; }

        public Java.IO.IOException SourceException => Cause as Java.IO.IOException;
    }

    public static class ExoPlayerFactory
    {
        public static SimpleExoPlayer NewSimpleInstance(Context context, TrackSelector trackSelector)
        {
            // The context and the track selector are ignored in this stub.
            return new SimpleExoPlayer();
        }
    }

    public class SimpleExoPlayer : Java.Lang.Object, IPlayer
    {
        private readonly List<IPlayerEventListener> _listeners = new List<IPlayerEventListener>();
        private IMediaSource _mediaSource;
        private int _state = Player.StateIdle;

        internal SimpleExoPlayer()
        {
        }

        /// <summary>
        /// In ExoPlayer, changing this value notifies listeners through OnPlayerStateChanged. This
        /// stub only stores the value and tells no listener.
        /// </summary>
        public bool PlayWhenReady { get; set; }

        public long CurrentPosition { get; private set; }

        public int CurrentWindowIndex { get; private set; }

        public void AddListener(IPlayerEventListener listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveListener(IPlayerEventListener listener)
        {
            _listeners.Remove(listener);
        }

        /// <summary>
        /// ExoPlayer reports a seek to its listeners through OnPositionDiscontinuity and
        /// OnSeekProcessed. This stub only stores the window index and position, and tells no
        /// listener.
        /// </summary>
        public void SeekTo(int windowIndex, long positionMs)
        {
            CurrentWindowIndex = windowIndex;
            CurrentPosition = positionMs;
        }

        public void Prepare(IMediaSource mediaSource, bool resetPosition, bool resetState)
        {
            // This stub keeps the media source but never reads from it. The resetState argument is
            // ignored.
            _mediaSource = mediaSource;
            if (resetPosition)
            {
                SeekTo(0, 0);
            }
            SetState(Player.StateBuffering);
        }

        public void Release()
        {
            _mediaSource = null;
            _state = Player.StateIdle;
            _listeners.Clear();
        }

        private void SetState(int state)
        {
            _state = state;
            foreach (var listener in _listeners.ToArray())
            {
                MainThread.Post(() =>
                {
                    if (_listeners.Contains(listener))
                    {
                        listener.OnPlayerStateChanged(PlayWhenReady, state);
                    }
                });
            }
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource : global::Android.Runtime.IJavaObject
    {
    }

    public class ExtractorMediaSource : Java.Lang.Object, IMediaSource
    {
        private readonly Upstream.IDataSourceFactory _dataSourceFactory;
        private readonly global::Android.Net.Uri _uri;

        private ExtractorMediaSource(Upstream.IDataSourceFactory dataSourceFactory, global::Android.Net.Uri uri)
        {
            _dataSourceFactory = dataSourceFactory;
            _uri = uri;
        }

        public class Factory : Java.Lang.Object
        {
            private readonly Upstream.IDataSourceFactory _dataSourceFactory;

            public Factory(Upstream.IDataSourceFactory dataSourceFactory)
            {
                _dataSourceFactory = dataSourceFactory;
            }

            public ExtractorMediaSource CreateMediaSource(global::Android.Net.Uri uri)
            {
                return new ExtractorMediaSource(_dataSourceFactory, uri);
            }
        }
    }

    public class TrackGroupArray : Java.Lang.Object
    {
    }

    public class BehindLiveWindowException : Java.IO.IOException
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public interface ITrackSelectionFactory : global::Android.Runtime.IJavaObject
    {
    }

    public abstract class TrackSelector : Java.Lang.Object
    {
    }

    public class DefaultTrackSelector : TrackSelector
    {
        private readonly ITrackSelectionFactory _trackSelectionFactory;

        public DefaultTrackSelector(ITrackSelectionFactory trackSelectionFactory)
        {
            _trackSelectionFactory = trackSelectionFactory;
        }
    }

    public class AdaptiveTrackSelection : Java.Lang.Object
    {
        public class Factory : Java.Lang.Object, ITrackSelectionFactory
        {
            private readonly Upstream.IBandwidthMeter _bandwidthMeter;

            public Factory(Upstream.IBandwidthMeter bandwidthMeter)
            {
                _bandwidthMeter = bandwidthMeter;
            }
        }
    }

    public class TrackSelectionArray : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IDataSourceFactory : global::Android.Runtime.IJavaObject
    {
    }

    public interface ITransferListener : global::Android.Runtime.IJavaObject
    {
    }

    public interface IBandwidthMeter : global::Android.Runtime.IJavaObject
    {
    }

    public class DefaultBandwidthMeter : Java.Lang.Object, IBandwidthMeter, ITransferListener
    {
    }

    public class DefaultDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        private readonly string _userAgent;
        private readonly ITransferListener _listener;

        public DefaultDataSourceFactory(Context context, string userAgent, ITransferListener listener)
        {
            _userAgent = userAgent;
            _listener = listener;
        }
    }
}

namespace Com.Google.Android.Exoplayer2.UI
{
    public class PlayerView : global::Android.Widget.FrameLayout
    {
        private IPlaybackPreparer _playbackPreparer;

        public PlayerView(Context context)
            : base(context)
        {
        }

        public IPlayer Player { get; set; }

        public void SetPlaybackPreparer(IPlaybackPreparer playbackPreparer)
        {
            _playbackPreparer = playbackPreparer;
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class Util
    {
        public static int SdkInt => (int)global::Android.OS.Build.VERSION.SdkInt;

        public static string GetUserAgent(Context context, string applicationName)
        {
            // ExoPlayer's user agent puts "/" and the app's version name after the application
            // name. This stub leaves the version name out.
            return $"{applicationName} (Linux;Android {(global::Android.OS.Build.VERSION.Release)}) ExoPlayerLib/2.11.8";
        }
    }
}
