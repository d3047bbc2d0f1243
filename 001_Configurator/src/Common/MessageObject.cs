/*
 * Holds one status message with optional product, feature, user, action, type and detail fields,
 * and renders it as one line of text.
 */
using System;
using System.Text;

namespace Configurator.Common
{
    public class MessageObject
    {
        public string ProductName;
        public string FeatureName;
        public string UserName;
        public string LongMessage;
        public DateTime Time;
        public string ShortMessage;
        public string Action;
        public string MessageType;

        public MessageObject(string _shortmsg, DateTime _tim)
        {
            ShortMessage = _shortmsg;
            Time = _tim;
        }

        /// <summary>
        /// Leaves Time at DateTime.MinValue unless a parser sets it; XmlMessageHandling sets Time
        /// only when a time element is present.
        /// </summary>
        public MessageObject() { }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Null fields are skipped with their labels, but ShortMessage is always appended, so a
            // null ShortMessage adds just a space.
            sb.Append(Time.ToLongTimeString() + " ");

            if (ProductName != null)
            {
                sb.Append("Product: " + ProductName + " ");
            }

            if (FeatureName != null)
            {
                sb.Append("Feature: " + FeatureName + " ");
            }

            if (MessageType != null)
            {
                sb.Append("MessageType:" + MessageType + " ");
            }

            sb.Append(ShortMessage + " ");

            if (Action != null)
            {
                sb.Append("Action: " + Action + " ");
            }

            if (UserName != null)
            {
                sb.Append("User: " + UserName + " ");
            }

            if (LongMessage != null)
            {
                sb.Append("Info: " + LongMessage + " ");
            }

            return sb.ToString();
        }
    }
}
