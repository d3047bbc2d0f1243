namespace IxtaVan
{
    /// <summary>
    /// Feature tree of the WinForms feature form; nodes carry the feature state image and the
    /// FeatureNode in Tag.
    /// </summary>
    public class TriStateTreeView : System.Windows.Forms.TreeView
    {
    }
}
