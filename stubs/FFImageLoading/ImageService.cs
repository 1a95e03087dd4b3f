// Stands in for FFImageLoading's core (assembly FFImageLoading): the image service the app initialises with
// its configuration and asks to preload its compiled image resources. This host decodes no pixels (the phone
// shows an image by its source name), so a preload has nothing to load ahead of time.
namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        Config.Configuration configuration = new Config.Configuration();

        public void Initialize(Config.Configuration configuration) => this.configuration = configuration;

        public Work.TaskParameter LoadCompiledResource(string resourceName) => new Work.TaskParameter(resourceName);
    }

    public static class TaskParameterExtensions
    {
        public static void Preload(this Work.TaskParameter parameters) { }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
        public bool VerbosePerformanceLogging { get; set; }
        public bool VerboseMemoryCacheLogging { get; set; }
        public bool VerboseLoadingCancelledLogging { get; set; }
        public bool FadeAnimationForCachedImages { get; set; } = true;
    }
}

namespace FFImageLoading.Work
{
    /// <summary>One image load: here, the name of the compiled resource it loads.</summary>
    public class TaskParameter
    {
        public TaskParameter(string path) => Path = path;

        public string Path { get; }
    }

    /// <summary>A transformation applied to a loaded image.</summary>
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Helpers.Exif
{
    // The app only imports this namespace; a type must exist for the namespace to exist.
    internal static class ExifNamespace
    {
    }
}
