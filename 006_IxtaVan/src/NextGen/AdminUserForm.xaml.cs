/*
 * Collects, checks and applies an administrator service account for the installer. It either
 * creates a local user or verifies an existing one, then adds the account to the local
 * administrators group, grants logon rights and saves the account to the registry. The constructor
 * reads a shared state Hashtable and may mark the form to be skipped; Load fills the machine list,
 * and the Next handler runs the checks before calling AddUserPrivileges. SilentCall reaches the
 * same AddUserPrivileges path using values set through the S-prefixed setters, without the dialog
 * checks. AddUserPrivileges chains SetPrivileges and AddRegistryEntries, and any nonzero Win32
 * code along the way becomes a reported error and a null result.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxtaVan;
using IxtaVan.NextGen.Properties;
using IxtaVan.ViewModels;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

namespace IxtaVan.NextGen
{
	public partial class AdminUserForm : Window
	{
		/// <summary>
		/// Setting the name also records it under the "AdminUser.UserName" user property through
		/// the property manager, so mup must already have been read by the constructor.
		/// </summary>
		public string SUserName
		{
			set { m_UserName = value; mup.StoreUserProperty("AdminUser.UserName", value); }
		}
		public string SDomainName
		{
			set { m_DomainName = value; }
		}
		/// <summary>
		/// Only "true" in any letter case switches CreateLocalAccount on; null or any other text
		/// leaves the current value as it is, so this setter never turns it off.
		/// </summary>
		public string SCreateLocal
		{
			set
			{
				if (value != null)
				{
					string s = value.ToLower();
					if (s == "true")
						CreateLocalAccount = true;
				}
			}
		}

		/// <summary>
		/// Characters are appended to whatever m_Password already holds, because nothing clears it
		/// first; a null value is ignored.
		/// </summary>
		public string SPassword
		{
			set
			{
				if (value != null)
				{
                    foreach (char letter in value)
                    {
                        m_Password.AppendChar(letter);
                    }
				}
			}
		}

		/// <summary>
		/// Runs the account steps from previously set fields, with no validation and no prompts.
		/// When local creation is requested, a nonzero result from DoesUserAlreadyExist leads to
		/// CreateLocalUser, while a zero result is treated as an existing user. SetSpecialAccount
		/// runs only when the resulting code is 0. The return value is that of AddUserPrivileges:
		/// true on success, null after an error was reported.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		public bool? SilentCall()
		{
			bool? dlgRes = true;
			//Create user
			if (this.CreateLocalAccount)
			{
				int dwRes = UserManagement.DoesUserAlreadyExist(m_DomainName, m_UserName);
				if (dwRes != 0)
					dwRes = UserManagement.CreateLocalUser(m_UserName, m_Password);
				else dwRes = 0; //user already exists
				if (dwRes == 0)
					UserManagement.SetSpecialAccount(m_UserName);
			}
			dlgRes = AddUserPrivileges();
			return dlgRes;
		}
		/// <summary>
		/// Looks up the administrators group name, adds the user to it, grants logon rights and
		/// stores the account. Codes 0 and 1378 from the group add both count as success. Any other
		/// nonzero code goes to ReportError, which yields null; only the full path yields true.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		private bool? AddUserPrivileges()
		{
			StringBuilder groupname = null;
			int dwRes = UserManagement.GetLocalAdminGroupName(out groupname);
			if (dwRes != 0)
				return ReportError(dwRes);

			dwRes = UserManagement.MakeUserLocalAdministrator(groupname.ToString(), m_UserName, m_DomainName);
			if ((dwRes == 0) || (dwRes == 1378)) //if adding user to the group was successful or it is already a member
			{
				String StrUserName;
				String DomainName = null;

				// A missing domain, or one equal to the machine name ignoring case, means a local
				// account: the bare name is stored and null is passed as the domain. For example,
				// domain "CORP" and user "svc" on machine "HOST1" give "CORP\svc" and domain
				// "CORP".
				if ((m_DomainName == null) || (m_DomainName.ToUpper() == Environment.MachineName.ToUpper()))
				{
					StrUserName = m_UserName;
					DomainName = null;
				}
				else
				{
					StrUserName = m_DomainName + @"\" + m_UserName;
					DomainName = m_DomainName;
				}

				// The group-add code is passed in, but SetPrivileges replaces it with the codes of
				// its own calls.
				dwRes = SetPrivileges(dwRes, DomainName);
				switch (dwRes)
				{
					case 0:
					case 1378://Don't treat error name already a member of the group
						return AddRegistryEntries(StrUserName);

					default:
						return ReportError(dwRes);
				}
				       
			}
			else {
				return ReportError(dwRes);
			}
		}

		/// <summary>
		/// Local accounts get the service and batch logon rights plus the two deny-interactive
		/// rights; other accounts get only the two logon rights. The value returned is the code
		/// from the final AddRequiredPrivilege call.
		/// </summary>
		private int SetPrivileges(int result, string domainName)
		{
			//Set the user's privileges
			string rights;
			string[] rightsarray;
			if (CreateLocalAccount)
			{
				rights = "SeServiceLogonRight;SeBatchLogonRight;SeDenyInteractiveLogonRight;SeDenyRemoteInteractiveLogonRight";
				rightsarray = rights.Split(';');
			}
			else
			{
				//if this is an admin account, dont deny other user rights.
				rights = "SeServiceLogonRight;SeBatchLogonRight";
				rightsarray = rights.Split(';');
			}

			foreach (string right in rightsarray)
			{
				result = UserManagement.AddRequiredPrivilege(right, domainName, this.m_UserName);
			}

			return result;
		}

		/// <summary>
		/// Writes the qualified user name and password through StoreAccount. Only after a zero
		/// result is SetAdminUserCreated called; the constructor checks IsAdminUserCreated on the
		/// same type to decide whether to skip this form.
		/// </summary>
		private bool? AddRegistryEntries(string DomainUserName)
		{
			StoreAccount objStore = new StoreAccount(DomainUserName, m_Password);

			int nResult = objStore.WriteToRegistry();
			if (nResult != 0)
				return ReportError(nResult);

			m_AdminUserCheck.SetAdminUserCreated();
			return true;
		}
		/// <summary>
		/// Hands the Win32 code to the shared ReportErrors object from the state table and returns
		/// null, which the callers pass on as their failure result.
		/// </summary>
		private bool? ReportError(int result)
		{
			ReportErrors reporter = m_StateValues[IxtaVan.StateConstants.REPORTERRORS] as ReportErrors;
			reporter.ReportWin32Error(result);
			return null;
		}

		/// <summary>
		/// Loads the message strings from resources first, then reads the shared state table; props
		/// and m_StateValues end up referring to the same table. If somedata is null, both fields
		/// stay null and the first indexer access throws; the catch only writes a trace warning, so
		/// the controls are never built. When the account was already created, or an uninstall or
		/// repair is running, SKIPTHISFORM is set and InitializeComponent is not called on that
		/// path either.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		public AdminUserForm(Hashtable somedata)
		{
			IDS_PASSWORDMISMATCH = Properties.Resources.IDS_AUF_PASSWORDMISMATCH;
            IDS_PASSWORDEMPTY = Properties.Resources.IDS_AUF_PASSWORDEMPTY;
			IDS_PASSWORDPOLICY = Properties.Resources.IDS_AUF_PASSWORDPOLICY;
            IDS_USERNAMEERROR = Properties.Resources.IDS_AUF_USERNAMEERROR;
            IDS_USERNAMEONLYWITHSPACESPERIODS = Properties.Resources.IDS_AUF_USERNAMEONLYWITHSPACESPERIOD;
            IDS_USERNAMEEMPTY = Properties.Resources.IDS_AUF_USERNAMEEMPTY;
            IDS_USERNAMEMATCHERROR = Properties.Resources.IDS_AUF_USERNAMEMATCHERROR;
			try
			{
				if (somedata != null)
				{
					props = somedata;
					m_StateValues = somedata;
				}
				MyOpts = props[IxtaVan.StateConstants.OPTIONS] as CInstallOptions;
				mup = m_StateValues[StateConstants.USERPROPERTYMANAGER] as ManageUserProperties;
				m_AdminUserCheck = new AdminUserCheck();

				m_Password = new System.Security.SecureString();
				m_PasswordVerify = new System.Security.SecureString();
				//If this form has been processed during install, skip this form during repair or uninstall
				if (m_AdminUserCheck.IsAdminUserCreated || Helper.DoingUnInstall(somedata) || Helper.DoingRepair(somedata))
				{
					m_StateValues[IxtaVan.StateConstants.SKIPTHISFORM] = 1;
				}
				else
				{
					InitializeComponent();
                    // Pressing the left mouse button anywhere on the window starts a drag, so the
                    // borderless window can be moved.
                    this.MouseLeftButtonDown += delegate { DragMove(); };
					// FORMINDEX must hold a boxed int; a missing key gives null, the cast throws,
					// and the catch below logs it.
					int index = (int)m_StateValues[IxtaVan.StateConstants.FORMINDEX];
					if (index == 0)
					{
						//When we have only one form, this is kept collapsed
						this.AdminUserBack.Visibility = Visibility.Collapsed;
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(String.Concat("Exception caught in AdminUserForm constructor. Exception -", ex.Message, " stack trace is ", ex.StackTrace), TraceEventType.Warning.ToString());
			}
		}

		/// <summary>
		/// Returns early when the do-not-show workflow has already handled the form. Otherwise it
		/// fills the combo with server names from DomainServerList and selects the current machine;
		/// if the machine is not in the list, IndexOf gives -1 and nothing is selected. The combo
		/// is locked and the local-account box checked, so a local account is the default.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		private void AdminUserForm_Load(object sender, RoutedEventArgs e)
		{
			if (RunDoNotShowWorkFlow()) return;
			lss = m_StateValues[IxtaVan.StateConstants.LOCALIZECLASS] as LocalizedStrings;
			this.Title = lss.LocalizedFormTitle;

			DomainServerList domain = new DomainServerList();
			DomainTest domainTest = new DomainTest();
			domainTest.IsInDomain();

			foreach (string domainName in domain.ServerNames)
			{
				cmbMachineName.Items.Add(domainName);
			}

			string strMachineName = System.Environment.MachineName;

			int index = cmbMachineName.Items.IndexOf(strMachineName);
			cmbMachineName.SelectedIndex = index;
			cmbMachineName.IsEnabled = false;

			this.chkLocalAccount.IsChecked = true;

			if( MyOpts.Contains( CInstallOptions.Options.InstallGuideButton ) )
			{
				// For silent display the help file directory is the current directory, so don't show this button.
				AdminUserViewInstallGuide.Visibility = Visibility.Visible;
			}
			else
			{
				AdminUserViewInstallGuide.Visibility = Visibility.Collapsed;
			}

		}

		/// <summary>
		/// When the do-not-show flag is set for this form type, the dialog closes with true without
		/// any input. With no BACK value it goes through the Back handler, which records BACK as
		/// "true"; with BACK equal to "false" it sets DialogResult directly. Any other BACK value
		/// leaves DialogResult untouched. In all of these cases it returns true, so Load stops.
		/// </summary>
		private bool RunDoNotShowWorkFlow()
		{
			bool fStatus = false;

			if (IxtaVan.CommonUtil.IsDoNotShowSet(props, GetType().Name))
			{
				if (props[StateConstants.BACK] == null)
				{
					AdminUserFormBack_Click(this, null);
				}
				else
				{
					if ((props[StateConstants.BACK] != null) &&
						(props[StateConstants.BACK].ToString().CompareTo("false") == 0))
					{
						DialogResult = true;
					}
				}
				fStatus = true;
			}

			return fStatus;
		}

		/// <summary>
		/// Both this handler and the do-not-show workflow close with DialogResult true; only the
		/// BACK entry in the shared state differs.
		/// </summary>
		private void AdminUserFormBack_Click(object sender, RoutedEventArgs e)
		{
			this.Topmost = false;
			m_StateValues[IxtaVan.StateConstants.BACK] = "true";
			this.DialogResult = true;
		}

		/// <summary>
		/// Copies the inputs into the fields, rebuilding both SecureStrings from the password boxes
		/// on every click. It then checks the name, the password and the name against the machine,
		/// in that order. For a local account it requires DoesUserAlreadyExist to return 2221
		/// before creating the user; for an existing account it verifies the credentials through
		/// CheckUser. Any failure shows a message, sets DialogResult to null and returns before
		/// privileges are touched. The wait cursor is restored in finally on every path.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		private void AdminUserFormNext_Click(object sender, RoutedEventArgs e)
		{
            this.Topmost = false;
            Cursor cursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.Wait;
                this.SUserName = this.txtUserName.Text.Trim();
                // Clearing before appending matters because the SPassword setter and earlier
                // clicks append to the same SecureStrings.
                m_Password.Clear();
                m_PasswordVerify.Clear();
                foreach (char letter in this.txtPassword1.Password)
                {
                    m_Password.AppendChar(letter);
                } // for each-char

                foreach (char letter in this.txtConfirmPassword.Password)
                {
                    m_PasswordVerify.AppendChar(letter);
                } // for each-char

                this.SDomainName = this.cmbMachineName.Text.Trim();
                // IsChecked.Value assumes the box is not in the indeterminate state, which would
                // make it null and throw.
                this.CreateLocalAccount = this.chkLocalAccount.IsChecked.Value;
                //When 'Next' is clicked
                m_StateValues[IxtaVan.StateConstants.ADMINUSERNEXT] = true;


                // do validations
                if (!ValidateUserName(m_UserName))
                {
                    this.DialogResult = null;
                    return;
                }

                if (!ValidatePassword(m_Password, m_PasswordVerify))
                {
                    this.DialogResult = null;
                    return;
                }
                if (IsUserNameMatchComputer(m_UserName, m_DomainName))
                {
                    this.DialogResult = null;
                    return;
                }

                if (this.CreateLocalAccount)
                {
                    int dwRes = UserManagement.DoesUserAlreadyExist(m_DomainName, m_UserName);
                    // A zero result means the name already exists, so creation is refused rather
                    // than reusing that account.
                    if (dwRes == 0)
                    {
                        ReportErrors reporter0 = m_StateValues[IxtaVan.StateConstants.REPORTERRORS] as ReportErrors;
                        reporter0.ReportWin32Error(2224); // the user account already exists
                        this.DialogResult = null;
                        return;
                    }
                    else
                    {
                        if (dwRes != 2221) // anything other than "user not found"
                        {
                            ReportErrors reporter = m_StateValues[IxtaVan.StateConstants.REPORTERRORS] as ReportErrors;
                            reporter.ReportWin32Error(dwRes);
                            this.DialogResult = null;
                            return;
                        }
                    }

                    // Reached only when the lookup returned 2221; the new account takes its
                    // password from m_Password.
                    dwRes = UserManagement.CreateLocalUser(m_UserName, m_Password);
                    if (dwRes != 0)
                    {
                        ReportErrors reporter1 = m_StateValues[IxtaVan.StateConstants.REPORTERRORS] as ReportErrors;
                        reporter1.ReportWin32Error(dwRes);
                        this.DialogResult = null;
                        return;
                    }
                    UserManagement.SetSpecialAccount(m_UserName);
                }
                else
                {
                    //Verify user passed in
                    int dwRes = 0;
                    string strMachine = System.Environment.MachineName;
                    string strDomain = null;
                    // The comparison ignores case; a match leaves strDomain null, so CheckUser
                    // checks the account on the local machine.
                    if (strMachine.ToLowerInvariant() == m_DomainName.ToLowerInvariant())
                    {
                        Trace.WriteLine(@"Local machine account check on user " + m_UserName, TraceEventType.Information.ToString());
                    }
                    else
                    {
                        strDomain = m_DomainName;
                    }
                    try
                    {
                        dwRes = WindowFunctions.CheckUser(m_UserName, m_Password, strDomain);
                    }
                    catch (DllNotFoundException excp)
                    {
                        DisplayMessageBox.Show(excp.Message, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
                        this.DialogResult = null;
                        return;
                    }

                    // CheckUser codes 1 and 3 are mapped to Win32 codes 1326 and 1355 for
                    // reporting. Any other positive code is treated as a password policy failure
                    // that the user can accept with Yes. Zero or negative codes go straight on to
                    // AddUserPrivileges.
                    if (dwRes > 0)
                    {
                        ReportErrors reporter = m_StateValues[IxtaVan.StateConstants.REPORTERRORS] as ReportErrors;
                        if (dwRes == 1)
                        {
                            reporter.ReportWin32Error(1326);
                            this.DialogResult = null;
                            return;
                        }
                        else if (dwRes == 3)
                        {
                            reporter.ReportWin32Error(1355);
                            this.DialogResult = null;
                            return;
                        }
                        else
                        {
                            Trace.WriteLine(@"User " + m_UserName + " password policy failure", TraceEventType.Warning.ToString());

                            MessageBoxResult res = DisplayMessageBox.Show(IDS_PASSWORDPOLICY, lss.LocalizedFormTitle, DisplayMessageBoxButton.YesNo, DisplayMessageBoxImage.Warning);
                            if (res != MessageBoxResult.Yes)
                            {
                                this.DialogResult = null;
                                return;
                            }
                        }
                    }
                }

                // The result, true or null, becomes the dialog result on both the local and the
                // existing-account paths.
                this.DialogResult = AddUserPrivileges();
            }
            finally
            {
                this.Cursor = cursor;
            }
		}

        /// <summary>
        /// Opens the cancel confirmation dialog. Only an explicit false from it closes this form
        /// with false; true or null leaves DialogResult unset.
        /// </summary>
        private void AdminUserFormCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            CancelForm dlgCancel = new CancelForm(this.props);
            bool? dlgRes = dlgCancel.ShowDialog();
            if ((dlgRes != null) && (dlgRes == false))
                this.DialogResult = dlgRes;
        }

		/// <summary>
		/// Works with KeyDown: after Alt+F4 the flag is set, so exactly one close attempt is
		/// cancelled and the flag is reset. Other closes go through.
		/// </summary>
		private void AdminUserForm_FormClosing(object sender, CancelEventArgs e)
		{
			if (bFormClosing)
			{
				e.Cancel = true;
				bFormClosing = false;
			}
		}

		/// <summary>
		/// When checked, the machine name is selected and the combo locked; when unchecked, the
		/// user's logon domain is selected and the combo unlocked. A missing entry gives -1, which
		/// clears the selection.
		/// </summary>
		private void chkLocalAccount_Clicked(object sender, RoutedEventArgs e)
		{
			int index;
			if (this.chkLocalAccount.IsChecked.Value)
			{
				index = this.cmbMachineName.Items.IndexOf(Environment.MachineName);
				cmbMachineName.IsEnabled = false;
			}
			else
			{
				index = cmbMachineName.Items.IndexOf(System.Environment.UserDomainName);
				cmbMachineName.IsEnabled = true;
			}

			cmbMachineName.SelectedIndex = index;
		}

		#region Private Method
		/// <summary>
		/// The checks run in order (empty, all periods, forbidden characters) and show only the
		/// first failing message. Returns false when any check failed.
		/// </summary>
		private bool ValidateUserName(string username)
		{
			bool dlgRes = true;
			// not empty.
			if (string.IsNullOrEmpty(username))
			{
				DisplayMessageBox.Show(IDS_USERNAMEEMPTY, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
				dlgRes = false;
			}

			// User name contains only spces or sepriod 
			else if (IsUserNameOnlyWithSpacesOrPeriods(username))
			{
				DisplayMessageBox.Show(IDS_USERNAMEONLYWITHSPACESPERIODS, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
				dlgRes = false;
			}

			// valid user name.
			else if (!IsValidUserName(username))
			{
				DisplayMessageBox.Show(IDS_USERNAMEERROR, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
				dlgRes = false;
			}
			return dlgRes;
		}

		/// <summary>
		/// Lengths are compared before any conversion, so empty or different-length input never
		/// copies the secrets out. Otherwise both are copied into BSTRs and compared ordinally as
		/// strings, and the unmanaged copies are zeroed and freed in finally.
		/// </summary>
		private bool ValidatePassword(SecureString password, SecureString confirmpassword)
		{
			// field is empty.
			if (password.Length <= 0)
			{
				DisplayMessageBox.Show(IDS_PASSWORDEMPTY, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
				return false;
			}
			// the password and confirm not match.
			if (password.Length != confirmpassword.Length)
			{
				DisplayMessageBox.Show(IDS_PASSWORDMISMATCH, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
				return false;;
			}

			bool dlgRes = true;

			IntPtr stringPtr1 = IntPtr.Zero,
				stringPtr2 = IntPtr.Zero;
			try
			{
				stringPtr1 = Marshal.SecureStringToBSTR(password);
				stringPtr2 = Marshal.SecureStringToBSTR(confirmpassword);
				if (!string.Equals(Marshal.PtrToStringBSTR(stringPtr1), Marshal.PtrToStringBSTR(stringPtr2)))
				{
					DisplayMessageBox.Show(IDS_PASSWORDMISMATCH, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
					dlgRes = false;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error in reading password/confirm password from secure string" + ex.StackTrace + " " + ex.Message, TraceEventType.Warning.ToString());
			}
			finally
			{
				if (stringPtr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(stringPtr1);
				if (stringPtr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(stringPtr2);
			}
			return dlgRes;
		}

		/// <summary>
		/// Returns true only when every character is '.'; the first other character returns false.
		/// An empty string would return true, but the caller has already rejected empty names.
		/// </summary>
		private bool IsUserNameOnlyWithSpacesOrPeriods(string username)
		{
			for (int i = 0; i < username.Length; i++)
			{
				if (username[i].CompareTo('.') != 0)
				{	//Contains other than periods. So its valid.
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reached only with a non-empty name that is not all periods; returns false as soon as any
		/// listed character is found.
		/// </summary>
		private bool IsValidUserName(string username)
		{
			//An account name cannot consist solely of periods (.) or spaces, or contain any of the following characters: 
				// , ( comma ) 
				// : ( colon ) 
				// ; ( semicolon ) 
				// = ( equal sign ) 
				// / ( forward slash ) 
				// \ ( backslash ) 
				//[ (open bracket) and ] ( close bracket ) 
				// |(Vertical Bar) 
				//+ (Plus) 
				//* (Asterisk) 
				//? (Question mark) 
				//< (Angle Brace, open) 
				//> (Angle brace, Close) 
			//Reference http://support.microsoft.com/?kbid=909264

			if (username.Contains("/")
					|| username.Contains(@"\")
					|| username.Contains("[") || username.Contains("]")
					|| username.Contains(":")
					|| username.Contains(";")
					|| username.Contains("|")
					|| username.Contains("=")
					|| username.Contains(",")
					|| username.Contains("+")
					|| username.Contains("*")
					|| username.Contains("?")
					|| username.Contains("<") || username.Contains(">"))
				return false;
			return true;
		}

		/// <summary>
		/// The comparison ignores case, so user "HOST1" with computer name "host1" is refused with
		/// the match message; computername comes from the combo text.
		/// </summary>
		private bool IsUserNameMatchComputer(string username, string computername)
		{
			if (username.ToUpper() == computername.ToUpper())
			{
				DisplayMessageBox.Show(IDS_USERNAMEMATCHERROR, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
				return true;
			}
			return false;
			
		}

		/// <summary>
		/// Asks NetGetDCName for a domain controller of the selected combo entry, and any nonzero
		/// result gives false. The buffer is freed in finally whether or not the call succeeded,
		/// and SelectedItem must be set.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		private bool IsValidDomainName()
		{
			string strMachineName = cmbMachineName.SelectedItem.ToString();
			IntPtr buf = IntPtr.Zero;
			bool result = true;
			try
			{
				int nRes = WindowFunctions.NetGetDCName(null, strMachineName, out buf);
				if (nRes != 0)
				{
					result = false;
				}
			}
			finally
			{
				WindowFunctions.NetApiBufferFree(buf);
			}
			return result;
		}

		/// <summary>
		/// Builds a level-1 user record straight from the text boxes, including the plain password
		/// from the password box. It calls NetUserAdd with a null server, so the account is created
		/// on this machine, and returns the status code, 0 on success.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		private int CreateLocalUser()
		{
			int defResult = 0;
			WindowFunctions.USER_INFO_1 uInfo = new WindowFunctions.USER_INFO_1();
			uInfo.sUsername = this.txtUserName.Text.Trim();
			uInfo.sPassword = this.txtPassword1.Password;
			//USER_PRIV_GUEST   = 0x0
			//USER_PRIV_USER    = 0x1
			//USER_PRIV_ADMIN   = 0x2
			//USER_PRIV_MASK    = 0x3 
			uInfo.uiPriv = 1;
			uInfo.sHome_Dir = null;
			uInfo.sComment = null;
			uInfo.sScript_Path = null;
			// UF_SCRIPT | UF_PASSWD_CANT_CHANGE | UF_DONT_EXPIRE_PASSWD
			uInfo.uiFlags = 0x10041;
			defResult = WindowFunctions.NetUserAdd(null, 1, ref uInfo, 0);
			return defResult;
		}

		/// <summary>
		/// Qualifies the name with the domain unless the domain equals the machine name exactly
		/// (case-sensitive here). It then adds one member at level 3 to the group on this machine
		/// and returns the NetLocalGroupAddMembers code.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		private int MakeUserLocalAdministrator(string AdminGroup, string strUserName, String strDomainName)
		{
			String StrUserName;
			if (strDomainName != Environment.MachineName)
				StrUserName = strDomainName + @"\" + strUserName;
			else
				StrUserName = strUserName;

			WindowFunctions.LOCALGROUP_MEMBERS_INFO_3 localGroupMemberInfo3;
			localGroupMemberInfo3.lgrmi3_domainandname = StrUserName;
			int result = WindowFunctions.NetLocalGroupAddMembers(null, AdminGroup, 3, ref localGroupMemberInfo3, 1);
			if (result != 0)
			{
				return result;
			}
			return result;
		}

		/// <summary>
		/// Any mouse movement over the window drops Topmost.
		/// </summary>
		private void AdminUserForm_MouseMove(object sender, MouseEventArgs e)
		{
			this.Topmost = false;
		}

		/// <summary>
		/// Builds the message from the system text for the code: code 5, for example, gives the
		/// localized "TextError" word, then " 5: ", then the system description.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		[SecuritySafeCritical]
		private void DisplayErrorMessage(int ErrorCode)
		{
			string strErrorString = new Win32Exception(ErrorCode).Message;
			DisplayMessageBox.Show(lss.GetLocalizedTextFor("TextError") + " " + ErrorCode.ToString() + ": " + strErrorString, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
		}

		/// <summary>
		/// Alt+F4 arrives as a system key, so SystemKey is checked instead of Key.
		/// </summary>
		private void AdminUserForm_KeyDown(object sender, KeyEventArgs e)
		{
			if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
				bFormClosing = true;
		}

		/// <summary>
		/// The guide is looked up relative to the folder of the XMLFILE path in the state table.
		/// </summary>
		private void AdminUserViewInstallGuide_Click(object sender, EventArgs e)
		{
			this.Topmost = false;
			HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[IxtaVan.StateConstants.XMLFILE] as string), MyOpts, props);
		}
		#endregion

		#region Private Fields

        /// <summary>
        /// After construction, props and m_StateValues hold the same Hashtable, so entries written
        /// through one are seen through the other.
        /// </summary>
        private Hashtable props;
        private IxtaVan.CInstallOptions MyOpts;
		private AdminUserCheck m_AdminUserCheck;
		private Hashtable m_StateValues;
		private IxtaVan.ManageUserProperties mup;
		private IxtaVan.LocalizedStrings lss;
		/// <summary>
		/// True means a new local account is created; it also selects the wider set of rights in
		/// SetPrivileges.
		/// </summary>
		private bool CreateLocalAccount;
		private string m_UserName;
		/// <summary>
		/// The password and its confirmation are kept as SecureStrings; ValidatePassword exposes
		/// them only briefly as BSTRs.
		/// </summary>
		private SecureString m_Password;
		private SecureString m_PasswordVerify;
		private string m_DomainName;
		/// <summary>
		/// Set by Alt+F4 in KeyDown and consumed by the closing handler.
		/// </summary>
		private bool bFormClosing = false;
		/// <summary>
		/// Localized message texts, read from resources in the constructor before anything that can
		/// throw.
		/// </summary>
		string IDS_PASSWORDMISMATCH;
		string IDS_PASSWORDEMPTY;
		string IDS_PASSWORDPOLICY;
        string IDS_USERNAMEERROR;
        string IDS_USERNAMEONLYWITHSPACESPERIODS;
        string IDS_USERNAMEEMPTY;
        string IDS_USERNAMEMATCHERROR;

		#endregion

	}
}
