namespace IxtaVan
{
    /// <summary>
    /// Read access to the install-time properties (ManageInstallProperties) for code outside the engine.
    /// </summary>
    public interface ISIWWInstallInterface
    {
        string GetInstallAttribute(string AttributeName);
        bool IsAttributeSet(string AttributeName);
        string[] EnumAttributes();
    }

    /// <summary>
    /// Access to the user properties (ManageUserProperties) for code outside the engine.
    /// </summary>
    public interface ISIWWUserInterface
    {
        string GetUserAttribute(string AttributeName);
        bool SetUserAttribute(string AttributeName, string AttributeValue);
        bool SetUserAttribute(string AttributeName, string AttributeValue, bool bWriteLog);
        bool IsAttributeSet(string AttributeName);
    }
}
