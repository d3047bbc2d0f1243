using System;
using System.IO;
using System.Resources;
using IxtaVan;
using Xunit;

namespace DisplayMessage.Tests
{
    // App (a WPF Application) does not load under Mono; these reach the message job's rules through
    // DisplayMessageBox and the LocalizationSupport that App and the dialogs read.
    public class DisplayMessageTests
    {
        [Fact]
        public void MessageLineBreaksAreNormalized()
        {
            Assert.Equal("a" + Environment.NewLine + "bc", DisplayMessageBox.ModifyMessage("a\r\nb\rc"));
        }

        [Fact]
        public void DisplayMessageIdIsReadFromTheCultureFileBesideTheProgram()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"));
            string langDir = Path.Combine(dir, "Lang", "de-DE");
            Directory.CreateDirectory(langDir);
            using (var writer = new ResXResourceWriter(Path.Combine(langDir, "DisplayMessage.de-DE.resx")))
            {
                writer.AddResource("IDS_RF_Title", "Installation abgeschlossen");
            }

            // As App.SetAndGetLocalizationFromResourceFile sets it up.
            LocalizationSupport.CloseLocalizationInstance();
            LocalizationSupport.resourceFilePath = Path.Combine(dir, Constants.DISPLAYMESSAGE);
            LocalizationSupport.Culture = "de-DE";
            LocalizationSupport.AssemblyName = Constants.DISPLAYMESSAGE;
            LocalizationSupport localization = LocalizationSupport.GetLocalizationSupportInstance();

            Assert.Equal("Installation abgeschlossen", localization.GetLocalizedString("IDS_RF_Title"));
            // An unknown id gives "", and App then shows the /message text.
            Assert.Equal("", localization.GetLocalizedString("IDS_RF_Unknown"));
            localization.CloseResources();
            LocalizationSupport.CloseLocalizationInstance();
        }
    }
}
