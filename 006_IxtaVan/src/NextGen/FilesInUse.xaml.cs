/*
 * A WPF dialog lists files in use, taken from the list passed to its constructor, and reports the
 * user's choice to its caller. Each of the Cancel, Next and Try Again handlers stores a button
 * code in DialogResultValue and then sets DialogResult, which closes the dialog. An Alt+F4
 * keystroke sets a flag that makes the next Closing event cancel itself, so that shortcut does not
 * close the window. The install guide button is shown only when the install options include it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Shell;
using System.Windows.Input;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Security;
using Microsoft.Win32.SafeHandles;
using IxtaVan;
using System.ComponentModel;

namespace IxtaVan.NextGen {
    /// <summary>
    /// Interaction logic for FilesInUse.xaml
    /// </summary>

    //----------------------------------------------------------------------------
    //
    // FilesInUse.xaml.cs -  C# source behind for FilesInUse.xaml
    //
    // Description:
    //      Handles source for the Files in Use dialogs. 
    //
    //----------------------------------------------------------------------------
    public partial class FilesInUse : Window {

        CInstallOptions MyOpts;
        private List<String> FileList;

        Hashtable props;
        private LocalizedStrings lss;
        private bool bFormClosing;

        public int DialogResultValue;



        /// <summary>
        /// Accepts the list of the files in use from the platform InstallBootstrap.exe, which is used to dynamically populate the list box. 
        /// </summary>
        public FilesInUse(List<String> _files, Hashtable _props)
        {
            // Any exception during setup, such as a missing localization entry, is only logged as
            // a warning, and the rest of the setup is skipped.
            try {
                InitializeComponent();
                // A left-button press anywhere on the window starts a drag, so the window can be
                // moved by any point.
                this.MouseLeftButtonDown += delegate { DragMove(); };

                props = _props;
                // Because of the `as` casts, a missing or wrongly typed entry yields null rather
                // than throwing here.
                MyOpts = props[(String)(StateConstants.OPTIONS)] as CInstallOptions;
                lss = props[(String)(StateConstants.LOCALIZECLASS)] as LocalizedStrings;
                // Intialize the localized strings we will be using.
                this.Title = lss.LocalizedFormTitle;


                FileList = _files;

                // populate the list box with each file in use. 
                foreach (String s in FileList) {
                    FileListBox.Items.Add(s);
                }
               
            }
            
            catch (Exception ex) {
                Trace.WriteLine("Exception caught in FilesInUse constructor"
                        + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        #region Event Handlers
        private void FilesInUseCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResultValue carries the button code; DialogResult is set to true for every
            // button, so callers must read DialogResultValue.
            DialogResultValue = (int)InstallerButtonBar.DialogResult.RESULT_BTN_CANCEL;
            DialogResult = true;
        }

        private void FilesInUseNext_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResultValue = (int)InstallerButtonBar.DialogResult.RESULT_BTN_NEXT;
            this.DialogResult = true;
        }

        private void FilesInUseTryAgain_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResultValue = (int)InstallerButtonBar.DialogResult.RESULT_BTN_TRYAGAIN;
            this.DialogResult = true;
        }

        private void FilesInUse_Loaded(object sender, RoutedEventArgs e)
        {
            // A null MyOpts is treated the same as the option being absent.
            if (MyOpts != null && MyOpts.Contains(CInstallOptions.Options.InstallGuideButton)) {
                this.FilesInUseViewInstallGuide.Visibility = Visibility.Visible;
            } else {
                // Hidden, unlike Collapsed, keeps the button's layout space.
                this.FilesInUseViewInstallGuide.Visibility = Visibility.Hidden;
            }

        }
        #endregion

        #region Key Handlers
        private void FilesInUse_Closing(object sender, CancelEventArgs e)
        {
            // The flag is cleared after one use, so only the close that follows Alt+F4 is
            // cancelled.
            if (bFormClosing) {
                e.Cancel = true;
                bFormClosing = false;
            }

        }

        private void FilesInUse_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // WPF reports Alt combinations as Key.System, so F4 is found in SystemKey rather than
            // Key.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt
                && e.SystemKey == System.Windows.Input.Key.F4) {
                bFormClosing = true;
            }
        }

        #endregion

        public int SilentCall()
        {
            // Returns the constant 1 without showing the dialog.
            return 1;
        }

        private void FilesInUseViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            // Clearing Topmost lets the guide window appear above this dialog.
            this.Topmost = false;
            // The guide location is the folder of the XMLFILE path stored in props.
            HelpFileNode.DisplayInstallGuide(System.IO.Path.GetDirectoryName(props[(String)(StateConstants.XMLFILE)] as String), MyOpts, props);
        }
    }
}
