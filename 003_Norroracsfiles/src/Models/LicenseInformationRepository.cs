/*
 * Reads and writes the license record as a text file under the user's application data folder,
 * with one prefixed line per field such as "N:name". Loading gathers the non-empty lines and looks
 * each field up by its two-character prefix. It then normalises the key and returns null when the
 * file is absent or the fields fail IsInfoValid. Saving rewrites all seven lines. Both paths
 * create the folder first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace NorroRa.Models
{
    public class LicenseInformationRepository
    {
        public static string LicenseFilePath { get; } = System.IO.Path.Combine(Environment.GetFolderPath(
                                    Environment.SpecialFolder.ApplicationData), "norrora", "license.lic");
        private static void AssureLocalDataPathExists()
        {
            if (!Directory.Exists(Path.GetDirectoryName(LicenseFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LicenseFilePath));
            }
        }
        public static LicenseInformation GetLicenseInformationFromFile()
        {
            AssureLocalDataPathExists();
            // No file means no saved license, so callers get null.
            if (!File.Exists(LicenseFilePath))
            {
                return null;
            }

            List<string> data = new List<string>();
            using (StreamReader streamReader = File.OpenText(LicenseFilePath))
            {
                while (!streamReader.EndOfStream)
                {
                    string line = streamReader.ReadLine();
                    if (!String.IsNullOrEmpty(line))
                    {

                        data.Add(line);
                    }
                }
            }
            // Returns the text after the first line that starts with the prefix. It returns ""
            // when no line matches or the line is only the prefix, so "N:Ann" gives "Ann" and "N:"
            // gives "".
            string GetValue(string key)
            {
                var targetLine = data.FirstOrDefault(x => x.StartsWith(key));
                if (targetLine != null && targetLine.Length > key.Length)
                {
                    return targetLine.Substring(key.Length);
                }
                return "";
            }
            var license = GetValue("L:");
            var name = GetValue("N:");
            var email = GetValue("E:");
            var latestValidation = GetValue("V:");
            var message = GetValue("M:");
            var userMessage = GetValue("U:");
            var showUserMessage = GetValue("S:");
            if(showUserMessage == "") { showUserMessage = "T"; }//Default empty to show
            var licenseInfo = new LicenseInformation(license != null ? SELDAZO.Validation.LicenseKeyValidator.FormatLicenseKeyForValidation(license) : null, name,email,latestValidation,message,userMessage,showUserMessage != "F" );//Default empty or non-existent to show
            // A record with too short or too long fields, or a malformed email, is treated the
            // same as a missing file.
            if(!licenseInfo.IsInfoValid())
            {
                return null;
            }
            return licenseInfo;
        }
        public static void SaveLicenseInformation(LicenseInformation info)
        {
            AssureLocalDataPathExists();


            // Both branches replace any earlier contents, so the file ends up holding just these
            // seven lines.
            using (StreamWriter streamWriter = File.Exists(LicenseFilePath) ? new StreamWriter(LicenseFilePath) : File.CreateText(LicenseFilePath))
            {
                streamWriter.WriteLine("L:" + info.License);
                streamWriter.WriteLine("N:" + info.Name);
                streamWriter.WriteLine("E:" + info.Email);
                streamWriter.WriteLine("V:" + info.LatestValidation);
                streamWriter.WriteLine("M:" + info.Message);
                streamWriter.WriteLine("U:" + info.UserMessage);
                streamWriter.WriteLine("S:" + (info.ShowUserMessage? "T":"F" ));
            }
        }
    }
}
