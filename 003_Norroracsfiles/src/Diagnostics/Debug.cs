/*
 * Static logging entry points at four severities that share one signature: a message, a flag for
 * caller info, and three parameters the compiler fills with the calling member, line and file.
 * Each method carries Conditional("DEBUG"), so builds that don't define DEBUG drop the calls at
 * compile time, along with the evaluation of their arguments.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorroRa.Diagnostics
{
    public static class Debug
    {
        /// <summary>
        /// Callers should pass only message and, if needed, logCallerInfo; passing the last three
        /// by hand overrides what the compiler supplies.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Log(String message = "", Boolean logCallerInfo = true,
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int lineNumber = -1,
            [CallerFilePath] string filePath = "")
        {
            // A null message is replaced with a visible placeholder text rather than left null.
            if (message == null)
            {
                message = "!!! NULL MESSAGE !!!";
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void LogError(String message = "", Boolean logCallerInfo = true,
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int lineNumber = -1,
            [CallerFilePath] string filePath = "")
        {
            if (message == null)
            {
                message = "!!! NULL MESSAGE !!!";
            }
        }



        [System.Diagnostics.Conditional("DEBUG")]
        public static void LogWarning(String message = "", Boolean logCallerInfo = true,
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int lineNumber = -1,
            [CallerFilePath] string filePath = "")
        {
            if (message == null)
            {
                message = "!!! NULL MESSAGE !!!";
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void LogInfo(String message = "", Boolean logCallerInfo = true,
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int lineNumber = -1,
            [CallerFilePath] string filePath = "")
        {
            if (message == null)
            {
                message = "!!! NULL MESSAGE !!!";
            }
        }
    }
}
