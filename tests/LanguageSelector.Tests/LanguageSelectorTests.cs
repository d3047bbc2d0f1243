using System;
using System.IO;
using LanguageSelector.ViewModel;
using Xunit;

namespace LanguageSelector.Tests
{
    public class LanguageSelectorTests
    {
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LanguagesOfSetupXmlAreListedAndTheGivenLcidIsPreselected()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "setup.xml"),
                "<mainproduct><localization>" +
                "<language name=\"en-US\" description=\"English\" code=\"1033\" iconname=\"en.png\"/>" +
                "<language name=\"xx-XX\" description=\"Bad code\" code=\"x\"/>" +
                "<language name=\"fr-FR\" code=\"1036\"/>" +
                "<language name=\"de-DE\" description=\"Deutsch\" code=\"1031\" iconname=\"de.png\"/>" +
                "</localization></mainproduct>");

            var vm = new LanguageSelectorViewModel(dir);
            vm.ParseAndPopulateLocalizedLanguages();

            Assert.Equal(2, vm.LanguageList.Count);
            Assert.Equal("de-DE", vm.LanguageList[1].LanguageName);
            Assert.Equal("Deutsch", vm.LanguageList[1].LanguageDescription);
            Assert.Equal(1031u, vm.LanguageList[1].ULanguageID);
            Assert.Equal(Path.Combine(App.ExePath, "Lang", "de-DE", "de.png"), vm.LanguageList[1].ImagePath);
            Assert.Equal(1u, vm.GetIndex(1031));
            Assert.Equal(0u, vm.GetIndex(1041));
        }

        [Fact]
        public void FolderWithoutSetupXmlGivesNoLanguages()
        {
            var vm = new LanguageSelectorViewModel(NewFolder());
            vm.ParseAndPopulateLocalizedLanguages();

            Assert.Empty(vm.LanguageList);
        }
    }
}
