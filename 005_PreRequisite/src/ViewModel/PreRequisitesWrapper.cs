/*
 * Parses the setup command line, finds the prerequisites INI file and walks its sections through
 * the CheckPrereqIniFile native calls to decide whether setup may go on and which exit code to
 * return. ProcessCommandArguments has to run first, because it sets the mode flags and the INI
 * path that RequiredPreRequisitesMet reads. DisplayPrerequisiteDialog runs later and uses the
 * flags, messages and container list that the section walk leaves behind. GetPrerequisiteSection
 * does the per-section work: it follows alternate and linked sections, recursing where needed, and
 * folds each result into fields that every call shares. OS sections are scored apart and judged by
 * IsOSSupportedToContinue, which may show a warning window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PreRequisite.View;
using PreRequisite.Properties;
using PreRequisite.Common;
using PreRequisite.ViewModel;
using System.Globalization;
using System.Diagnostics;
using IxtaVan;

namespace PreRequisite.ViewModel
{
	/// <summary>
	/// One instance carries a whole run: flags set while the arguments are parsed and the sections
	/// are walked are read later, when the dialog and the exit code are chosen.
	/// </summary>
	public class PrerequisitesWrapper 
	{

		private  bool m_bRunStandaloneMode = false;
		private bool m_bSilentInstall= false;
		 /// <summary>
		 /// RequiredPreRequisitesMet sets this back to true; a failing MinRequired=1 section clears
		 /// it, and an OS section restores whatever value it had before that section.
		 /// </summary>
		 private bool m_bMetAllPrereqs = false;  // startup value, true or false 
		 /// <summary>
		 /// Each OS section checked overwrites this, so the last OS section read decides it.
		 /// </summary>
		 private bool m_bOSNotMet = false;
		 /// <summary>
		 /// Only ever set to true, by MinRequired=2 sections and by default-case sections that can
		 /// be installed or that exceed the requirement.
		 /// </summary>
		 private bool m_bDisplayPreReqDailog = false;
		 /// <summary>
		 /// Read only for the trace line in DisplayPrerequisiteDialog.
		 /// </summary>
		 private bool m_bCanInstall = false;
		 /// <summary>
		 /// Exit code; in setup mode DisplayPrerequisiteDialog opens the form only while this is
		 /// still 0.
		 /// </summary>
		 public int m_nAppReturnValue = 0;

		 private string m_sIniFileName = string.Empty;
		 /// <summary>
		 /// Highest version listed in an unmet OS section; CheckSystemOSSupport compares the
		 /// machine's version against it.
		 /// </summary>
		 private string m_sSupportedMaxVersion = string.Empty;
		 /// <summary>
		 /// Built up as a header line plus one line per unmet positive prerequisite.
		 /// </summary>
		 public string m_sPositiveMsg = string.Empty;
		 public string m_sNegativeMsg = string.Empty;
		 private bool m_bCheckOnlyNegativePrerequisites = false;
		 private bool m_bIniInitializationFailed = false;
		 private bool m_bStoppedAtOSWarning = false;
		 private string m_sOwnerGuid = string.Empty;
		 private string m_sCulture = Constants.DEFAULT_LANGUAGE;

		 /// <summary>
		 /// Gets one entry per section that passes the filter in GetPrerequisiteSection, and is
		 /// handed to the prerequisite form.
		 /// </summary>
		 private List<PrerequisiteContainer> PrerequisiteContainerList = new List<PrerequisiteContainer>();

		 string theme = Constants.XPStyleTHEME;

		 public PrerequisitesWrapper()
		 {
			  m_bRunStandaloneMode = false;
			  m_bSilentInstall = false;
			  m_bMetAllPrereqs = false;  // startup value, true or false 
			  m_bOSNotMet = false;
			  m_sSupportedMaxVersion = string.Empty;
			  m_sPositiveMsg = string.Empty;
			  m_sNegativeMsg = string.Empty;
			  m_sIniFileName = string.Empty;
			  m_nAppReturnValue = 0;
			  PrerequisiteContainerList = new List<PrerequisiteContainer>();
		 }

		 public bool IsSilentInstall
		 {
			  set
			  {
			  }
			  get
			  {
					return m_bSilentInstall;
			  }
		 }


		 /// <summary>
		 /// Set by /negative: only the negative prerequisites decide the exit code, and the
		 /// prerequisite dialog is not shown.
		 /// </summary>
		 public bool CheckOnlyNegativePrerequisites
		 {
			 get
			 {
				 return m_bCheckOnlyNegativePrerequisites;
			 }
		 }

		 /// <summary>
		 /// True once the section names or a section of the INI file could not be read.
		 /// </summary>
		 public bool IniInitializationFailed
		 {
			 get
			 {
				 return m_bIniInitializationFailed;
			 }
		 }

		 /// <summary>
		 /// True once the run stopped at the unsupported-OS warning (cancelled, or silent below
		 /// the listed versions).
		 /// </summary>
		 public bool StoppedAtOSWarning
		 {
			 get
			 {
				 return m_bStoppedAtOSWarning;
			 }
		 }

		 public string Theme
		 {
			 get
			 {
				 return theme;
			 }
			 set
			 {
				 theme = value;
			 }
		 }

		 /// <summary>
		 /// With no arguments the run is standalone. Otherwise each argument is matched by its
		 /// prefix, ignoring case, and the first branch that matches wins. In both cases the INI
		 /// file is located afterwards, and the method returns true every time.
		 /// </summary>
		 public bool ProcessCommandArguments(String[] args)
		 {
			  string[] words;

			  if (args.Length == 0)
			  {
					m_bRunStandaloneMode = true;
					Trace.WriteLine("Running Prerequisite.exe in standalone mode");
					if (!string.IsNullOrWhiteSpace(App.ApplicationPath))
				 {
				 }
			  }
			  else
			  {
					foreach (string cmdline in args)
					{
						 // For a name=value switch, words[1] holds the value.
						 words = cmdline.Split('=');

						 if (cmdline.ToUpperInvariant().StartsWith(PreRequisite.Common.Constants.RUNFROMSETUPCMDLINEPARAMETER, StringComparison.OrdinalIgnoreCase))
						 {
							  Trace.WriteLine("Running Prerequisite.exe from setup");
							  m_bRunStandaloneMode = false;
						 }
						 else if (cmdline.ToUpperInvariant().StartsWith(Constants.LOCALIZATION, StringComparison.OrdinalIgnoreCase))
						 {
							  // An empty value after the '=' falls back to en-US.
							  string localeStr = "en-US";
							  if (!string.IsNullOrEmpty(words[1]))
							  {
									localeStr = words[1];
							  }
							  m_sCulture = localeStr;
							  ProcessCommandLineForLocalization(localeStr);
						 }
						 else if (cmdline.ToUpperInvariant().StartsWith(Constants.THEME, StringComparison.OrdinalIgnoreCase))
						 {
							  Theme = words[1];
						 }
						 else if (cmdline.ToUpperInvariant().StartsWith(Constants.SILENTINSTALL, StringComparison.OrdinalIgnoreCase))
						 {
							  string sMsg = String.Format("Silent Install with CmdLine: {0}", cmdline);
							  Trace.WriteLine(sMsg);
							  m_bSilentInstall = true;
						 }
						 else if (cmdline.StartsWith(Constants.ONLYNEGATIVEPREREQUISITES, StringComparison.OrdinalIgnoreCase))
						 {
							  Trace.WriteLine("Checking only the negative prerequisites");
							  m_bCheckOnlyNegativePrerequisites = true;
						 }
						 else if (cmdline.StartsWith(Constants.OWNERGUID, StringComparison.OrdinalIgnoreCase) && words.Length > 1)
						 {
							  m_sOwnerGuid = words[1];
						 }
					}
			  }

			  // Must come after the loop, although it depends only on App.ApplicationPath.
			  UpdateIniFilePath();
			  return true;
		 }

		 /// <summary>
		 /// Returns the culture name of /localization=, or en-US when the switch or its value is
		 /// missing. The name is not checked here; ProcessCommandArguments applies it later.
		 /// </summary>
		 public string ProcessAndReturnLocalization(String[] args)
		 {
			  string localeStr = Constants.DEFAULT_LANGUAGE;
			  // If the switch appears more than once, the last value that is not empty wins.
			  foreach (string cmdline in args)
			  {
					string[] words = cmdline.Split('=');
					if (cmdline.StartsWith(Constants.LOCALIZATION, StringComparison.OrdinalIgnoreCase) && words.Length > 1 && !string.IsNullOrEmpty(words[1]))
					{
						 localeStr = words[1];
					}
			  }
			  return localeStr;
		 }

		 /// <summary>
		 /// Tries four locations in order and keeps the first one where the file exists: the
		 /// application folder, its InstallFiles subfolder, the INSTALLFILES subfolder, then the
		 /// parent folder. If none exists, the path stays at the parent-folder candidate, and
		 /// RequiredPreRequisitesMet then returns true without reading anything.
		 /// </summary>
		 private void UpdateIniFilePath()
		 {
			  m_sIniFileName = App.ApplicationPath;
			  
			  //standalone folder structure
			  m_sIniFileName = Path.Combine(m_sIniFileName, Constants.PREREQUISITES_INI_FILE);

			  //full install exe and folder structure
			  if (!File.Exists(m_sIniFileName))
			  {
					m_sIniFileName = App.ApplicationPath;
					m_sIniFileName = Path.Combine(m_sIniFileName, "InstallFiles");
					m_sIniFileName = Path.Combine(m_sIniFileName, Constants.PREREQUISITES_INI_FILE);
			  }


			  //full install zip and folder structure
			  if (!File.Exists(m_sIniFileName))
			  {
					m_sIniFileName = App.ApplicationPath;
					m_sIniFileName = Path.Combine(m_sIniFileName, Constants.INSTALLFILES);
					m_sIniFileName = Path.Combine(m_sIniFileName, Constants.PREREQUISITES_INI_FILE);
			  }

			  if (!File.Exists(m_sIniFileName))
			  {
					m_sIniFileName = App.ApplicationPath;
					// The ..\ segment is left in the path, for example C:\App\..\ followed by the
					// file name.
					m_sIniFileName = Path.Combine(m_sIniFileName, @"..\");
					m_sIniFileName = Path.Combine(m_sIniFileName, Constants.PREREQUISITES_INI_FILE);
			  }
			  Trace.Write(string.Format("Ini file path = {0} ", m_sIniFileName));
		 }


		 /// <summary>
		 /// The CultureInfo constructor throws for a name it does not know. Setting both the thread
		 /// UI culture and Resources.Culture makes later resource strings load in that language.
		 /// </summary>
		 private void ProcessCommandLineForLocalization(string localization)
		 {
			  CultureInfo ci = new CultureInfo(localization);
			  Thread.CurrentThread.CurrentUICulture = ci;
			  PreRequisite.Properties.Resources.Culture = ci;
		 }

		 /// <summary>
		 /// Missing INI file: all prerequisites count as met. Unreadable section names: returns
		 /// false and sets IniInitializationFailed. Otherwise each section is checked, then the OS
		 /// result is applied, and the failure message is shown only in setup mode.
		 /// </summary>
		 public bool RequiredPreRequisitesMet()
		 {
            m_bMetAllPrereqs = true;

			  const uint MAX_INI_SECTION_NAMES_SIZE = 32767;
			  // 32767 UTF-16 characters; the buffer is freed on every path before the method
			  // returns.
			  IntPtr pDest = Marshal.AllocCoTaskMem((int) MAX_INI_SECTION_NAMES_SIZE * sizeof(char));
				  if(!File.Exists(m_sIniFileName))
				  {
					  Marshal.FreeCoTaskMem(pDest);
					  return m_bMetAllPrereqs;
				  }
			// The API writes the section names separated by null characters and returns the number
			// of characters copied, so 0 means no names or a failed read.
			uint length = CheckPrereqIniFile.GetPrivateProfileSectionNames(pDest, MAX_INI_SECTION_NAMES_SIZE, m_sIniFileName);
			
			if( 0 == length )
			{
				Marshal.FreeCoTaskMem(pDest);
				Trace.WriteLine("GetPrivateProfileSectionNames() - failed");
				m_bIniInitializationFailed = true;
				return false;
			}

			string allSectionNames = (String)Marshal.PtrToStringUni(pDest, (int)length).ToString();			
			Marshal.FreeCoTaskMem(pDest);

			// Splitting on the null separators leaves empty tokens at the end, and the whitespace
			// check skips them.
			string[] tokendSectionNames = allSectionNames.Split('\0');
			for (int i = 0; i < tokendSectionNames.Length; i++)
			{
				if (!string.IsNullOrWhiteSpace(tokendSectionNames[i]))
				{
					string sSectionName = tokendSectionNames[i];
					// Only names with a dot are checked, and the part after the first dot selects
					// the handling; for example "Foo.Bar" gives "Bar", and a name without a dot is
					// ignored.
					string[] ReferencesToCurrentWrapperSection = sSectionName.Split('.'); // check for referenced section
					if (ReferencesToCurrentWrapperSection.Length > 1)
					{
						if (string.Compare(ReferencesToCurrentWrapperSection[1], Constants.OS_TYPE, StringComparison.OrdinalIgnoreCase) == 0)
						{
							// OS sections do not end the walk; their result is judged after the
							// loop.
							CheckOSPrequisites(sSectionName);
						}
						else if ((string.Compare(ReferencesToCurrentWrapperSection[1], Constants.ALTERNATE, StringComparison.OrdinalIgnoreCase) != 0)
						&&(string.Compare(ReferencesToCurrentWrapperSection[1], Constants.REFERENCE, StringComparison.OrdinalIgnoreCase) != 0)
						&&(string.Compare(ReferencesToCurrentWrapperSection[1], Constants.SEPERATE, StringComparison.OrdinalIgnoreCase) != 0 )
						&&(!GetPrerequisiteSection(sSectionName)))
						{
							// GetPrerequisiteSection returns false only when an INI read fails, so
							// an unmet prerequisite does not stop the loop, but an INI read error
							// does.
							return false;
						}
					}
				}
			}
            // This runs after every section, so an OS warning comes before the prerequisite
            // message.
            if(!IsOSSupportedToContinue())
			{
				m_bStoppedAtOSWarning = true;
				return false;
			}
			if (!m_bMetAllPrereqs && !m_bRunStandaloneMode)
			{
				PrepareAndDisplayMessage();
			}
            return m_bMetAllPrereqs;
        }

		 /// <summary>
		 /// An unmet OS section is moved into m_bOSNotMet, and m_bMetAllPrereqs is set back to
		 /// its value from before the OS check. This keeps the OS result out of the prerequisite result, and
		 /// IsOSSupportedToContinue decides on it later.
		 /// </summary>
		 private void CheckOSPrequisites(string sSectionName)
		 {
			  string sCheckType = Constants.OS_TYPE;
			  bool bMetBeforeOS = m_bMetAllPrereqs;
			  // Starting from true means that, after the call, m_bMetAllPrereqs reflects only this
			  // OS section.
			  m_bMetAllPrereqs = true;
			  GetPrerequisiteSection(sSectionName, sCheckType);
			  if (m_bMetAllPrereqs == false)
			  {
					m_bOSNotMet = true;
					m_bMetAllPrereqs = bMetBeforeOS;
			  }
			  else
			  {
					m_bOSNotMet = false;
					m_bMetAllPrereqs = bMetBeforeOS;
			  }
		 }

		 /// <summary>
		 /// Positive text first, then negative, each followed by a newline; a silent run writes the
		 /// text to the trace as an error instead of showing a message box.
		 /// </summary>
		 private void PrepareAndDisplayMessage()
		 {
			  string sMsg = string.Empty;
			  // A /negative run decides on the negative prerequisites only, so only their message is shown.
			  if (!m_bCheckOnlyNegativePrerequisites && !string.IsNullOrWhiteSpace(m_sPositiveMsg))
			  {
					sMsg += m_sPositiveMsg + Environment.NewLine;
			  }
			  if (!string.IsNullOrWhiteSpace(m_sNegativeMsg))
			  {
					sMsg += m_sNegativeMsg + Environment.NewLine;
			  }

			  if (!string.IsNullOrWhiteSpace(sMsg))
			  {
					if (!m_bSilentInstall)
					{
						 Utils.ShowMessage(sMsg, Resources.IDS_SETUPEXE, MessageBoxButton.OK, MessageBoxImage.Hand, false);
					}
					else
					{
						 System.Diagnostics.Trace.WriteLine(sMsg, TraceEventType.Error.ToString());
					}
			  }
		 }
		 /// <summary>
		 /// Acts only when an OS section was unmet and the run is not standalone. At or above the
		 /// highest listed version the user may proceed or cancel; below it the proceed button is
		 /// hidden. A silent run continues with an information trace at or above that version and
		 /// stops below it.
		 /// </summary>
		 private bool IsOSSupportedToContinue()
		 {
			  if (m_bOSNotMet && !m_bRunStandaloneMode)
			  {
					WarningOS osWarn = new WarningOS(Utils.viewInstallGuideName);
					bool OsResult = CheckSystemOSSupport();
					if (!m_bSilentInstall)
					{
						 if (OsResult)
						 {
							  osWarn.SetProceedBtnShow();
						 }
						 else
						 {
							  osWarn.SetProceedBtnHide();
						 }
						 bool? ret = osWarn.ShowDialog();
						 // Only an explicit false stops the run; a null result continues.
						 if (ret == false)
						 {
							  return false;
						 }
					}
					else
					{
						 if (OsResult)
						 {
							  System.Diagnostics.Trace.WriteLine("This Operating System is not supported.  Installation may not be successful and results are unknown.", TraceEventType.Information.ToString());
						 }
						 else
						 {
							  System.Diagnostics.Trace.WriteLine("This Operating System is not supported.  Installation is stopped.", TraceEventType.Error.ToString());
							  return false;
						 }
					}
			  }
			  return true;
		 }

		 private bool CheckSystemOSSupport()
		 {
			  int result = 0;
			  OperatingSystem osInfo = Environment.OSVersion;  //local computer.
			  Trace.WriteLine("Maximum supported OS is - " + m_sSupportedMaxVersion, TraceEventType.Information.ToString());
			  Trace.WriteLine("OS version of the machine" + osInfo.Version.ToString(), TraceEventType.Information.ToString());
			  // Version.CompareTo gives a negative number when the machine is older; for example,
			  // machine 10.0.19045 against a maximum of 6.3 is positive, so the result is true.
			  result = osInfo.Version.CompareTo(new Version(m_sSupportedMaxVersion));
			  string sResult = string.Format("result = {0}", result);
			  Trace.WriteLine(sResult);
			  if (result < 0)
			  {
					return false;
			  }
			  return true;
		 }
		 /// <summary>
		 /// Reads one section and then keeps moving to its Alternate section until one is satisfied
		 /// or there is no alternate. The data of the last section read decides the outcome.
		 /// Returns false only on an INI read error, including one in a nested linked section;
		 /// unmet prerequisites are recorded in the shared fields instead.
		 /// </summary>
		 private bool GetPrerequisiteSection(string sSectionName, string sCheckType = null)
		 {
			  string sPrerequisiteName = string.Empty;
			  string sCurrentCheckType = sCheckType;
			  string sMsg = string.Empty;
			  bool bAlreadyProcessed = false;
			  string sSectionNameFromIni = sSectionName;
			  string sPreReqType = string.Empty;
			  List<string> OSVersionsList = new List<string>();

			  CheckPrereqIniFile.PREREQINFO PrerequisiteInfo = new CheckPrereqIniFile.PREREQINFO();

			  while (true)
			  {
					int hr = CheckPrereqIniFile.GetDynamicPrereqInfo(m_sIniFileName, sSectionNameFromIni, ref PrerequisiteInfo);
					if (hr < 0)
					{
						 string sText = string.Empty;
						 sText = PreRequisite.Properties.Resources.IDS_INIFILE_INIT_ERROR;
						 sText = string.Format(sText, sSectionNameFromIni);
						 PreRequisite.Common.Utils.ShowMessage(sText, PreRequisite.Properties.Resources.IDS_SETUPEXE, MessageBoxButton.OK, MessageBoxImage.Hand, m_bSilentInstall);
						 m_bIniInitializationFailed = true;
						 return false;
					}

					sPreReqType = PrerequisiteInfo.PreReqType;
					// The name is captured here, before the "does NOT exist" suffix is added, so
					// the user messages get the plain name.
					sPrerequisiteName = string.Format("{0}", PrerequisiteInfo.Name);
					bAlreadyProcessed = false;
					// Type 1 is a negative prerequisite, one that must not be present.
					if (PrerequisiteInfo.Type == 1)
					{
						 if (PrerequisiteInfo.MetLastRequirement == 0)
						 {
							  PrerequisiteInfo.Name = PrerequisiteInfo.Name + " does NOT exist";
						 }
					}
					sMsg = PrerequisiteInfo.Name + " " + PrerequisiteInfo.Version + " ";
					sMsg += "  MinRequired={0}, CanInstall={1}";
					sMsg = string.Format(sMsg, PrerequisiteInfo.MinRequired, PrerequisiteInfo.CanInstall);

					if (string.Compare(sCurrentCheckType, Constants.OS_TYPE, StringComparison.OrdinalIgnoreCase) == 0)
					{
						 // Collects the version of every section in an OS alternate chain, for
						 // GetMaxVersion.
						 OSVersionsList.Add(PrerequisiteInfo.Version);
					}

					// Satisfied when a positive prerequisite is found, a negative one is absent,
					// or the requirement is exceeded.
					if (PrerequisiteInfo.MetLastRequirement > 0 && PrerequisiteInfo.Type != 1 ||
						 PrerequisiteInfo.MetLastRequirement <= 0 && PrerequisiteInfo.Type == 1||
						 PrerequisiteInfo.ExceedRequirement > 0)
					{
						 if (PrerequisiteInfo.MetLastRequirement > 0)
						 {
							  sMsg += " met prerequisite";
						 }
						 else
						 {
							  sMsg += " Exceeded prerequisite";
						 }
						 Trace.WriteLine(sMsg, TraceEventType.Information.ToString());
						 bAlreadyProcessed = true;

						 // Only CHECK sections go on to their linked sections; any other satisfied
						 // section ends the loop.
						 if (0 != string.Compare(sPreReqType, Constants.CHECK, StringComparison.OrdinalIgnoreCase))
						 {
							  break;
						 }
						 else
						 {
							  string sLinkedPrerequisiteSections = string.Empty;
							  uint MAX_BUFFER_SIZE = 2048;
							  IntPtr buffer = Marshal.AllocCoTaskMem((int) MAX_BUFFER_SIZE);
							  int bufSize = (int) MAX_BUFFER_SIZE;
							  // On failure the linked list stays empty, and the loop ends as if
							  // there were no links.
							  int result = CheckPrereqIniFile.GetLinkedPrerequisites(m_sIniFileName, sSectionNameFromIni, buffer, ref bufSize);
							  if (0 == result)
							  {
									sLinkedPrerequisiteSections = (String)Marshal.PtrToStringUni(buffer, bufSize).ToString();
									Marshal.FreeCoTaskMem(buffer);
							  }
							  else
							  {
									Marshal.FreeCoTaskMem(buffer);
									Trace.WriteLine("GetPrivateProfileSectionNames() - failed");
							  }

							  if (string.IsNullOrWhiteSpace(sLinkedPrerequisiteSections))
							  {
									break;
							  }
							  // The links are a comma-separated list of section names; each is
							  // checked by recursion, and the first INI error ends the whole
							  // check.
							  string[] dependentSections = sLinkedPrerequisiteSections.Split(',');
							  for(int i=0;i< dependentSections.Length;i++)
							  {
									if (!GetPrerequisiteSection(dependentSections[i]))
									{
										 return false;
									}
							  }
							  break;
						 }
					}

					// A Type 1 section that reaches this point was found present, so the negative
					// prerequisite is not met.
					if (PrerequisiteInfo.Type == 1)
					{
						 sMsg += " Negative prerequisite";
						 Trace.WriteLine(sMsg, TraceEventType.Information.ToString());
						 bAlreadyProcessed = true;
					}

					if (PrerequisiteInfo.GotAlternate <= 0)
					{
						 if (!bAlreadyProcessed)
						 {
							  Trace.WriteLine(sMsg, TraceEventType.Information.ToString());
							  bAlreadyProcessed = true;
						 }

						 break;
					}
					else
					{
						 sMsg += " searching for alternate ";
						 sMsg += PrerequisiteInfo.Alternate;

						 if (!bAlreadyProcessed)
						 {
							  Trace.WriteLine(sMsg, TraceEventType.Information.ToString());
							  bAlreadyProcessed = true;
						 }

						 // The next pass reads the alternate section, so a chain A, B, C is
						 // followed until one is satisfied or one has no alternate.
						 sSectionNameFromIni = PrerequisiteInfo.Alternate;
					}
			  }

			  // CHECK sections never go into the dialog list. OS sections go into it only in
			  // standalone mode, and every other type always does.
			  if (0 != string.Compare(sPreReqType, Constants.CHECK, StringComparison.OrdinalIgnoreCase)
					&& 0 != string.Compare(sPreReqType, Constants.OS_TYPE, StringComparison.OrdinalIgnoreCase)
					|| m_bRunStandaloneMode
					&& 0 != string.Compare(sPreReqType, Constants.CHECK, StringComparison.OrdinalIgnoreCase))
			  {
					AddPrerequisiteInfo(PrerequisiteInfo);
			  }

			  // MinRequired=1 blocks setup. MinRequired=2 only asks for the dialog. Any other
			  // value asks for the dialog when the prerequisite can be installed or exceeds the
			  // requirement.
			  switch (PrerequisiteInfo.MinRequired)
			  {
					case 1: //MinRequired=1
						 {
							  if (PrerequisiteInfo.MetLastRequirement <= 0 && PrerequisiteInfo.Type == 0)
							  {
									m_bMetAllPrereqs = false;
									// sCurrentCheckType is null for sections that are not OS
									// sections, so they take this branch.
									if (sCurrentCheckType != Constants.OS_TYPE)
									{
										 if (string.IsNullOrWhiteSpace(m_sPositiveMsg))
										 {
											  m_sPositiveMsg = PreRequisite.Properties.Resources.IDS_REQS_NOT_MET;
										 }
										 // The first failure adds the header; two failures give
										 // the header, a newline and the first name, then a
										 // newline and the second name.
										 m_sPositiveMsg += Environment.NewLine;
										 m_sPositiveMsg += sPrerequisiteName;
									}
									else if (sCurrentCheckType == Constants.OS_TYPE && OSVersionsList.Count() > 0)
									{
										 // For an unmet OS section, the highest listed version is
										 // recorded instead of a message.
										 m_sSupportedMaxVersion = GetMaxVersion(OSVersionsList);
									}
							  }
							  if (PrerequisiteInfo.MetLastRequirement > 0 && PrerequisiteInfo.Type == 1)
							  {
									m_bMetAllPrereqs = false;
									if (string.IsNullOrWhiteSpace(m_sNegativeMsg))
									{
										 // Like the positive message, this is seeded with a header
										 // on the first failure.
										 m_sNegativeMsg = PreRequisite.Properties.Resources.IDS_NEGATIVE_REQS_NOT_MET;
									}
									m_sNegativeMsg += sPrerequisiteName;
							  }
							  break;
						 }
					case 2: //MinRequired=2
						 {
							  if (PrerequisiteInfo.MetLastRequirement == 0
									&& PrerequisiteInfo.Type == 1 )
							  {
									// The dialog is requested when a negative prerequisite is
									// absent or a positive one is present.
									m_bDisplayPreReqDailog = true;
							  }
							  if (PrerequisiteInfo.MetLastRequirement > 0
									&& PrerequisiteInfo.Type == 0 )
							  {
									m_bDisplayPreReqDailog = true;
							  }
						 }
						 break;

					case 0:  //Fields do not match up to any values - default action
					default:
						 {
							  if (PrerequisiteInfo.MetLastRequirement == 0
									&& PrerequisiteInfo.CanInstall > 0
									&& PrerequisiteInfo.Type == 0)
							  {
									m_bCanInstall = true;
									m_bDisplayPreReqDailog = true;
							  }
							  else if(PrerequisiteInfo.ExceedRequirement >0 )
							  {
								   //Display dialog if said section exceeds requirement, so that 
								   //user can decide if he wants to proceed
								   m_bDisplayPreReqDailog = true;
							  }
						 }
						 break;
			  }
			  // Reached for met and unmet sections alike.
			  return true;

		 }

		 /// <summary>
		 /// Version needs at least major.minor, so a bare "10" becomes "10.0". For example, "6.1",
		 /// "10" and "6.3" give "10.0". The list must not be empty; the caller checks Count first.
		 /// </summary>
		 private String GetMaxVersion(List<string> OSVersionsList)
		 {
			  string sFirstVersion = OSVersionsList[0];
			  if (sFirstVersion.IndexOf('.') == -1)
			  {
					sFirstVersion += ".0";
			  }
			  Version maxVersion = new Version(sFirstVersion);
			  foreach (string sOS in OSVersionsList)
			  {
					string sVersion = sOS;
					Trace.WriteLine("Supported Operating System versions" + sOS, TraceEventType.Information.ToString());
					if (sVersion.IndexOf('.') == -1)
					{
						 sVersion += ".0";
					}
					Version OsVersions = new Version(sVersion);
					if (maxVersion.CompareTo(OsVersions) < 0)
					{
						 maxVersion = OsVersions;
					}
			  }
			  return maxVersion.ToString();
		 }

		 /// <summary>
		 /// Status order: present positive → installed; present negative → manual install;
		 /// otherwise installable → auto-install; exceeded → exceeded maximum; absent negative →
		 /// installed; anything else → manual install.
		 /// </summary>
		 private void AddPrerequisiteInfo(CheckPrereqIniFile.PREREQINFO PrerequisiteInfo)
		 {
			  PrerequisiteContainer container = new PrerequisiteContainer();

			  container.bDisplayAlwaysInDlg = 0;
			  container.PrerequisiteInfo = PrerequisiteInfo;

			  if (PrerequisiteInfo.MetLastRequirement > 0)
			  {
					if (PrerequisiteInfo.Type == 0)
					{
						 container.Status = PreRequisite.Properties.Resources.IDS_INSTALLED;
					}
					else
					{
						 container.Status = PreRequisite.Properties.Resources.IDS_MANUAL_INSTALL;
					}
			  }
			  else if (PrerequisiteInfo.CanInstall > 0)
			  {
					container.Status = PreRequisite.Properties.Resources.IDS_AUTOINSTALL;
			  }
			  else if (PrerequisiteInfo.ExceedRequirement > 0)
			  {
				  container.Status = PreRequisite.Properties.Resources.IDS_EXCEEDED_MAX_VER;
			  }
			  else if (PrerequisiteInfo.MetLastRequirement == 0 && PrerequisiteInfo.Type == 1)
			  {
					// Negative prereq is not available and not installed.  It is met.
					container.Status = PreRequisite.Properties.Resources.IDS_INSTALLED;
			  }
			  else
			  {
					container.Status = PreRequisite.Properties.Resources.IDS_MANUAL_INSTALL;
			  }

			  PrerequisiteContainerList.Add(container);
		 }

		 /// <summary>
		 /// The form always opens in standalone mode. In setup mode it opens only while the exit
		 /// code is still 0 and some section asked for the dialog. If the form is not opened, the
		 /// current exit code is returned unchanged, and any exception sets it to 1.
		 /// </summary>
		 public int DisplayPrerequisiteDialog()
		 {
			  string msg = string.Format("Values runstandalone = {0} displaydialog = {1} caninstall = {2}", m_bRunStandaloneMode, m_bDisplayPreReqDailog, m_bCanInstall);
			  System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Information.ToString());
			  try
			  {
					if (m_bRunStandaloneMode || (!m_bRunStandaloneMode && m_nAppReturnValue == 0 && m_bDisplayPreReqDailog))
					{
						 StaticPrerequisiteForm frm = new StaticPrerequisiteForm(PrerequisiteContainerList, m_bSilentInstall, m_bRunStandaloneMode, m_sOwnerGuid, m_sCulture, m_sIniFileName);

						 if (m_bSilentInstall)
						 {
							  // A silent run installs through the view model without showing the
							  // form, then turns the result into an exit code: 1 when setup cannot
							  // continue, or a reboot code, or 0.
							  frm.PrerequisiteViewModel.InstallPrerequisites(null, null);
							  if (!frm.PrerequisiteViewModel.CancontinueToInstall)
							  {
									m_nAppReturnValue = 1;
							  }
							  else if (frm.PrerequisiteViewModel.RebootStatus == CheckPrereqIniFile.eRebootStatus.eRebootAfterInstall)
							  {
									m_nAppReturnValue = Constants.ERROR_SUCCESS_REBOOT_REQUIRED;
							  }
							  else if (frm.PrerequisiteViewModel.RebootStatus == CheckPrereqIniFile.eRebootStatus.eRebootAfterPreReqs)
							  {
									m_nAppReturnValue = Constants.ERROR_SUCCESS_REBOOT_INITIATED;
							  }
							  else
							  {
									m_nAppReturnValue = 0;
							  }
						 }
						 else
						 {
							  try 
							  { 
									// Releases the system-wide semaphore named SplashWait, so that
									// anything waiting on that name can go on before the dialog
									// shows; an exception, for example when the count is already
									// at its maximum of 1, is ignored.
									Semaphore sem = new Semaphore(0, 1, "SplashWait"); 
									sem.Release(); 
							  } 
							  catch(System.Exception) 
							  { 
							  }
                              bool? Result = frm.ShowDialog();
                              // A cancelled dialog or a view model that cannot continue gives 1; a
                              // null result with permission to continue leaves the exit code as it
                              // was.
                              if (Result == false || !frm.PrerequisiteViewModel.CancontinueToInstall)
							  {
									m_nAppReturnValue = 1;
							  }
							  else
							  {
									if (Result == true)
									{
										 if (frm.PrerequisiteViewModel.RebootStatus == CheckPrereqIniFile.eRebootStatus.eRebootAfterInstall)
										 {
											  m_nAppReturnValue = Constants.ERROR_SUCCESS_REBOOT_REQUIRED;
										 }
										 else
										 {
											  m_nAppReturnValue = 0;
										 }
									}
							  }
						 }
					}
					string dlgReturnCode = string.Format("Prerequisites.exe returning {0}", m_nAppReturnValue);
					System.Diagnostics.Trace.WriteLine(dlgReturnCode, TraceEventType.Information.ToString());

			  }
			  catch (Exception e)
			  {
					Trace.WriteLine("Exception Ocuured with Stack trace - " + e.StackTrace.ToString(), TraceEventType.Error.ToString());
					m_nAppReturnValue = 1;
			  }
			  return m_nAppReturnValue;
		 }
	}

}
