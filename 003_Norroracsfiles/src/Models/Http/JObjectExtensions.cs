/*
 * Parses JSON into a JObject without throwing: any exception yields false and a null object, so
 * callers need only check the result.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorroRa.Models.Http
{
    public static class JObjectExtensions
    {
        public static bool TryParseJSON(string json, out JObject jObject)
        {
            try
            {
                jObject = JObject.Parse(json);

                return true;
            }
            catch(Exception)
            {
                jObject = null;
                return false;
            }
        }
    }
}
