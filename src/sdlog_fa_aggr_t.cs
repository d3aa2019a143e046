namespace ValvaTec
{
    /// <summary>
    /// For a single activation, start and end mark the same instant, not a span.
    /// </summary>
    public struct sdlog_fa_aggr_t
    {
        public sdlog_datetime_t start; // Start date/time - in case of aggregated logs, this is the start time of the period, otherwise it is the time of the single flow activation
        public sdlog_datetime_t end; // End date/time - in case of aggregated logs, this is the end time of the period, otherwise it is the time of the single flow activation
        public sdlog_fa_t data; // Flow activations log data
    }
}
