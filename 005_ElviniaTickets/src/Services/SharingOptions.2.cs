using Xamarin.Essentials;

namespace Elvinia.Tickets.Services
{
	/// <summary>
	/// Custom covers content that is not text, a link or an image.
	/// </summary>
	public enum SharingItemKind 
	{
		Text,
		Link,
		Image,
		Custom
	}

	public enum ScreenshotFormat
	{
		Default,
		Png,
		Jpeg
	}
}
