namespace ValvaTec
{
    public struct sdlog_ca_aggr_t
    {
        public sdlog_datetime_t start; // Start date/time of the cycle phase
        public sdlog_datetime_t end; // End date/time of the cycle phase
        public sdlog_ca_t data; // Breath support cycle log data
    }
}
