/*
 * Shows one FA therapy's set flow (stored in hundredths, so 1250 shows as 12.5), its set minutes
 * and seconds, and its measured time split so that 95000 ms shows as 1 min 35 s; each half is
 * filled only if its lookup succeeds.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValvaTec
{
	/// <summary>
	/// Interaction logic for FAsingleView.xaml
	/// </summary>
	public partial class FAsingleView : UserControl
	{
		public FAsingleView()
		{
			this.InitializeComponent();
		}

		public void Fill(string list_id, ref DBtherapies dbt)
		{
			FAparams faParams = new FAparams();
			uint timetot = 0;
			double val = 0;

			if (dbt.FAparams(list_id, ref faParams))
			{
				val = faParams.flow / 100.0;
				faFlow.Text = val.ToString("0.0");
				faMin.Text = faParams.min.ToString();
				faSec.Text = faParams.sec.ToString();
			}
			if (dbt.FAdata(list_id, ref timetot))
			{
				uint totsecs = timetot / 1000;
				uint mins = totsecs / 60;
				uint secs = totsecs - (60 * mins);

				faMins.Text = mins.ToString();
				faSecs.Text = secs.ToString();
			}
		}
	}
}
