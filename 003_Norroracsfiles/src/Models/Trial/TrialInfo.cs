/*
 * Holds a trial's timestamp as a string, empty by default, and whether the trial is active.
 */
namespace NorroRa.Models.Trial
{
    public class TrialInfo
    {
        public string Timestamp { get; set; } = "";
        public bool IsTrialActive { get; set; }
    }
}
