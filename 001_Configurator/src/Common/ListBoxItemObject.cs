namespace Configurator.Common
{
    /// <summary>
    /// The listbox shows ToString, which is the short message; Tag carries the full MessageObject.
    /// </summary>
    public class ListBoxItemObject
    {
        string message;
        MessageObject tag;

        public ListBoxItemObject(string msg, MessageObject mo)
        {
            message = msg;
            tag = mo;
        }

        /// <summary>
        /// Returns the string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return message;
        }

        /// <summary>
        /// Gets or sets the Tag property value.
        /// </summary>
        /// <value>The Tag property value.</value>
        public MessageObject Tag
        {
            get { return tag; }
            set { tag = value; }
        }
    }
}
