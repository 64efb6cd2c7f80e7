/*
 * Builds an indented, multi-line JSON object text from ordered name/value tuples, choosing each
 * value's literal form by its runtime type and placing commas only between entries.
 */
using System;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace MobileAppExercise
{
    public static class JsonHelper
    {
        /// <summary>
        /// Build a simple JSON object string from key-value pairs.
        /// Example:
        ///   string body = JsonHelper.BuildJsonBody(
        ///       ("user", "exampleuser"),
        ///       ("count", 5),
        ///       ("flag", true)
        ///   );
        /// </summary>
        public static string BuildJsonBody(params (string, object)[] fields)
        {
            var sb = new StringBuilder();
            sb.AppendLine("{");

            // With no fields the loop is skipped, and the result is just the opening brace line
            // followed by the closing brace.
            for (int i = 0; i < fields.Length; i++)
            {
                var (name, value) = fields[i];

                string jsonValue;
                // Numbers are written with invariant culture, so 2.5 stays 2.5 under any locale;
                // types outside these checks are quoted from their ToString text.
                if (value == null)
                    jsonValue = "null";
                else if (value is string str)
                    jsonValue = JsonConvert.ToString(str);
                else if (value is bool b)
                    jsonValue = b ? "true" : "false";
                else if (value is int || value is double || value is float || value is decimal || value is long)
                    jsonValue = Convert.ToString(value, CultureInfo.InvariantCulture);
                else
                    jsonValue = $"\"{value}\""; // fallback for other types

                // For three fields, indexes 0 and 1 get a comma and index 2 does not, leaving no
                // trailing comma.
                string comma = (i < fields.Length - 1) ? "," : "";
                sb.AppendLine($"  \"{name}\": {jsonValue}{comma}");
            }

            sb.Append("}");
            return sb.ToString();
        }
    }
}
