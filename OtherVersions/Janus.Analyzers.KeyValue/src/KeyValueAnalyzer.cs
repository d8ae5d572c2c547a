/*
 * Logs property values of the wrapped data that match "Key=Value" search patterns from the parsed
 * options, matching keys to public property names via reflection and values to each property's
 * string form.
 */
using Janus.Core.Models;
using Janus.Core.Logging;
using System.Reflection;

namespace Janus.Analyzers.KeyValue
{
    public class KeyValueAnalyzer
    {
        public void ProcessDataWrapper(DataSerializationWrapper dataWrapper)
        {
            var data = dataWrapper.Data;
            CLIOptions options = dataWrapper.GetOptions<CLIOptions>();
            foreach (var pattern in options.SearchPatterns)
            {
                if (!pattern.Contains("="))
                    continue;
                // For "License=MIT" this yields "License" and "MIT"; any text after a second "="
                // is ignored.
                string[] patternSplit = pattern.Split("=");
                PropertyInfo[] properties = data.GetType().GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    if (property.Name != patternSplit[0])
                        continue;
                    // A null property gives null here, which never matches, since split parts are
                    // never null.
                    string value = property.GetValue(data)?.ToString();
                    if (value == patternSplit[1])
                        JanusLogger.Log(LogInformation.GenerateInformation<KeyValueAnalyzer>(value));
                }
            }
        }
    }
}
