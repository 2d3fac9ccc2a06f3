using System.Collections.Generic;

namespace NorroRa.Startup
{
    /// <summary>
    /// The arguments are taken as IList&lt;string&gt;, so a string array or a List can be passed
    /// unchanged.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Gets called when a second instance is about to be instantiated and killed
        /// </summary>
        /// <param name="args">command-line args for the second instance</param>
        /// <returns>Return true if signal was succesful, false if signal was unsuccessful
        /// useful for logging failed attempts</returns>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
