namespace IxtaVan
{
    /// <summary>
    /// Wrapper object to store the Msi method-return-status.
    /// </summary>
    public class MsiResult
    {
        /// <summary>
        /// Holds the raw status code exactly as given; nothing here interprets it.
        /// </summary>
        private uint resultval;

        public uint Result
        {
            get
            {
                return resultval;
            }
        }

        public MsiResult(uint _val)
        {
            resultval = _val;
        }
    }
}
