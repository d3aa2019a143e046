/*
 * Hosts two day-based graphs, both built from one shared list and therapy database whenever Fill
 * runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValvaTec
{
	/// <summary>
	/// CAmultiView.xaml 的交互逻辑
	/// </summary>
	public partial class CAmultiView : UserControl
	{
		public CAmultiView()
		{
			this.InitializeComponent();
		}
		/// <summary>
		/// Each call replaces both graphs with newly built ones.
		/// </summary>
		public void Fill(ref ListView list, ref DBtherapies dbt)
		{
			cagraphdaysresults.Content = new CAgraphDaysResults(ref list, ref dbt);
			cagraphdaystherapies.Content = new CAgraphDaysTherapies(ref list, ref dbt);
		}
	}
}
