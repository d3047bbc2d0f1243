using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace IxtaVan.NextGen.Resources
{
    public static class Utils
    {
        /// <summary>
        /// Loads a branding image; a relative path is taken from the setup program's folder. The
        /// file is read at once, so it stays unlocked. A missing file throws FileNotFoundException,
        /// which the callers catch.
        /// </summary>
        public static BitmapImage LoadWFPImageFromPath(string path)
        {
            string full = Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            if (!File.Exists(full))
                throw new FileNotFoundException(full + " not found", full);
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(full);
            image.EndInit();
            return image;
        }
    }
}
