/*
 * Plots daily averages of tidal volume and peak flow for the days selected in a summary ListView.
 * The control builds the model from that list and the shared DBtherapies, binds it as DataContext
 * and adds a double-click reset. The model walks the list rows, asks the database for each
 * selected day's result and adds one point per day on a shared date axis, with one vertical axis
 * for each of the two averages.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Windows.Controls;


namespace ValvaTec
{
    /// <summary>
    /// Logica di interazione per CAgraphDaysResults.xaml
    /// </summary>
    public partial class CAgraphDaysResults : UserControl
    {
        public CAgraphModelDaysResults model;

        public CAgraphDaysResults(ref ListView list, ref DBtherapies dbt)
        {
            InitializeComponent();

            model = new CAgraphModelDaysResults(ref list, ref dbt);
            this.DataContext = model;
            this.cagraphdaysresults.Controller = new PlotController();
            // A left double click without modifier keys resets the zoomed or panned axes.
            this.cagraphdaysresults.Controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.None, 2, PlotCommands.ResetAt);

        }
        
    }

    public class CAgraphModelDaysResults
    {
        public PlotModel CAModelDaysResults { get; private set; }

        public CAgraphModelDaysResults(ref ListView list, ref DBtherapies dbt)
        {

            this.CAModelDaysResults = new PlotModel { Title = "CA therapy results - Days" };
            this.CAModelDaysResults.LegendPlacement = LegendPlacement.Outside;
            
            this.CAModelDaysResults.Axes.Add(new LinearAxis { Title = "Tidal Volume [l] (AVG)", Position = AxisPosition.Left, Minimum = 0, MaximumPadding = 0.2, TickStyle = TickStyle.Inside, Key = "vc" });
            this.CAModelDaysResults.Axes.Add(new LinearAxis { Title = "Peak Flow [l/min] (AVG)", Position = AxisPosition.Right, Minimum = 0, MaximumPadding = 0.5, TickStyle = TickStyle.Inside, Key = "pf" });
            // Ticks fall on whole days, but the transparent text colour hides their day-of-month
            // labels, so only the title and tick marks show.
            this.CAModelDaysResults.Axes.Add(new DateTimeAxis { Title = "Days", Position = AxisPosition.Bottom, IntervalType = DateTimeIntervalType.Days, MinorIntervalType = DateTimeIntervalType.Days, TickStyle = TickStyle.Inside, StringFormat = "dd", TextColor = OxyColors.Transparent, AxisTickToLabelDistance = 10, Key = "date" });

            var VCserie = new LineSeries { Title = "TV (AVG)", Color = OxyColors.Blue, MarkerType = MarkerType.Circle, MarkerSize = 3, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.Blue, MarkerStrokeThickness = 1, CanTrackerInterpolatePoints = false, XAxisKey = "date", YAxisKey = "vc" };
            var PFserie = new LineSeries { Title = "PF (AVG)", Color = OxyColors.Red, MarkerType = MarkerType.Circle, MarkerSize = 3, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.Red, MarkerStrokeThickness = 1, CanTrackerInterpolatePoints = false, XAxisKey = "date", YAxisKey = "pf" };

            // One result object is reused for every day; its fields are read right after each
            // successful fill, before the next call overwrites them.
            CASingleDayResult CAresult = new CASingleDayResult();

            // Walking Items instead of SelectedItems keeps the points in the list's display order;
            // each Contains check scans the selection.
            foreach (ListDaysSummaryItem row in list.Items)
            {
                // A day that is not selected, or whose database lookup returns false, adds no
                // point.
                if(list.SelectedItems.Contains(row))
                    if (dbt.CASingleDayResult(row.dayDate, ref CAresult))
                    {
                        // DateTime.Parse uses the current culture and throws FormatException if
                        // the returned date string cannot be read; the averages are plotted as
                        // returned, with no scaling.
                        DateTime day = DateTime.Parse(CAresult.date);
                        VCserie.Points.Add(new DataPoint(DateTimeAxis.ToDouble(day), CAresult.VCavg));
                        PFserie.Points.Add(new DataPoint(DateTimeAxis.ToDouble(day), CAresult.PFavg));
                    }
            }

            // add Series to plot model
            this.CAModelDaysResults.Series.Add(PFserie);
            this.CAModelDaysResults.Series.Add(VCserie);
        }
    }
}
