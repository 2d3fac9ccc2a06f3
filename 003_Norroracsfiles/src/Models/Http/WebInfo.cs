/*
 * Holds the values fetched from the remote info document: three service endpoints, the latest
 * version and its download link, and two messages of the day. Each has a built-in default that
 * stays in place when the document lacks that key.
 */
using System;

namespace NorroRa.Models.Http
{
    public class WebInfo
    {
        public string TrialEndpoint { get; set; } = "https://api.example/prod/continuetrial";
        public string RegisterEndpoint { get; set; } = "https://api.example/prod/registerlicense";
        public string ValidateEndpoint { get; set; } = "https://api.example/prod/validatelicense";
        public Version LatestVersion { get; set; } = new Version("-1.-1.-1");
        public string LatestVersionLink { get; set; } = "https://product.example/download";
        public string MessageOfTheDay { get; set; } = "";
        public string MessageOfTheDayForTrialUsers { get; set; } = "Welcome to norrora!";

        /// <summary>
        /// Multi-line dump of every property, one per line, with no trailing newline.
        /// </summary>
        public override string ToString()
        {
            return $"TrialEndpoint: {TrialEndpoint}\n" +
                $"RegisterEndpoint: {RegisterEndpoint}\n" +
                $"ValidateEndpoint: {ValidateEndpoint}\n" +
                $"LatestVersion: {LatestVersion}\n" +
                $"LatestVersionLink: {LatestVersionLink}\n" +
                $"MessageOfTheDay: {MessageOfTheDay}\n" +
                $"MessageOfTheDayForTrialUsers: {MessageOfTheDayForTrialUsers}";
        }
    }
}
