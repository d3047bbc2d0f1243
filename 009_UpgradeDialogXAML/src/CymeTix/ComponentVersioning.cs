/*
 * Groups the component's name and version strings as constants in a sealed class that cannot be
 * instantiated.
 */
namespace CymeTix
{
    using System.Runtime.CompilerServices;

    #region ComponentVersioningAssemblyAttributes

    public sealed class ComponentVersioning
    {
        public const string ComponentVersion = "0008";
        public const string ComponentMaintenanceVersion = "0000";
        public const string ComponentName = "InstallSource";

        private ComponentVersioning() { }
    }
    #endregion ComponentVersioningAssemblyAttributes
}
