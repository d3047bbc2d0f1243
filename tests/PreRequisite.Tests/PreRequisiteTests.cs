using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using IxtaVan;
using PreRequisite.Common;
using PreRequisite.ViewModel;
using Xunit;

namespace PreRequisite.Tests
{
    // Program, App, the windows and every method that shows a message (its signature holds WPF
    // enums) do not load under Mono; these tests reach the argument, install-command and list
    // rules through the wrapper, Utils and the view model.
    public class PreRequisiteTests
    {
        [Fact]
        public void LocalizationIsTakenFromTheArguments()
        {
            PrerequisitesWrapper wrapper = new PrerequisitesWrapper();
            Assert.Equal("de-DE", wrapper.ProcessAndReturnLocalization(new[] { "/runfromsetup", "/LOCALIZATION=de-DE", "/silent" }));
        }

        [Fact]
        public void LocalizationFallsBackToEnglishWithoutAValue()
        {
            PrerequisitesWrapper wrapper = new PrerequisitesWrapper();
            Assert.Equal("en-US", wrapper.ProcessAndReturnLocalization(new[] { "/localization=" }));
            Assert.Equal("en-US", wrapper.ProcessAndReturnLocalization(new[] { "/localization", "/theme=IOMDark" }));
        }

        [Fact]
        public void InstallCommandOfASlotPrefersTheSilentCommandAndBuildsMsiLines()
        {
            CheckPrereqIniFile.PREREQINFO info = new CheckPrereqIniFile.PREREQINFO();
            info.InstallCmd = "old.exe";
            info.InstallCmd2 = "two.exe";
            info.SilentInstallCmd2 = "two.exe /q";
            info.InstallMsi3 = "three.msi";
            info.CommandMsi3 = "ADDLOCAL=ALL";
            info.SilentCommandMsi3 = "/qn";
            string cmd = null;
            bool plain = false;

            Assert.True(Utils.GetInstallCommand(info, ref cmd, false, 0, ref plain));
            Assert.Equal("old.exe", cmd);
            Assert.True(Utils.GetInstallCommand(info, ref cmd, true, 1, ref plain));
            Assert.Equal("two.exe /q", cmd);
            Assert.True(plain);
            Assert.True(Utils.GetInstallCommand(info, ref cmd, true, 2, ref plain));
            Assert.Equal("Msiexec.exe /i \"three.msi\" /qn", cmd);
            Assert.False(plain);
        }

        [Fact]
        public void EmptySlotGivesAnEmptyCommandAndSlotsEndAfterSix()
        {
            CheckPrereqIniFile.PREREQINFO info = new CheckPrereqIniFile.PREREQINFO();
            string cmd = "x";
            bool plain = false;
            Assert.True(Utils.GetInstallCommand(info, ref cmd, false, 5, ref plain));
            Assert.Equal("", cmd);
            Assert.False(Utils.GetInstallCommand(info, ref cmd, false, 6, ref plain));
        }

        [Fact]
        public void ListShowsMissingItemsWithTheOwnersComment()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pr-" + Guid.NewGuid().ToString("N"));
            string langDir = Path.Combine(dir, "Lang", "de-DE");
            Directory.CreateDirectory(langDir);
            using (ResXResourceWriter writer = new ResXResourceWriter(Path.Combine(langDir, "OWNER.de-DE.resx")))
            {
                writer.AddResource("DotNetComment", "Wird installiert");
            }
            List<PrerequisiteContainer> list = new List<PrerequisiteContainer>
            {
                Container("DotNet.1a", "DotNet", 0, 0, 1),
                Container("Sql.2b", "Sql", 1, 0, 0),
                Container("Old.3c", "Old", 0, 1, 0),
            };

            StaticPrerequisiteViewModel viewModel = new StaticPrerequisiteViewModel(list, false, false, "OWNER", "de-DE", Path.Combine(dir, "Prerequisites.ini"));
            viewModel.PopulatePrerequisiteDetails(false);

            // Installed items and absent negative ones are listed only with Show All.
            Assert.Single(viewModel.PrerequisiteDetailsList);
            Assert.Equal("DotNet", viewModel.PrerequisiteDetailsList[0].Name);
            Assert.Equal(PreRequisite.Properties.Resources.IDS_AUTOINSTALL, viewModel.PrerequisiteDetailsList[0].Status);
            Assert.Equal("Wird installiert", viewModel.PrerequisiteDetailsList[0].Comment);

            viewModel.PopulatePrerequisiteDetails(true);
            Assert.Equal(3, viewModel.PrerequisiteDetailsList.Count);
            Assert.Equal("ini comment", viewModel.PrerequisiteDetailsList[1].Comment);
            Assert.Equal(PreRequisite.Properties.Resources.IDS_INSTALLED, viewModel.PrerequisiteDetailsList[2].Status);
        }

        private static PrerequisiteContainer Container(string section, string name, int met, int type, int canInstall)
        {
            CheckPrereqIniFile.PREREQINFO info = new CheckPrereqIniFile.PREREQINFO();
            info.Section = section;
            info.Name = name;
            info.MetLastRequirement = met;
            info.Type = type;
            info.CanInstall = canInstall;
            info.Comment = "ini comment";
            return new PrerequisiteContainer { PrerequisiteInfo = info };
        }
    }
}
