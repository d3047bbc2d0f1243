using System;

namespace IxtaVan
{
    /// <summary>
    /// One background call of a feature-cost or file-copy method, with the handle to wait on.
    /// </summary>
    public class Async_SetFeatureCosts
    {
        public delegate void DelSetFeaturesAndCosts(bool doingModify);

        public DelSetFeaturesAndCosts SetFC;
        public IAsyncResult iarsfc;

        public Async_SetFeatureCosts(DelSetFeaturesAndCosts setFC)
        {
            SetFC = setFC;
        }
    }
}
