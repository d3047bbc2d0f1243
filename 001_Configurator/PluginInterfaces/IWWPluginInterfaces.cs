namespace IWWPluginInterfaces
{
    /// <summary>
    /// Implemented by plug-ins beside SYTERELPluginInterfaces.SYTERELFeature: Initialize runs once
    /// all plug-ins have loaded.
    /// </summary>
    public interface IWWFeature
    {
        void Initialize();

        bool ConfigurationAllowed { get; }
    }

    /// <summary>
    /// The same message builder under this contract's name.
    /// </summary>
    public class CreateMessage : SYTERELPluginInterfaces.CreateMessage
    {
        public CreateMessage(string product, string feature)
            : base(product, feature)
        {
        }
    }
}
