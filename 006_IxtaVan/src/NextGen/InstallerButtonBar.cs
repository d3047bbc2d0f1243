namespace IxtaVan.NextGen
{
    /// <summary>
    /// Results of the wizard's button bar. The values are the Windows Installer answers
    /// (IDRETRY 4, IDIGNORE 5, IDCANCEL 2), since InstallMsi hands the FilesInUse result to the
    /// installer as such.
    /// </summary>
    public static class InstallerButtonBar
    {
        public enum DialogResult
        {
            RESULT_BTN_CANCEL = 2,
            RESULT_BTN_TRYAGAIN = 4,
            RESULT_BTN_NEXT = 5
        }
    }
}
