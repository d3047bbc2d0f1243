namespace IxtaVan
{
    /// <summary>
    /// Copies a folder with all its files and subfolders, overwriting files already there.
    /// </summary>
    public static class CopyDirectory
    {
        public static void Copy(string source, string target)
        {
            System.IO.Directory.CreateDirectory(target);
            foreach (string file in System.IO.Directory.GetFiles(source))
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)), true);
            foreach (string dir in System.IO.Directory.GetDirectories(source))
                Copy(dir, System.IO.Path.Combine(target, System.IO.Path.GetFileName(dir)));
        }
    }
}
