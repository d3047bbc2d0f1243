using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Permissions;

using QUAVIRA.MSI;

namespace IxtaVan
{
	/// <summary>
	/// Utility code for many common installation activities.
	/// </summary>
	public class CheckInstalledProducts
	{
		/// <summary>
		/// A hashtable containing details of the installation
		/// </summary>
		private Hashtable State;		

		/// <summary>
		/// Configuration details relating to this installation
		/// </summary>
		private LocalizedStrings lss;

		/// <summary>
		/// the configured list of MSI product codes we'll look for
		/// </summary>
		public List<string> ProductCodes;
		
		/// <summary>
		/// A hashtable of the product codes that will be upgraded in this installation
		/// </summary>
		private Hashtable ProductCodesThatWillBeUpgraded = new Hashtable ();
		
		/// <summary>
		/// Initialisation.
		/// </summary>
		/// <param name="_state">The current runtime environment</param>
		public CheckInstalledProducts(Hashtable _state)
		{
			// ProductCodes and lss are taken from State by key. A missing or wrongly typed entry
			// leaves them null, because the as casts throw no exception.
			State = _state;
			ProductCodes = State [StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;			
			lss = State [StateConstants.LOCALIZECLASS] as LocalizedStrings;
		}
		
		
		/// <summary>
		/// Check if the installation product (setup.exe) is already installed;
		/// </summary>
		/// <returns> true if the installation product is already installed </returns>
        [SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public bool CheckForInstalledProducts ()
		{
			// This loop fills AlreadyInstalled as a side effect. The result is true only when
			// every configured code was found installed, so one missing product gives false.
			foreach (string prodcode in ProductCodes)
			{
				ProductIsInstalled (prodcode);
			}
			return (ProductCodes.Count == AlreadyInstalled.Count);
		}
		
		/// <summary>
		/// None means nothing will be upgraded or checking is off. Error means a problem that stops
		/// the setup has already been reported. AllMsis is returned when the upgrade count equals
		/// the count of MSIs whose Upgrade table was read, and SomeMsis otherwise.
		/// </summary>
		public enum UpgradeType
		{
			None,
			AllMsis,
			SomeMsis,
			Error
		};
		
		/// <summary>
		/// Check whether the MSIs of this installation upgrade installed products
		/// </summary>
		/// <returns>The kind of upgrade that will take place.</returns>
        [SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public UpgradeType CheckForUpgrades ()
		{
			//check if we need to do upgrades at all
			string checkForUpgrades = State [StateConstants.CHECKFORUPGRADES] as string;
			string buildVersion = State [StateConstants.BUILDVERSION] as string;
			int countMsisUpgraded = 0;
			int CountMsisForInstall = 0;
			if (string.Compare (checkForUpgrades, "off", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				// With upgrade checking off, a missing build version still stops the setup, and
				// the error is shown before returning.
				if(buildVersion == string.Empty||buildVersion == null)
				{
					Trace.WriteLine ("build version is empty." , TraceEventType.Error.ToString ());
                    
                    ReportErrors reportErrors =  State[StateConstants.REPORTERRORS] as  ReportErrors;
                    string ErrorCaption = lss.GetLocalizedTextFor("InstallError");
                    string ErrorMessage = "Installation cannot proceed further. Exiting…";                    

                    reportErrors.ReportAnError(ErrorCaption, ErrorMessage);

					return UpgradeType.Error;
				}
				Trace.WriteLine ("checkForUpgrade attribute is set to off so not checking for upgrades " , TraceEventType.Information.ToString ());
				return UpgradeType.None;
			}
			//read the upgrade tables, if any from msi databases for upgrade
			else if (string.Compare (checkForUpgrades, "on", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				//the products in the msilist that were requested to be installed by the user (checked mark not disabled) or required products
				MsiCollection msilist = State[StateConstants.LISTMSIS] as MsiCollection;
				
				// ms is passed by ref and advanced by ReadDataFromUpgradeTable, so it is null
				// after a full pass.
				MsiForInstall ms = msilist.GetFirstMsi ();
				ReadDataFromUpgradeTable (ref countMsisUpgraded, ref CountMsisForInstall, msilist, ref ms);				

				// A count of -1 is the error marker set by ReadDataFromUpgradeTable, which has
				// already reported the error.
				if (countMsisUpgraded == 0)
				{	//nothing found to be upgradeable
					return UpgradeType.None;
				}
				else if (countMsisUpgraded == -1)
				{ //some error
					return UpgradeType.Error;
				}
				else if (countMsisUpgraded > 0)
				{
					AddFeaturesbeingUpgraded (countMsisUpgraded);
				}
			}
			if (countMsisUpgraded == CountMsisForInstall)
				return UpgradeType.AllMsis;
			else 
				return UpgradeType.SomeMsis;
		}

		/// <summary>
		/// Sets the Install.UpgradeTargets install property for add/remove control panel generation
		/// </summary>
		/// <param name="CountMsisUpgraded">Number of Msi's to be upgraded.</param>
		private void AddFeaturesbeingUpgraded (int CountMsisUpgraded)
		{
			Trace.Write (CountMsisUpgraded + " Msis are to be upgraded with product codes:");
			StringBuilder sb = new StringBuilder ();
			//create comma separated list of product codes
			foreach (DictionaryEntry str in ProductCodesThatWillBeUpgraded)
			{
				// For two codes this builds "{A},{B},", and the Remove below drops the trailing
				// comma.
				sb.AppendFormat ("{0},", str.Value);
				Trace.Write (str.Value + " ");
			}
			Trace.WriteLine (" ", TraceEventType.Information.ToString ());
			// Remove throws if the table is empty. This method is only called with a positive
			// count, and each increase of that count comes after the code is put in this table.
			sb.Remove (sb.Length - 1, 1);
			
			(State[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties).StoreInstallProperty ("Install.UpgradeTargets", sb.ToString ());
            // Later steps read the installed products to be upgraded from State under this key.
            State[StateConstants.PRODUCTSBEINGUPGRADED] = this.WillBeUpgraded;

            Trace.WriteLine("Install.UpgradeTargets is " + sb.ToString(), TraceEventType.Information.ToString());
		}
		
		/// <summary>
		/// Check if current msi is eligible to be upgraded against Upgrade table
		/// </summary>
		/// <param name="CountMsisUpgraded">Number of Msi's to be upgraded</param>
		/// <param name="CountMsisForInstall">Number of Msi's to be installed</param>
		/// <param name="mc">The collection of MSIs</param>
		/// <param name="ms">the current MSI</param>
		private void ReadDataFromUpgradeTable (ref int CountMsisUpgraded, ref int CountMsisForInstall, MsiCollection mc, ref MsiForInstall ms)
		{
            // Walks the MSI list from ms to the end. For each MSI with CheckForUpgrade set, it
            // records the IndependentComponent and REINSTALLMODE properties, then matches every
            // Upgrade table row against related products on the machine. CountMsisUpgraded rises
            // once per MSI that matches at least one installed product, and it is set
            // to -1 on an error that stops the setup.
            ReportErrors reportErrors = State[StateConstants.REPORTERRORS] as ReportErrors;

			CInstallOptions options = null;
			options = State [StateConstants.OPTIONS] as CInstallOptions;
			while (ms != null)
			{
				if (!ms.CheckForUpgrade)
				{
					Trace.WriteLine ("CheckForUpgrade is false for msi " + ms.PathTo + " So, Not Reading Upgrade Table", TraceEventType.Information.ToString ());
					ms = mc.GetNextMsi (ms);
					continue;
				}
				Trace.WriteLine ("Reading data from Upgrade table for msi " + ms.PathTo, TraceEventType.Information.ToString ());
				// Only MSIs whose Upgrade table is actually read are counted here.
				++CountMsisForInstall;
				bool msiCountedAsUpgraded = false;
				string fileToUpgrade = Path.GetFullPath (ms.PathTo);
				try
				{
					//open MSI
					using (QUAVIRA.MSI.Database msiInstaller = new QUAVIRA.MSI.Database (fileToUpgrade, QUAVIRA.MSI.Database.OpenMode.ReadOnly))
					{
					    using( QUAVIRA.MSI.View indIndependentComp= msiInstaller.OpenView("Select `Value` FROM `Property` WHERE `Property` = 'IndependentComponent'"))
						{
							indIndependentComp.Execute ();

							QUAVIRA.MSI.Record IndependentComp = indIndependentComp.Fetch ();
							while (IndependentComp != null)
							{
								//get the IndependentComponent property
								string independentComponentValue = IndependentComp.GetString (1);
								if (!string.IsNullOrEmpty (independentComponentValue) && string.Compare (independentComponentValue, "true", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									Trace.WriteLine ("Got IndependentComponent property to true from  MSI " + ms.PathTo + "For product guid  " + ms.MSIProductGuid
													, TraceEventType.Information.ToString ());
									// A product GUID is recorded once, however many matching rows
									// there are.
									if (!independentComponetFromMSI.Contains(ms.MSIProductGuid))
									independentComponetFromMSI.Add (ms.MSIProductGuid);
								}
								IndependentComp.Dispose();
								IndependentComp = indIndependentComp.Fetch ();
							}
						}

						bool bAddMSIProducttoReinstall = false;
						// Check whether the other MSIs have Reinstall mode with "a" option
						using (QUAVIRA.MSI.View indReinstallmode = msiInstaller.OpenView("Select `Value` FROM `Property` WHERE `Property` = 'REINSTALLMODE'"))
						{
							indReinstallmode.Execute ();

							QUAVIRA.MSI.Record Reinstallmode = indReinstallmode.Fetch ();
							while (Reinstallmode != null)
							{
								//get the REINSTALLMODE property
								string reInstallmodeValue = Reinstallmode.GetString (1);
								// Any "a" in the value counts, in either case: "amus" matches and
								// "omus" does not. The ProductName of each such MSI is collected
								// below.
								if (!string.IsNullOrEmpty (reInstallmodeValue) && reInstallmodeValue.ToLower().Contains("a"))
								{
									Trace.WriteLine("Got REINSTALLMODE property with a from  MSI " + ms.PathTo + "For product guid  " + ms.MSIProductGuid
													, TraceEventType.Information.ToString ());
									bAddMSIProducttoReinstall = true;
								}
								Reinstallmode.Dispose();
								Reinstallmode = indReinstallmode.Fetch ();
							}
						}

						if(bAddMSIProducttoReinstall)
						{
							using (QUAVIRA.MSI.View Productname = msiInstaller.OpenView("Select `Value` FROM `Property` WHERE `Property` = 'ProductName'"))
							{
								Productname.Execute ();

								QUAVIRA.MSI.Record msiproductname = Productname.Fetch ();
								while (msiproductname != null)
								{
									//get the ProductName property
									string productname = msiproductname.GetString (1);
									if (!string.IsNullOrEmpty (productname) && !ReinstallModeFromMSI.Contains(productname))
									{
										ReinstallModeFromMSI.Add(productname);
									}
									msiproductname.Dispose();
									msiproductname = Productname.Fetch ();
								}
							}
						}
						using (QUAVIRA.MSI.View view = msiInstaller.OpenView ("Select `UpgradeCode`, `VersionMin`, `VersionMax`, `Attributes` from `Upgrade`"))
						{
							//the results of the upgradetable query
							List<MsiUpgradeRow> upgradeTable = new List<MsiUpgradeRow> ();
							view.Execute ();
							
							Record record = view.Fetch ();
							while (record != null)
							{
								//fetch the UpgradeCode from the Upgrade table
								string upgradeCode = record.GetString (1);
								//fetch the VersionMin from the Upgrade table
								string versionMin = record.GetString (2);
								// A row with no lower bound is treated as starting from 0.0.
								if (string.IsNullOrEmpty (versionMin) || versionMin == "0")
								{
									versionMin = "0.0";
								}
								//fetch the VersionMax from the Upgrade table
								string versionMax = record.GetString (3);
								//fetch the Attributes from the Upgrade table
								int attribs = record.GetInteger (4);
								// All rows are collected into upgradeTable before any product
								// enumeration starts.
								record.Dispose ();							
								MsiUpgradeRow format =  new MsiUpgradeRow (upgradeCode, versionMin, versionMax, attribs);
								upgradeTable.Add (format);
								//Debugging
								Trace.WriteLine ("Product " + ms.MSIProductGuid + "'s upgrade " + format, TraceEventType.Information.ToString ());								
								record = view.Fetch ();
							}
							
							foreach (MsiUpgradeRow newUpgrade in upgradeTable)
							{
								int productIndex = 0;
								int MissingProductsCount = 0;
								//check if the machine has products corresponding to the upgradeCode using EnumRelatedProducts
								while (true)
								{									
									// productIndex advances only after a related product is
									// handled or skipped. After an unknown-product answer, the
									// same index is asked again.
									string productGuid = Installer.EnumRelatedProducts (newUpgrade.UpgradeCodeGuid, productIndex);
									//if no related product is found
									if (productGuid == null)
										break;
									int msiIPStatus = 0;
									Trace.WriteLine (" checking for  GetProductInfo", TraceEventType.Information.ToString ());
									string sVersion = Installer.GetProductInfo (productGuid, 
																				Installer.INSTALLPROPERTY_VERSIONSTRING, 
																				ref msiIPStatus);
									//unknown product
									if (msiIPStatus == 1605)
									{
										// 1605 is the Windows Installer unknown-product code.
										// After 50 such answers, the enumeration for this row ends
										// and no further related products are examined for it.
										MissingProductsCount++;
										Trace.WriteLine (" ncount value is " + MissingProductsCount, TraceEventType.Information.ToString ());
										if (MissingProductsCount == 50)
										{
											MissingProductsCount = 0;
											++productIndex;
											break;
										}
										else
										{
											Trace.WriteLine (" continuing the logic " + MissingProductsCount, TraceEventType.Information.ToString ());
										}
									}
									else
									{
										//else get related details
										string productName = Installer.GetProductInfo (productGuid, 
																						Installer.INSTALLPROPERTY_INSTALLEDPRODUCTNAME, 
													    								ref msiIPStatus);
										//string is displayed for this property. Apparently it is not still validated.
										string productInstallDir = Installer.GetProductInfo (productGuid, 
																							Installer.INSTALLPROPERTY_INSTALLLOCATION, 
													    									ref msiIPStatus);
										//install location always seems to return 0 length
										string sLanguage = Installer.GetProductInfo (productGuid, 
													                                Installer.INSTALLPROPERTY_LANGUAGE, 
													                                ref msiIPStatus);
										Trace.WriteLine ("Related products found " + productName + " " + sVersion + " at " + productInstallDir, TraceEventType.Information.ToString ());										
										//check if productversion is lower than our msi's upgrade "LessThan" version
										int willUpgrade = newUpgrade.WillUpgradeVersion (sVersion);
										//Check for only if install can upgrade
										if (options != null && options.CheckInstallUpgrade)
										{
											AddProductGuidsinInstallandUnUpgradedList (productName, sVersion, productGuid);
										}

										//For silent installs, if optional feature upgrade is false, we skip upgrading the feature if it is not in response file
										if ((bool)State[StateConstants.SILENTINSTALL])
										{
											// In a silent install with optionalFeatureUpgrade set
											// and a non-empty feature list from the response file,
											// a related product is skipped when this MSI's feature
											// is not listed.
											if (options.optionalFeatureUpgrade)
											{
												//Get FeatureList from the response file
												FeatureCollection featureList = State[StateConstants.LISTFEATURENODES] as FeatureCollection;
												Hashtable ResponseFileProperties = State[StateConstants.RESPONSE_FILE_PROPERTIES] as Hashtable;
												string FeatureList = GetResponseFileFeatureList(ResponseFileProperties);
												//If the responsefile is empty we dont skip upgrading the feature.
												if (!string.IsNullOrEmpty(FeatureList))
												{
													FeatureNode currentFeatureNode = null;
													//Find the Featurenode for this productguid
													foreach (FeatureNode currentFeature in featureList)
													{
														if (currentFeature.MSIProdGuid != null && currentFeature.MSIProdGuid == ms.MSIProductGuid)
														{
															currentFeatureNode = currentFeature;
															break;
														}
													}

													bool FeaturePresent = false;
													foreach (string featurename in FeatureList.Split(','))
													{
														// Entries are compared as FeatureParent.FeatureName,
														// case-sensitive, for example "A.B".
														if(String.Compare(currentFeatureNode.FeatureParent + "." + currentFeatureNode.FeatureName, featurename) == 0)
														{
															FeaturePresent = true;
														}
													}
													//If it is not present in the response file we skip upgrading the feature
													if (!FeaturePresent)
													{
														Trace.WriteLine("Skipping silent upgrade of " + currentFeatureNode.FeatureName 
																		+ " with product code " + currentFeatureNode.MSIProdGuid + " as it is not contained in the response file.", TraceEventType.Information.ToString ());
														// Skipping moves on to the next related product, and
														// nothing for this one is added to the upgrade lists
														// or counts.
														productIndex++;
														continue;
                                                    }
                                                }
                                            }
                                        }
										//willUpgrade = 0 implies, version installed = max in our Upgrade table 
										//willUpgrade < 0 implies, version installed > max in our Upgrade table 
										//willUpgrade > 0 implies, version installed < max in our Upgrade table 
										//VersionMin inclusive	VersionMax inclusive	Meaning
										//Y		Y		Products are detected if they exist in the range VersionMin MoreThan(>) or (=)ProductVersion LessThan(<) or (=)VersionMax
										//Y		N		Products are detected if they exist in the range VersionMin MoreThan(>) or (=)ProductVersion LessThan(<)VersionMax
										//N		Y		Products are detected if they exist in the range VersionMin MoreThan(>)ProductVersion LessThan(<) or (=)VersionMax
										//N		N		Products are detected if they exist in the range VersionMin (or 0) MoreThan(>)ProductVersion LessThan(<)VersionMax
										if (willUpgrade > 0 && !(IsNotExistsInUnUpgradeList(productName, sVersion)))
										{
											// This is reached only when the installed version is
											// below this row's maximum and the name and version
											// pair is not in the un-upgraded list. The Hashtable
											// keeps each product code once, so the comma list
											// holds no duplicates.
											if (!ProductCodesThatWillBeUpgraded.ContainsKey (productGuid))
											{
												ProductCodesThatWillBeUpgraded.Add (productGuid, productGuid);
											}
											ms.UpgradeableVersion = sVersion;
											// Only a WillUpgradeVersion result of 3 marks
											// feature-state migration; other positive results
											// still upgrade.
											ms.MigratingFeatureStates = (willUpgrade == 3);
											ms.InstalledLocation = productInstallDir;
											ms.IsAnUpgradeTarget = true;
											AnInstalledProduct newProduct = new AnInstalledProduct (productGuid, sVersion, productName, ms.MSIProductGuid, sLanguage);
											newProduct.BuildInstalledFeatureList ();
											AddUpgradeFeatures (mc, ms, newProduct);
											Trace.WriteLine (ms.MSIProductGuid + " will upgrade installed version " + sVersion + " of " + productName + " for " + newUpgrade, TraceEventType.Information.ToString ());
											Trace.WriteLine (productName + " " + sVersion + " installed features are " + newProduct.FeatureList + " and migrating feature states is " + willUpgrade, TraceEventType.Information.ToString ());
											if (!WillBeUpgraded.Contains (newProduct))
											{
												WillBeUpgraded.Add (newProduct);
											}
											// This is counted once per MSI, on its first matched
											// installed product.
											if (!msiCountedAsUpgraded)
											{
												++CountMsisUpgraded;
												msiCountedAsUpgraded = true;
											}
											// The flag is only ever cleared here, so one upgrade
											// of a product that is not an independent component
											// clears it for the whole run.
											if (!isIndependentComponent(ms.MSIProductGuid))
											{
												State[StateConstants.ONLYINDEPENDENTCOMPONENTUPGRADING] = false;
											}
										}
										else
										{
											// A version this row does not upgrade stops the setup
											// when the row is not detect-only, has nonzero
											// attributes, and either its minimum is not inclusive
											// or its maximum is inclusive. The product named by
											// INTOUCHACESSANYWHERE and independent components
											// never stop it.
											Trace.WriteLine (ms.MSIProductGuid + " will not upgrade installed version " + sVersion + " for " + newUpgrade, TraceEventType.Information.ToString ());
											//If we have an upgrade code that is not in MSI upgrade table and hence we are blocking the upgrade, we need to 
											//fail the install.
											if (!MsiUpgradeRow.bSameVersion && 
												((newUpgrade.Attrs & msidbUpgradeAttributesOnlyDetect) <= 0) && 
												((newUpgrade.Attrs & msidbUpgradeAttributesVersionMinInclusive) <= 0) &&
												newUpgrade.Attrs != 0)
											{
												if (String.Compare(productName, StateConstants.INTOUCHACESSANYWHERE, StringComparison.InvariantCultureIgnoreCase) != 0
													&& !isIndependentComponent(ms.MSIProductGuid))
												{
                                                    string ErrorCaption = lss.GetLocalizedTextFor("HigherVersionInstallError");
                                                    string ErrorMessage = "Higher version of some products are installed on the machine. Installation cannot proceed further. Exiting the setup.";

                                                    reportErrors.ReportAnError(ErrorCaption, ErrorMessage);


													// Returning here, unlike the catch below, skips
													// storing the un-upgraded, REINSTALLMODE and
													// independent-component lists in State.
													CountMsisUpgraded = -1;
													
													//Exit the function
													return;
												}
											}
											else if (!MsiUpgradeRow.bSameVersion &&
												((newUpgrade.Attrs & msidbUpgradeAttributesOnlyDetect) <= 0) && 
												((newUpgrade.Attrs & msidbUpgradeAttributesVersionMaxInclusive) == msidbUpgradeAttributesVersionMaxInclusive) &&
												newUpgrade.Attrs != 0)
											{
												if (String.Compare(productName, StateConstants.INTOUCHACESSANYWHERE, StringComparison.InvariantCultureIgnoreCase) != 0
													&& !isIndependentComponent(ms.MSIProductGuid))
												{
													string ErrorCaption = lss.GetLocalizedTextFor("HigherVersionInstallError");
													string ErrorMessage = "Higher version of some products are installed on the machine. Installation cannot proceed further. Exiting the setup.";

													reportErrors.ReportAnError(ErrorCaption, ErrorMessage);


													CountMsisUpgraded = -1;

													//Exit the function
													return;
												}
											}
										}
										++productIndex;
									}//else
								}//while (true)
							}//foreach
						}//using -  view
						msiInstaller.Dispose ();
					}//using - msiInstaller
					// This is inside the try, so after an exception the loop stops instead of
					// moving on to the next MSI.
					ms = mc.GetNextMsi (ms);
				}//try
				catch (Exception)
				{	//nothing here needs to be handed off to calling code					
                    // Any failure while reading an MSI or querying products ends the scan with -1
                    // after the error is reported.
                    string ErrorCaption = lss.GetLocalizedTextFor("InstallError");
                    string ErrorMessage = "Installation cannot proceed further. Exiting…";

                    reportErrors.ReportAnError(ErrorCaption, ErrorMessage);

					//returning error
					CountMsisUpgraded = -1;
					break;
				}//catch		
			}//while
			// These lists are stored even when the scan ended in the catch block, so later steps
			// see whatever was gathered up to that point.
			State[StateConstants.INSTALLEDUNUPGRADED] = this.installedunupgraded;
			State[StateConstants.REINSTALLMODEWITHA] = ReinstallModeFromMSI;
			State[StateConstants.INDEPENDENT_COMPONENT_FROMMSI] = independentComponetFromMSI;
		}
		/// <summary>
		/// Hands the features installed with the product being upgraded to the new packages' upgrade
		/// features. An explicit rule (upgraderequiredfeatures) always maps a feature to the feature
		/// and package it names; when feature states migrate, so does an upgrade rule
		/// (upgradefeatures), and a feature without a rule is carried into this package.
		/// </summary>
		private void AddUpgradeFeatures (MsiCollection mc, MsiForInstall ms, AnInstalledProduct installed)
		{
			List<UpgradeRule> explicitRules = State [StateConstants.EXPLICITUPGRADERULES] as List<UpgradeRule>;
			List<UpgradeRule> rules = State [StateConstants.UPGRADERULES] as List<UpgradeRule>;
			foreach (string feature in installed)
			{
				UpgradeRule rule = FindUpgradeRule (explicitRules, feature, installed.IPGuid);
				if (rule == null && ms.MigratingFeatureStates)
				{
					rule = FindUpgradeRule (rules, feature, installed.IPGuid);
				}
				if (rule != null)
				{
					if (rule.NewProductGuidToUse != null && mc.Contains (rule.NewProductGuidToUse))
					{
						mc.GetMsiByGuid (rule.NewProductGuidToUse).AddUpgradeFeature (rule.NewFeatureNameToUse);
					}
				}
				else if (ms.MigratingFeatureStates)
				{
					ms.AddUpgradeFeature (feature);
				}
			}
		}

		/// <summary>
		/// The first rule for this feature of this installed product, or null (the lists may hold
		/// null entries).
		/// </summary>
		private static UpgradeRule FindUpgradeRule (List<UpgradeRule> rules, string feature, string productGuid)
		{
			if (rules != null)
			{
				foreach (UpgradeRule rule in rules)
				{
					if (rule != null && rule.ContainsRule (feature, productGuid))
					{
						return rule;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The form list wins when present. Otherwise each quick-pick name maps to
		/// FeatureParent.FeatureName of the first feature whose QPParent equals it, so quick picks
		/// "X,Y" give "P.F,Q.G". With neither key the result is empty, and the caller then skips
		/// nothing.
		/// </summary>
		private string GetResponseFileFeatureList(Hashtable ResponseFileProperties)
		{
			string FeatureList = string.Empty;
			//For form based response files
			if (ResponseFileProperties["FeatureForm.SFeatureList"] != null)
			{
				FeatureList = ResponseFileProperties["FeatureForm.SFeatureList"] as string;
			}
			//For quickpick based response file
			else
			{
				string QPList = string.Empty;
				//Get the quickpicklist
				if (ResponseFileProperties["QPVerifyInstallForm.QuickPickList"] != null)
				{
					QPList = ResponseFileProperties["QPVerifyInstallForm.QuickPickList"] as string;
					char[] delimiters = new char[] { ',' };
					String[] SplitArray = QPList.Split(delimiters);
					FeatureCollection featureListQuickPick = State[StateConstants.LISTQUICKPICKNODES] as FeatureCollection;
					//Make a feature list from the quickpick list.
					foreach (string s in SplitArray)
					{
						foreach (FeatureNode currentFeature in featureListQuickPick)
						{
							if (String.Compare(s, currentFeature.QPParent) == 0)
							{
								if (!string.IsNullOrEmpty(FeatureList))
								{
									FeatureList += ",";
								}
								FeatureList += currentFeature.FeatureParent + "." + currentFeature.FeatureName;
								break;
							}
						}
					}
				}

			}
			return FeatureList;
		}
		/// <summary>
		/// Adds the product code once when the installed product's name matches an entry, ignoring
		/// case and version.
		/// </summary>
		private void AddProductGuidsinInstallandUnUpgradedList(string productName, string producversion, string productCode)
		{
			Trace.WriteLine("Inside AddProductGuidsinInstallandUnUpgradedList", TraceEventType.Information.ToString());
			List<IxtaVan.Core_BL.UnUpgradeProductDetails> UnUpgradeList = State[StateConstants.UNUPGRADEDPRODUCTS] as List<IxtaVan.Core_BL.UnUpgradeProductDetails>;
						
			if (UnUpgradeList != null && UnUpgradeList.Count > 0)
			{	
				Trace.WriteLine("Un Upgraded Product List Count is " + UnUpgradeList.Count, TraceEventType.Information.ToString());

				foreach (IxtaVan.Core_BL.UnUpgradeProductDetails  upgrade in UnUpgradeList)
				{
					Trace.WriteLine("Product Name " + upgrade.Name + " present in the un upgrade product list", TraceEventType.Information.ToString());
					Trace.WriteLine("Upgrading Product Name is " + productName, TraceEventType.Information.ToString());
					if (!string.IsNullOrEmpty(upgrade.Name))
					{
						if (String.Compare(productName.ToLower(), upgrade.Name.ToLower(), StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							if (installedunupgraded.Contains(productCode))
							{
								break;
							}
							else
							{
								Trace.WriteLine("adding product guid " + productCode + " to installedunupgraded list", TraceEventType.Information.ToString());
								installedunupgraded.Add(productCode);
								Trace.WriteLine("product name found in un upgraded product list so not adding in upgrade list", TraceEventType.Information.ToString());
								break;
							}
						}
					}
				}
			}
			Trace.WriteLine("Out of AddProductGuidsinInstallandUnUpgradedList", TraceEventType.Information.ToString());
		}
		private bool isIndependentComponent(string productGuid)
		{
			bool IsIndependentComp = false;
			FeatureCollection featureList = State[StateConstants.LISTFEATURENODES] as FeatureCollection;
			if (!string.IsNullOrEmpty(productGuid))
			{
				foreach (FeatureNode feature in featureList)
				{
					// && binds tighter than ||. A GUID counts when a feature node with that GUID
					// is marked independent, or when an MSI's IndependentComponent property listed
					// it.
					if (!string.IsNullOrEmpty(feature.MSIProdGuid) && 
						 string.Compare(feature.MSIProdGuid, productGuid) == 0 && feature.IsIndependentComponent
						 || independentComponetFromMSI.Contains(productGuid))
					{
						Trace.WriteLine("Independent Component found with guid " + feature.MSIProdGuid, TraceEventType.Information.ToString());
						IsIndependentComp = true;
						break;
					}
				}
			}
			return IsIndependentComp;
		}
		/// <summary>
		/// Function to check if the installed product is in the un upgraded list with the same product version
		/// </summary>
		/// <param name="productName">The installed product name</param>
		/// <param name="producversion">The installed product version</param>
		/// <returns>true if the product is in the un upgraded list</returns>
		private bool IsNotExistsInUnUpgradeList(string productName, string producversion)
		{
			// Returns true when an entry has the same name, ignoring case, and a version that
			// compares equal. The caller negates the result.
			bool IsExists = false;
			List<IxtaVan.Core_BL.UnUpgradeProductDetails> UnUpgradeList = State[StateConstants.UNUPGRADEDPRODUCTS] as List<IxtaVan.Core_BL.UnUpgradeProductDetails>;

			if (UnUpgradeList != null && UnUpgradeList.Count > 0)
			{
				Trace.WriteLine("Un Upgraded Product List Count is " + UnUpgradeList.Count, TraceEventType.Information.ToString());
				
				foreach (IxtaVan.Core_BL.UnUpgradeProductDetails upgrade in UnUpgradeList)
				{
					Trace.WriteLine("Product Name " + upgrade.Name + " present in the un upgrade product list", TraceEventType.Information.ToString());
					Trace.WriteLine("Upgrading Product Name is " + productName, TraceEventType.Information.ToString());
					if (!string.IsNullOrEmpty(upgrade.Name))
					{
						if (String.Compare(productName.ToLower(), upgrade.Name.ToLower(), StringComparison.InvariantCultureIgnoreCase) == 0
						    && CheckForProductVersion(producversion, upgrade.ProductVersion) == 0)
						{
							IsExists = true;
							Trace.WriteLine("product name found in un upgradedd product list so not adding in upgrade list", TraceEventType.Information.ToString());
							break;
						}
					}
				}
			}
			return IsExists;
		}
		private int CheckForProductVersion(string installedproductversion, string checkproductversion)
		{
			// The caller treats a result of 0 as equal versions.
			CompareVersionStrings comparedRelease = new CompareVersionStrings(installedproductversion, checkproductversion, 3);
			return comparedRelease.Comparison();
		}
		#region MSI installer manipulation routines

		/// <summary>
		/// These are bit values of the Attributes column in the Windows Installer Upgrade table.
		/// </summary>
		private int msidbUpgradeAttributesOnlyDetect = 2;
		private int msidbUpgradeAttributesVersionMinInclusive = 256;
		private int msidbUpgradeAttributesVersionMaxInclusive = 512;

		private List<AnInstalledProduct> AlreadyInstalled = new List<AnInstalledProduct> ();
		public List<AnInstalledProduct> WillBeUpgraded = new List<AnInstalledProduct>();
		private List<string> independentComponetFromMSI = new List<string>();
		private List<string> ReinstallModeFromMSI = new List<string>();

		//List to hold the installed but un upgraded products
		private List<string> installedunupgraded = new List<string>();

		/// <summary>
		/// true if any of the configured products is already installed
		/// </summary>
		public bool SomeAlreadyInstalled
		{
			get
			{
				return AlreadyInstalled.Count > 0;
			}
		}

		public string InstalledList
		{
			get
			{
				StringBuilder s = new StringBuilder ();
				foreach (AnInstalledProduct i in AlreadyInstalled)
				{
					s.AppendLine (i.IPName + " " + i.IPVersion);
				}
				return s.ToString ();
			}
		}

		/// <summary>
		/// Returns a list of product names that will be upgraded by this installation
		/// </summary>
		public string UpgradedList
		{
			get
			{
				// Entries are keyed by product GUID, so a product reached through several upgrade
				// rows is listed once, with the first version seen.
				Dictionary<string, string> UniqueLine = new Dictionary<string, string> ();
				foreach (AnInstalledProduct i in WillBeUpgraded)
				{
					if (!UniqueLine.ContainsKey (i.IPGuid))
					{
						string longStr = i.IPName + "|" + i.IPVersion;
						UniqueLine.Add (i.IPGuid, longStr);
					}
				}
				StringBuilder s = new StringBuilder ();
				foreach (KeyValuePair<string, string> keyvalpair in UniqueLine)
				{
					string[] temp = (keyvalpair.Value).Split ('|');
					s.AppendLine (temp[0] + " " + temp[1]);
				}

				return s.ToString ();
			}
		}

		/// <summary>
		/// Returns a list of product names that will be upgraded by this installation
		/// </summary>
		public string GetUpgradeList (List<string> hiddenProducts)
		{
			// Products in hiddenProducts are left out. Hashtable order is unspecified, so line
			// order may differ from WillBeUpgraded.
			Hashtable UniqueLine = new Hashtable ();
			foreach (AnInstalledProduct i in WillBeUpgraded)
				if ((!UniqueLine.Contains (i.IPGuid)) && (!hiddenProducts.Contains (i.IPGuid)))
					UniqueLine[i.IPGuid] = i;
			StringBuilder s = new StringBuilder ();
			foreach (object key in UniqueLine.Keys)
			{
				AnInstalledProduct i = (UniqueLine[key] as AnInstalledProduct);
				s.AppendLine (i.IPName + " " + i.IPVersion);
			}
			return s.ToString ();
		}

		/// <summary>
		/// Check if the current machine already has an install of product guid <paramref name="guid"/>
		/// if the product is already installed, it will be added to the <see cref="AlreadyInstalled"/> list
		/// </summary>
		/// <param name="guid">The guid to check a </param>
        [SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		private void ProductIsInstalled (string guid)
		{
			InstallState iState = Installer.QueryProductState (guid);

			// Only the Default and Local states count as installed; any other state leaves the
			// product out of AlreadyInstalled.
			if (iState == InstallState.Default || iState == InstallState.Local)
			{
				int msiIPStatus = 0;				
				string productName = Installer.GetProductInfo (guid, Installer.INSTALLPROPERTY_INSTALLEDPRODUCTNAME, ref msiIPStatus);				
				string productVersion = Installer.GetProductInfo (guid, Installer.INSTALLPROPERTY_VERSIONSTRING, ref msiIPStatus);
				AlreadyInstalled.Add (new AnInstalledProduct (guid, productVersion, productName, null, null));
				Trace.WriteLine ("mingui:Product " + productName + " " + productVersion + " is found to be installed on this machine." + Environment.NewLine, TraceEventType.Information.ToString ());
			}		
		}

		#endregion
	}	
}
