/*
 * Renders a Xamarin.Forms view into an image file in a ViewScreenshots folder under the temporary
 * directory, through a storage abstraction. SaveScreenshot resolves size and format options,
 * creates or replaces the file, and hands its stream to RenderViewToImage. That method writes
 * nothing in this class and is virtual for subclasses. CleanUp deletes the whole folder, and
 * CreateFile recreates it when needed. WaitForImages lets a subclass wait until images inside the
 * view have finished loading.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BaseTools.XamarinForms.UI.Extensions;
using Xamarin.Forms;
using File = XamStorage.IFile;
using Directory = XamStorage.IFolder;

namespace Elvinia.Tickets.Services
{
    public class ScreenshotCreationOptions
    {
        /// <summary>
        /// -1 means no size was requested. PrepareOptions then copies the view's own size request
        /// instead.
        /// </summary>
        public double RequestedWidth { get; set; } = -1;

        public double RequestedHeight { get; set; } = -1;

        /// <summary>
        /// Unknown has the same value as Default, so either lets the file extension choose the
        /// format.
        /// </summary>
        public ScreenshotFormat ImageFormat { get; set; } = ScreenshotFormat.Unknown;

        public ScreenshotCreationOptions Clone()
        {
            // Shallow copy, so PrepareOptions can fill in values without changing the caller's
            // object.
            return (ScreenshotCreationOptions)MemberwiseClone();
        }
    }

    public class ViewScreenshotUtility
    {
        private const string DirectoryName = "ViewScreenshots";
        protected readonly XamStorage.IFileSystem FileSystem;

        private string FilesDirectory { get; set; }
        private Directory _screenshotsDirectory;

        public ViewScreenshotUtility(XamStorage.IFileSystem fileSystem)
        {
            FileSystem = fileSystem;

            // Full path of the screenshots folder. CreateScreenshotsFolder splits it back into
            // parent path and folder name.
            FilesDirectory = Path.Combine(Path.GetTempPath(), DirectoryName);
            CleanUp();
        }

        /// <summary>
        /// Deletes the whole screenshots folder and every error is ignored. If no handle is held
        /// yet, it first opens or creates the folder so there is something to delete. The next
        /// CreateFile recreates the folder.
        /// </summary>
        public async Task CleanUp()
        {
            try
            {
                if (_screenshotsDirectory == null)
                {
                    await CreateScreenshotsFolder();
                }

                if (_screenshotsDirectory != null)
                {
                    await _screenshotsDirectory.DeleteAsync();
                    _screenshotsDirectory = null;
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        public async Task<string> SaveScreenshot(View view, string fileName, ScreenshotCreationOptions options = null)
        {
            // Sizes given in options are written onto the view itself before rendering.
            options = PrepareOptions(view, fileName, options);

            // An existing file with the same name is replaced.
            var file = await CreateFile(fileName);
            using (var stream = await file.OpenAsync(XamStorage.FileAccess.ReadAndWrite))
            {
                await RenderViewToImage(view, stream, options);
            }

            return file.Path;
        }

        private static ScreenshotCreationOptions PrepareOptions(View view, string fileName, ScreenshotCreationOptions options)
        {
            options = options == null ? new ScreenshotCreationOptions() : options.Clone();
            // Non-negative requests override the view's size requests, and negative ones are
            // filled from the view instead. Example: width 300 with the default height sets
            // WidthRequest to 300 and takes HeightRequest from the view, which is -1 if the view
            // never set it.
            if (options.RequestedWidth >= 0)
            {
                view.WidthRequest = options.RequestedWidth;
            }
            if (options.RequestedHeight >= 0)
            {
                view.HeightRequest = options.RequestedHeight;
            }
            if (options.RequestedWidth < 0)
            {
                options.RequestedWidth = view.WidthRequest;
            }
            if (options.RequestedHeight < 0)
            {
                options.RequestedHeight = view.HeightRequest;
            }

            // Only .jpg and .jpeg, in any letter case, select JPEG. Any other extension, or none,
            // selects PNG. For example, "poster.JPG" gives Jpeg.
            if (options.ImageFormat == ScreenshotFormat.Unknown)
            {
                var extension = Path.GetExtension(fileName);
                extension = extension?.ToLower();
                if (extension == ".jpg" || extension == ".jpeg")
                {
                    options.ImageFormat = ScreenshotFormat.Jpeg;
                }
                else
                {
                    options.ImageFormat = ScreenshotFormat.Png;
                }
            }

            return options;
        }

        /// <summary>
        /// Writes nothing to the stream here. It is virtual so a platform subclass can supply the
        /// rendering.
        /// </summary>
        protected virtual Task RenderViewToImage(View view, Stream stream, ScreenshotCreationOptions options)
        {
            return Task.FromResult(false);
        }

        private async Task<Directory> CreateScreenshotsFolder()
        {
            var parent = Path.GetDirectoryName(FilesDirectory);
            var screenshotsFolder = Path.GetFileName(FilesDirectory);
            var parentFolder = await FileSystem.GetFolderFromPathAsync(parent);
            // OpenIfExists reuses a folder left from an earlier run instead of failing.
            _screenshotsDirectory = await parentFolder.CreateFolderAsync(screenshotsFolder, XamStorage.CreationCollisionOption.OpenIfExists);
            return _screenshotsDirectory;
        }

        protected virtual async Task<File> CreateFile(string fileName)
        {
            if (_screenshotsDirectory == null)
            {
                _screenshotsDirectory = await CreateScreenshotsFolder();
            }

            return await _screenshotsDirectory.CreateFileAsync(fileName, XamStorage.CreationCollisionOption.ReplaceExisting);
        }

        /// <summary>
        /// Waits until every Image under the view that was loading at the start has raised an
        /// IsLoading change. Each handler lowers a shared counter, so with three loading images the
        /// third change completes the wait.
        /// </summary>
        protected async Task WaitForImages(View view)
        {
            var imageViews = view.GetVisualDescendants().Where(v => v is Image).ToArray();
            if (imageViews.Length > 0)
            {
                var index = 0;
                var imagesWaiter = new TaskCompletionSource<bool>();
                foreach (var v in imageViews)
                {
                    var imageView = (Image) v;
                    if (imageView.IsLoading)
                    {
                        index++;
                        imageView.PropertyChanged += (s, args) =>
                        {
                            if (args.PropertyName == Image.IsLoadingProperty.PropertyName)
                            {
                                index--;
                                if (index == 0)
                                {
                                    imagesWaiter.TrySetResult(true);
                                }
                            }
                        };
                    }
                }
                // With no image loading, nothing would ever lower the counter, so the wait is
                // skipped.
                if (index > 0)
                {
                    await imagesWaiter.Task;
                }
                else
                {
                    imagesWaiter.TrySetResult(true);
                }
            }
        }
    }
}
