/*
 * Shows the parameters and the result of one therapy, looked up by list id in the therapy
 * database. Fill reads the parameters, then the result, turning codes into labels and times into
 * text. A graph is built only when the result has cycles.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValvaTec
{
	/// <summary>
	/// CAsingleView.xaml 的交互逻辑
	/// </summary>
	public partial class CAsingleView : UserControl
	{
		/// <summary>
		/// Kept so that the graph built in Fill gets the same id and database.
		/// </summary>
		private string m_list_id;
		private DBtherapies m_dbt;
		public CAsingleView()
		{
			this.InitializeComponent();
		}
		
		public void Fill(string list_id, ref DBtherapies dbt)
		{
			CAparams caParams = new CAparams();
			CAresult caResult = new CAresult();
			string[] modes = new string[3] { "Manual", "Auto", "Sync" };
			double val = 0;

			m_list_id = list_id;
			m_dbt = dbt;

			if (dbt.CAparams(list_id, ref caParams))
			{
				// The mode picks Manual, Auto or Sync from modes, so it must be 0 to 2.
				caMode.Text = modes[caParams.mode];
				caPi.Text = caParams.pi.ToString();
				caPe.Text = caParams.pe.ToString();
				caRamp.Text = caParams.ramp.ToString();
				if (caParams.mode == 0) // Manual
				{
					caTi.Text = "-";
					caTe.Text = "-";
					caTp.Text = "-";
					caMaxCycles.Text = "-";
				}
				else // Automatic or synchronized
				{
					// Times are divided by 1000 and shown with one decimal, so 1500 becomes 1.5.
					val = caParams.ti / 1000.0;
					caTi.Text = val.ToString("0.0");
					val = caParams.te / 1000.0;
					caTe.Text = val.ToString("0.0");
					val = caParams.tp / 1000.0;
					caTp.Text = val.ToString("0.0");
					// A max cycles value of zero is shown as OFF, and an endmode of 1 adds (IN).
					if (caParams.maxcycles == 0)
					{
						caMaxCycles.Text = "OFF";
					}
					else
					{
						caMaxCycles.Text = caParams.maxcycles.ToString();
						if (caParams.endmode == 1)
						{
							caMaxCycles.Text += " (IN)";
						}
					}
				}
				if (caParams.puls == 0) // Pulses detection off
				{
					caPuls.Text = "OFF";
					caFreq.Text = "-";
					caAmp.Text = "-";
				}
				else // f and amp params are relevant
				{
					// A puls code other than 1, 2 or 3 leaves caPuls unchanged, but f and amp are
					// still shown.
					if (caParams.puls == 1)
					{
						caPuls.Text = "IN/EX";
					}
					else if (caParams.puls == 2)
					{
						caPuls.Text = "IN";
					}
					else if (caParams.puls == 3)
					{
						caPuls.Text = "EX";
					}
					caFreq.Text = caParams.f.ToString();
					caAmp.Text = caParams.amp.ToString();
				}
			}
			if (dbt.CAresult(list_id, ref caResult))
			{
				// Integer division splits timetot, so 125000 gives 125 seconds, which is 2 minutes
				// and 5 seconds.
				uint totsecs = caResult.timetot / 1000;
				uint mins = totsecs / 60;
				uint secs = totsecs - (60 * mins);

				caCycles.Text = caResult.cycles.ToString();
				caMins.Text = mins.ToString();
				caSecs.Text = secs.ToString();
				caPFavg.Text = caResult.PFavg.ToString("0.0");
				caVCavg.Text = caResult.VCavg.ToString("0.0");
				if (caParams.mode == 0) // Manual: I:E depend on cycle, but we have averages
				{
					caTiAvg.Text = caResult.Tiavg.ToString("0.0");
					caTeAvg.Text = caResult.Teavg.ToString("0.0");
				}
				else // Auto/Sync
				{
					caTiAvg.Text = "-";
					caTeAvg.Text = "-";
				}
				if (caResult.cycles > 0)  // may have therapies with no cycles
				{
					cagraph.Content = new CAgraph(m_list_id, ref m_dbt);
				}
				else
				{
					// Clears any graph left from an earlier Fill.
					cagraph.Content = null;
				}
			}
		}
	}
}
