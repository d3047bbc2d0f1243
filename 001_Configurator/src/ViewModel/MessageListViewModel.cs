/*
 * Turns a list of message objects into display rows that carry the product, feature, user, time,
 * short text and action of each message. The constructor only stores the messages and starts an
 * empty row list. GetMessageDetails must be called before messageDetailModelList holds anything;
 * it then sets a red background on error rows.
 */
using Configurator.Common;
using Configurator.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Configurator.Model;


namespace Configurator.ViewModel
{
    public class MessageListViewModel : ViewModelBase
    {
        #region "Private Variables"
       
        private List<FeaturePluginCollection> m_plugIns;
        #endregion
        #region "Propertys"

        /// <summary>
        /// Starts empty and is filled only by GetMessageDetails.
        /// </summary>
        public List<MessageListModel> messageDetailModelList;
        /// <summary>
        /// May be null, in which case GetMessageDetails adds no rows.
        /// </summary>
        public List<MessageObject> m_MessageObjectCollection;
      
        #endregion

        public MessageListViewModel(List<FeaturePluginCollection> productPlugins, List<MessageObject> messageObjectCollection)
            :base(productPlugins)
        {
            CustomLogger.LogTrace("Constructor MessageListViewModel Begin");
         
            this.m_plugIns = productPlugins;          
            this.messageDetailModelList = new List<MessageListModel>();
            this.m_MessageObjectCollection = messageObjectCollection;
            CustomLogger.LogTrace("Constructor MessageListViewModel End");
        }

        /// <summary>
        /// Adds one row per message, in collection order. It appends without clearing, so calling
        /// it twice duplicates every row.
        /// </summary>
        public void GetMessageDetails()
        {
            CustomLogger.LogTrace("Function GetMessageDetails Begin");
            if (this.m_MessageObjectCollection != null)
            {
                foreach (MessageObject message in this.m_MessageObjectCollection)
                {
                    MessageListModel messageDetailModel = new MessageListModel();
                    // Tag holds the source message object itself.
                    messageDetailModel.Tag = message;
                    messageDetailModel.ProductName = message.ProductName;
                    messageDetailModel.FeatureName = message.FeatureName;
                    messageDetailModel.UserName = message.UserName;
                    // Keeps only the time of day, formatted for the current culture; the date part
                    // is dropped.
                    messageDetailModel.Time = message.Time.ToLongTimeString();
                    messageDetailModel.ShortMessage = message.ShortMessage;                   
                    messageDetailModel.Action = message.Action;
                    // ToLower makes the match case-insensitive, so "Warning" or "ERROR" also
                    // match. Types other than these two get no background here. A null MessageType
                    // throws at this call.
                    if(message.MessageType.ToLower() == "warning")
                    {
                        SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(255, 183, 141, 0));
                        CustomLogger.LogTrace("Function GetMessageDetails : Message Type Warning with Yellow Background");
                    }
                    else if(message.MessageType.ToLower() == "error")
                    {
                        // Error rows get the shared red brush.
                        messageDetailModel.BackGroundColor = Brushes.Red;
                        CustomLogger.LogTrace("Function GetMessageDetails :  Message Type error with Red Background");
                    }
                    this.messageDetailModelList.Add(messageDetailModel);
                }
            }          
            CustomLogger.LogTrace("Function GetMessageDetails End");
        }
    }

}
