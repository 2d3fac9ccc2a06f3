/*
 * Offers four logging entry points that take a message plus the caller's member name, line and
 * file path, which the compiler fills in. Each body only replaces a null message with placeholder
 * text.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;


namespace ResourceGenerator.Diagnostics
{
    public static class Debug
    {
        /// <summary>
        /// Conditional("DEBUG") makes the compiler remove every call when DEBUG is not defined, and
        /// the argument expressions are skipped with it. The caller attributes supply values only
        /// when those arguments are omitted, so passing them explicitly overrides the compiler's
        /// values.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Log(String message="", bool logCallerInfo=true,
            [CallerMemberName] string callerName="",
            [CallerLineNumber] int lineNumber=-1,
            [CallerFilePath] string filePath="")
        {
            if(message == null)
            {
                message = "!!! NULL MESSAGE !!!";
            }
        }

        [Conditional("DEBUG")]
        public static void LogError(String message = "", bool logCallerInfo = true,
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int lineNumber = -1,
            [CallerFilePath] string filePath = "")
        {
            if (message == null)
            {
                message = "!!! NULL MESSAGE !!!";
            }
        }

        [Conditional("DEBUG")]
        public static void LogWarning(String message = "", bool logCallerInfo = true,
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int lineNumber = -1, 
            [CallerFilePath] string filePath = "")
        {
            if (message == null)
            {
                message = "!!! NULL MESSAGE !!!";
            }
        }

        [Conditional("DEBUG")]
        public static void LogInfo(String message = "", bool logCallerInfo = true,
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
