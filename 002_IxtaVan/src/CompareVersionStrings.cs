namespace IxtaVan
{
    /// <summary>
    /// Compares two dotted version strings field by field ("1.2.3" against "1.10"); only the
    /// first given number of fields count, missing fields count as 0.
    /// </summary>
    public class CompareVersionStrings
    {
        readonly string first;
        readonly string second;
        readonly int fields;

        public CompareVersionStrings(string first, string second, int fields)
        {
            this.first = first;
            this.second = second;
            this.fields = fields;
        }

        /// <summary>
        /// -1 when the first version is lower, 0 when equal, 1 when higher.
        /// </summary>
        public int Comparison()
        {
            string[] a = (first ?? string.Empty).Split('.');
            string[] b = (second ?? string.Empty).Split('.');
            for (int i = 0; i < fields; i++)
            {
                long x = Field(a, i), y = Field(b, i);
                if (x != y)
                    return x < y ? -1 : 1;
            }
            return 0;
        }

        static long Field(string[] parts, int i)
        {
            long v;
            return (i < parts.Length && long.TryParse(parts[i].Trim(), out v)) ? v : 0;
        }
    }
}
