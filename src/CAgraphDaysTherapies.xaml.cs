/*
 * Charts how many CA and FA therapies were run on each day selected in a summary ListView. The
 * model reads the date and both counts straight from each selected row and makes no database call.
 * This gives one point per day in each series, with CA on the left axis and FA on the right, both
 * sharing a date axis.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Windows.Controls;


namespace ValvaTec
{
    /// <summary>
    /// Logica di interazione per CAgraphDaysTherapies.xaml
    /// </summary>
    public partial class CAgraphDaysTherapies : UserControl
    {
        public CAgraphModelDaysTherapies model;

        public CAgraphDaysTherapies(ref ListView list, ref DBtherapies dbt)
        {
            InitializeComponent();

            model = new CAgraphModelDaysTherapies(ref list, ref dbt);
            this.DataContext = model;
            this.cagraphdaystherapies.Controller = new PlotController();
            // A left double click with no modifier keys resets the axes after a zoom or pan.
            this.cagraphdaystherapies.Controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.None, 2, PlotCommands.ResetAt);

        }
        
    }

    public class CAgraphModelDaysTherapies
    {
        public PlotModel CAModelDaysTherapies { get; private set; }

        public CAgraphModelDaysTherapies(ref ListView list, ref DBtherapies dbt)
        {
            
            this.CAModelDaysTherapies = new PlotModel { Title = "Therapies/Day" };
            this.CAModelDaysTherapies.LegendPlacement = LegendPlacement.Outside;

            this.CAModelDaysTherapies.Axes.Add(new LinearAxis { Title = "CA therapies", Position = AxisPosition.Left, Minimum = 0, MaximumPadding = 0.2, TickStyle = TickStyle.Inside, Key = "ca" });
            this.CAModelDaysTherapies.Axes.Add(new LinearAxis { Title = "FA therapies", Position = AxisPosition.Right, Minimum = 0, MaximumPadding = 0.5, TickStyle = TickStyle.Inside, Key = "fa" });
            // The date axis hides its day-number labels with a transparent text colour but still
            // draws a tick for each day.
            this.CAModelDaysTherapies.Axes.Add(new DateTimeAxis { Title = "Days", Position = AxisPosition.Bottom, IntervalType = DateTimeIntervalType.Days, MinorIntervalType = DateTimeIntervalType.Days, TickStyle = TickStyle.Inside, StringFormat = "dd", TextColor = OxyColors.Transparent, AxisTickToLabelDistance = 10, Key = "date" });
                
            var CAserie = new LineSeries { Title = "CA", Color = OxyColors.Blue, MarkerType = MarkerType.Circle, MarkerSize = 3, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.Blue, MarkerStrokeThickness = 1, CanTrackerInterpolatePoints = false, XAxisKey = "date", YAxisKey = "ca" };
            var FAserie = new LineSeries { Title = "FA", Color = OxyColors.Red, MarkerType = MarkerType.Circle, MarkerSize = 3, MarkerStroke = OxyColors.White, MarkerFill = OxyColors.Red, MarkerStrokeThickness = 1, CanTrackerInterpolatePoints = false, XAxisKey = "date", YAxisKey = "fa" };

            // Rows are visited in display order, so the points connect in that order; unselected
            // rows are skipped.
            foreach (ListDaysSummaryItem row in list.Items)
            {
                if (list.SelectedItems.Contains(row))
                {
                    // DateTime.Parse follows the current culture and throws FormatException on a
                    // date string it cannot read.
                    DateTime day = DateTime.Parse(row.dayDate);
                    // Convert.ToUInt32 turns the row's count into a number and throws
                    // OverflowException if it is negative; for example, a count of 3 becomes a
                    // point at height 3 on the CA axis.
                    CAserie.Points.Add(new DataPoint(DateTimeAxis.ToDouble(day), Convert.ToUInt32(row.dayCA)));
                    FAserie.Points.Add(new DataPoint(DateTimeAxis.ToDouble(day), Convert.ToUInt32(row.dayFA)));
                }
            }

            this.CAModelDaysTherapies.Series.Add(CAserie);
            // FA is added last, so its line is drawn over CA.
            this.CAModelDaysTherapies.Series.Add(FAserie);
        }
    }
}
