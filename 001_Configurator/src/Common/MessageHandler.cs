/*
 * Looks up message templates by key in the assembly's Configurator.Properties.Resources and
 * formats them with up to four arguments. The result goes to Trace and, unless the handler was
 * built for silent configuration, also to a message box captioned Configurator.
 */
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using Configurator.ViewModel;
using Configurator.Core;

namespace Configurator.Common
{
    /// <summary>
    /// Class that will post a messagebox or write text to a file
    /// </summary>
    public class MessageHandler
    {
        private ResourceManager rm;
        private string Caption = "Configurator";
        private bool bSilentConfig = false;

        public MessageHandler(bool bSilent)
        {
            rm = new ResourceManager("Configurator.Properties.Resources", Assembly.GetExecutingAssembly());
            bSilentConfig = bSilent;
        }

        public string GetMessage(string Param)
        {
            // Returns the raw template without formatting; an unknown key gives null.
            return rm.GetString(Param);
        }
        public void DisplayMessage(string Param, params string[] extraData)
        {
            int iTotalParams = 0;
            string sMessage = rm.GetString(Param);

            // extraData is null only when a caller passes an explicit null array; a call with no
            // extra arguments passes an empty array, giving a count of 0.
            if (extraData != null)
            {
                iTotalParams = extraData.Length;
            }

            // An unknown key is reported through the cannotfindresource template, with the key
            // itself as {0}.
            if (sMessage == null)
            {
                sMessage = rm.GetString("cannotfindresource");
                sMessage = string.Format(sMessage, Param);
            }
            else
            {
                switch (iTotalParams)
                {
                    case 0:
                        break;
                    case 1:
                        sMessage = string.Format(sMessage, extraData[0]);
                        break;
                    case 2:
                        sMessage = string.Format(sMessage, extraData[0], extraData[1]);
                        break;
                    case 3:
                        sMessage = string.Format(sMessage, extraData[0], extraData[1], extraData[2]);
                        break;
                    case 4:
                        sMessage = string.Format(sMessage, extraData[0], extraData[1], extraData[2], extraData[3]);
                        break;
                    default:
                        // Five or more arguments replace the whole message with this count notice,
                        // for example "you pass in 5 parameters".
                        sMessage = string.Format("Maximum parameters is 4, you pass in {0} parameters", iTotalParams);
                        break;
                }
            }

            // ConfigStatusTraceListener ignores this uncategorised overload, so the text does not
            // reach the status list.
            Trace.WriteLine(sMessage);
            if (!bSilentConfig)
            {
                DisplayMessageBoxForms.Show(sMessage.ToString(),Caption);
            }
        }
    } 
}
