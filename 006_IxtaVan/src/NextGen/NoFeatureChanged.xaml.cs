/*
 * Tells the user that maintenance changed no features and closes on OK. The title is the product
 * name from the property table followed by " Installation".
 */
using System.Windows;
using System.Collections;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace IxtaVan.NextGen
{
	/// <summary>
	/// Interaction logic for NoFeatureChanged.xaml
	/// </summary>
	public partial class NoFeaturesChangedMaint : Window
	{
		bool NoFeatureSelect;

		public NoFeaturesChangedMaint(Hashtable props)
		{
            try
            {
			    InitializeComponent();
                MouseLeftButtonDown += delegate { DragMove(); };
			    Title = props[StateConstants.MAINPRODUCTNAME] as string + " Installation";
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in NoFeaturesChangedMaint constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
		}

		/// <summary>
		/// Write-only; it must be set before the window loads, because only Load reads it.
		/// </summary>
		public bool NoFeatureSelected
		{
			set { NoFeatureSelect = value; }
		}

		private void NoFeatureChanges_ButtonclickOK(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void NoFeaturesChangedMaint_Load(object sender, RoutedEventArgs e)
		{
			// Swaps the first message for the second; when false, the visibility set in markup
			// stays.
			if (NoFeatureSelect == true)
			{
				textBox1.Visibility = Visibility.Hidden;
				textBox2.Visibility = Visibility.Visible;
			}
		}
	}
}
