/*
 * Plays a video URL with end-of-video and silent-mode options, stops playback, and raises Failed
 * or Finished.
 */
using System;

namespace Elvinia.Tickets.Services
{
	public interface IVideoPlayerService
	{
		void Play(string videoUrl, bool closeOnEnd = false, bool ignoreSilentMode = false);
		void Stop();
		event EventHandler Failed;
		event EventHandler Finished;
	}
}
