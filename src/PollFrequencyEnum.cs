namespace Lannera.Afx.Services
{
    /// <summary>
    /// How often a job runs; the values are the PollFrequencyID of the PollFrequency lookup.
    /// </summary>
    public enum PollFrequencyEnum
    {
        Seconds = 1,
        Minutes = 2,
        Hourly = 3,
        Daily = 4,
        Weekly = 5,
        Monthly = 6
    }
}
