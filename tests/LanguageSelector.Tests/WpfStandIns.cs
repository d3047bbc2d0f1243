// Stands in, for these tests only, for the parts of PresentationCore (ImageSource, BitmapImage) and of
// LanguageSelector.App (ExePath) that 004's model and view model use; Mono cannot load the real ones.
namespace System.Windows.Media
{
    public class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; }
    }
}

namespace LanguageSelector
{
    public static class App
    {
        public static string ExePath = System.AppDomain.CurrentDomain.BaseDirectory;
    }
}
