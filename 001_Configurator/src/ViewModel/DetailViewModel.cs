/*
 * Holds the detail view's state for one message and steps through a list of messages, asking the
 * user before wrapping at either end. GetCurrentMessageObjectList must run first: it records the
 * starting message and copies the entries of the main window's message collection into a private
 * list. GetNextMessage and GetPreviousMessage then find the current message in that list and move
 * one place. Each move ends in FillTheForm, which rebuilds m_MessageDetailModel from the chosen
 * message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Configurator.Common;
using Configurator.Model;
using Configurator.Core;
using NGConfigurator.View;

namespace Configurator.ViewModel
{
    class DetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced as a whole by FillTheForm each time a message is shown, and null until the
        /// first non-null message is filled.
        /// </summary>
        public MessageDetailModel m_MessageDetailModel;
        /// <summary>
        /// Copy of the window's message collection that navigation indexes into; while it is empty,
        /// both navigation methods do nothing.
        /// </summary>
        private List<MessageObject> CurrentListCollection;
        /// <summary>
        /// Its position is looked up with IndexOf on every step rather than stored as an index.
        /// </summary>
        private MessageObject CurrentMessageObject;
        /// <summary>
        /// Title of the wrap-around confirmation dialogs.
        /// </summary>
        private string caption = Program.resourceManager.GetMessage("DetailViewTitle");
        /// <summary>
        /// Kept so GetCurrentMessageObjectList can cast it to the configurator view and read its
        /// message collection.
        /// </summary>
        private Window ConfiuratorWindow;

        /// <summary>
        /// constructor
        /// </summary>
        public DetailViewModel(List<FeaturePluginCollection> ProductPlugins, Window mainWindow)
            : base(ProductPlugins)
        {
            CustomLogger.LogTrace("Constructor DetailViewModel Begin");
            ConfiuratorWindow = mainWindow;
            CurrentListCollection = new List<MessageObject>();
            CustomLogger.LogTrace("Constructor DetailViewModel End");
        }

        /// <summary>
        /// Method to fill the value in the controls
        /// </summary>
        internal void FillTheForm(MessageObject mo)
        {
            CustomLogger.LogTrace("Function FillTheForm Begin");
            // A null message leaves the previous detail model in place.
            if (mo != null)
            {
                MessageDetailModel ml = new MessageDetailModel();
                // Date and time become two display strings, using the current culture's short date
                // and long time formats.
                ml.Date = mo.Time.ToShortDateString();
                ml.Time = mo.Time.ToLongTimeString();
                ml.ProductName = mo.ProductName;
                ml.FeatureName = mo.FeatureName;
                ml.UserName = mo.UserName;
                ml.Action = mo.Action;
                ml.ShortMessage = mo.ShortMessage;
                ml.LongMessage = mo.LongMessage;
                this.m_MessageDetailModel = ml;
            }

            CustomLogger.LogTrace("Function FillTheForm End");
        }

        /// <summary>
        /// Method to get the current message and the list of messages
        /// </summary>
        internal void GetCurrentMessageObjectList(MessageObject mo)
        {
            CustomLogger.LogTrace("Function GetCurrentMessageObjectList Begin");
            if (mo != null)
            {
                this.CurrentMessageObject = mo;
                var configuratorView = ConfiuratorWindow as NGConfigurator.View.Configurator;
                // Entries are appended to whatever the list already holds.
                foreach (MessageObject m_mo in configuratorView.m_MessageObjectCollection)
                {
                    CurrentListCollection.Add(m_mo);
                }
            }

            CustomLogger.LogTrace("Function GetCurrentMessageObjectList End");
        }

        /// <summary>
        /// Method to get the next occurence of message.
        /// </summary>
        public void GetNextMessage()
        {
            CustomLogger.LogTrace("Function GetPreviousMessage Begin");
            if (CurrentListCollection.Count != 0)
            {
                int index = CurrentListCollection.IndexOf(CurrentMessageObject);
                // At the first entry the user is asked whether to wrap: with three messages, Yes
                // jumps to index 2, while No keeps index 0 and refills the same message. Otherwise
                // the step goes back one, so index 2 becomes 1.
                if (index == 0 && index != -1)
                {
                    string notice = Program.resourceManager.GetMessage("beginningofmessagelist");
                    System.Windows.Forms.DialogResult result = DisplayMessageBoxForms.Show(notice,
                        caption,
                        DisplayMessageBoxButton.YesNo,
                        DisplayMessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1);

                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        index = CurrentListCollection.Count - 1;
                        CustomLogger.LogTrace("Function GetPreviousMessage: set index to CurrentListCollection.Count - 1");
                    }
                }
                else
                {
                    index -= 1;
                    CustomLogger.LogTrace("Function GetPreviousMessage: set index to index - 1");
                }
                // The chosen entry becomes current, so the next call continues from here.
                CurrentMessageObject = CurrentListCollection[index];
                FillTheForm(CurrentMessageObject);                     
            }
            CustomLogger.LogTrace("Function GetPreviousMessage End");
        }

        /// <summary>
        /// Method to get the previous occurence of message.
        /// </summary>
        public void GetPreviousMessage()
        {
            CustomLogger.LogTrace("Function GetNextMessage Begin");
                        
            if (CurrentListCollection.Count != 0)
            {
                int index = CurrentListCollection.IndexOf(CurrentMessageObject);
                // At the last entry the user is asked whether to wrap: with three messages at
                // index 2, Yes jumps to 0 and No keeps 2. Otherwise the step goes forward one, so
                // 0 becomes 1, and a current message not in the list gives -1 and lands on 0.
                if ((index >= CurrentListCollection.Count - 1) && index != -1)
                {
                    string notice = Program.resourceManager.GetMessage("endofmessagelist");
                    System.Windows.Forms.DialogResult result = DisplayMessageBoxForms.Show(notice,
                        caption,
                        DisplayMessageBoxButton.YesNo,
                        DisplayMessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        index = 0;
                        CustomLogger.LogTrace("Function GetNextMessage: set index to 0");
                    }
                }
                else
                {
                    index += 1;
                }
                CurrentMessageObject = CurrentListCollection[index];
                FillTheForm(CurrentMessageObject);
            }
            CustomLogger.LogTrace("Function GetNextMessage End");
        }
    }
}
