/*
 * Builds a chart of one therapy's results, breath cycle by breath cycle. The control creates a
 * CAgraphModel from a list id and the shared DBtherapies, then binds it as DataContext so the XAML
 * plot view can read CAModel. The model fills a result list from the database and plots tidal
 * volume and peak flow against cycle number, each on its own vertical axis.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ValvaTec
{
    /// <summary>
    /// Logica di interazione per CAgraph.xaml
    /// </summary>
    public partial class CAgraph : UserControl
    {
        public CAgraphModel model;

        public CAgraph(string list_id, ref DBtherapies dbt)
        {
            InitializeComponent();

            model = new CAgraphModel(list_id, ref dbt);
            this.DataContext = model;
            this.cagraph.Controller = new PlotController();
            // A left double click with no modifier keys resets the axes at the clicked point,
            // undoing any zoom or pan.
            this.cagraph.Controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.None, 2, PlotCommands.ResetAt);

        }
    }

    public class CAgraphModel
    {
        public PlotModel CAModel { get; private set; }

        public CAgraphModel(string list_id, ref DBtherapies dbt)
        {

            List<CAresultsItem> CAresultsList = new List<CAresultsItem>();
            // The database call fills the empty list by reference; if it adds nothing, the plot
            // shows only axes and legend.
            dbt.CAresultsList(list_id, ref CAresultsList);

            this.CAModel = new PlotModel { Title = "CA therapy results" };
            this.CAModel.LegendPlacement = LegendPlacement.Outside;
            
            this.CAModel.Axes.Add(new LinearAxis { Title = "Tidal Volume [l]", Position = AxisPosition.Left, Minimum = 0, MaximumPadding = 0.2, TickStyle = TickStyle.Inside, Key = "vc" });
            this.CAModel.Axes.Add(new LinearAxis { Title = "Peak Flow [l/min]", Position = AxisPosition.Right, Minimum = 0, MaximumPadding = 0.5, TickStyle = TickStyle.Inside, Key = "pf" });
            // Cycle numbers start at 1, and AbsoluteMinimum stops panning from going below 1;
            // steps of 1 put a tick on every cycle.
            this.CAModel.Axes.Add(new LinearAxis { Title = "Breath cycle Number", Position = AxisPosition.Bottom, Minimum = 1, AbsoluteMinimum = 1, MajorStep = 1, MinorStep = 1, TickStyle = TickStyle.Inside, Key = "cycles" } );

            var VCserie = new LineSeries { Title = "Tidal Volume", Color = OxyColors.Blue, MarkerType = MarkerType.Circle, MarkerSize = 3, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.Blue, MarkerStrokeThickness = 1, CanTrackerInterpolatePoints = false, XAxisKey = "cycles", YAxisKey = "vc" };
            var PFserie = new LineSeries { Title = "Peak Flow", Color = OxyColors.Red, MarkerType = MarkerType.Circle, MarkerSize = 3, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.Red, MarkerStrokeThickness = 1, CanTrackerInterpolatePoints = false, XAxisKey = "cycles", YAxisKey = "pf" };

            foreach (CAresultsItem cresult in CAresultsList)
            {
                // Stored values are divided by 100, so a stored VC of 250 plots as 2.5 on the
                // litre axis; points follow the list's order.
                VCserie.Points.Add(new DataPoint(cresult.cyclenum, cresult.VC / 100.0));
                PFserie.Points.Add(new DataPoint(cresult.cyclenum, cresult.PF / 100.0));
            }

            // add Series to plot model
            this.CAModel.Series.Add(PFserie);
            // Series are drawn in the order they are added, so tidal volume is drawn over peak
            // flow.
            this.CAModel.Series.Add(VCserie);
        }
    }
}
