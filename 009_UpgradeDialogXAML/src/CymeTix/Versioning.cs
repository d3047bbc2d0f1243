namespace CymeTix
{
    using System.Runtime.CompilerServices;

    #region BuildVersioningAssemblyAttributes

    public sealed class Versioning
    {
        public const string Company = "Ixvoto Systems, Inc.";
        public const string Product = "";
        public const string Copyright = "(c) 2013 Ixvoto Systems, Inc.";
        public const string Trademark = "Galleto and ArchestrA are trademarks of Ixvoto Systems, Inc.";
        public const string Configuration = "Release";

        /// <summary>
        /// The build numbers are strings rather than integers, so leading zeros are kept exactly as
        /// written. Because they are const, callers compile the values in and must be rebuilt after
        /// a change.
        /// </summary>
        public const string BuildNumber = "0968";
        public const string BuildMaintenanceNumber = "0";

        private Versioning() { }
    }
    #endregion BuildVersioningAssemblyAttributes
}
