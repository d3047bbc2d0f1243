namespace IxtaVan
{
    using System.Windows.Forms;

    /// <summary>
    /// Defines the <see cref="ShowWaitCursor" />
    /// </summary>
    internal class ShowWaitCursor
    {
        /// <summary>
        /// Gets or sets the Previous
        /// </summary>
        private Cursor Previous = Cursors.Default;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowWaitCursor"/> class.
        /// </summary>
        public ShowWaitCursor()
        {
            Previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>
        /// The Finalize
        /// </summary>
        ~ShowWaitCursor()
        {
            Close();
        }

        /// <summary>
        /// The Close
        /// </summary>
        public void Close()
        {
            Cursor.Current = Previous;
        }
    }
}
