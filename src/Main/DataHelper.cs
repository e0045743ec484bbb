/*
 * Converts loosely typed values to a requested target type and resolves field identifiers to
 * display text. Conversion failures are logged and give null instead of throwing. DateTime results
 * are kept at or above the SQL Server minimum date.
 */
using System;
using System.Data.SqlTypes;
using System.Reflection;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Language;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main
{
    public static class DataHelper
    {
        private static readonly ILogger Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Unsupported target types give null. A null input follows System.Convert rules, so it
        /// becomes an empty string or 0 for the numeric types.
        /// </summary>
        public static object Convert(Type toType, object val, bool convertTimeToUtc = true)
        {
            object ret = null;

            try
            {
                if (toType == typeof(string))
                {
                    ret = System.Convert.ToString(val);
                }
                else if (toType == typeof(short))
                {
                    ret = System.Convert.ToInt16(val);
                }
                else if (toType == typeof(long))
                {
                    ret = System.Convert.ToInt64(val);
                }
                else if (toType == typeof(int))
                {
                    ret = System.Convert.ToInt32(val);
                }
                else if (toType == typeof(double))
                {
                    ret = System.Convert.ToDouble(val);
                }
                else if (toType == typeof(decimal))
                {
                    ret = System.Convert.ToDecimal(val);
                }
                else if (toType == typeof(float))
                {
                    // The value goes through decimal first, so input outside decimal range fails
                    // and null is returned.
                    ret = (float)System.Convert.ToDecimal(val);
                }
                else if (toType == typeof(DateTime) || toType == typeof(DateTime?))
                {
                    // A plain null is not DBNull: Convert.ToDateTime(null) gives
                    // DateTime.MinValue, which the clamp below raises to 1753-01-01.
                    if (val != DBNull.Value)
                    {
                        var dateValue = System.Convert.ToDateTime(val);
                        if (convertTimeToUtc)
                        {
                            dateValue = dateValue.ToUniversalTime();
                        }

                        // Dates before SqlDateTime.MinValue are clamped, so 1600-05-01 becomes
                        // 1753-01-01.
                        ret = dateValue < SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : dateValue;
                    }
                    else if (toType == typeof(DateTime))
                    {
                        // DBNull gives the SQL minimum date for DateTime, but stays null for
                        // DateTime?.
                        ret = SqlDateTime.MinValue.Value;
                    }
                }
                else if (toType == typeof(bool))
                {
                    ret = System.Convert.ToBoolean(val);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Failed to convert data", val, toType);
            }

            return ret;
        }

        /// <summary>
        /// Strips the custom-field prefix and maps the four entity identifiers to entity names.
        /// Otherwise it tries the language text under the custom-field prefix, then under the
        /// sync-filter prefix, and finally returns the stripped name itself.
        /// </summary>
        public static string GetDisplayName(string name)
        {
            if (name.StartsWith(FieldIdentifier.CustomFieldPrefix))
            {
                name = name.Substring(FieldIdentifier.CustomFieldPrefix.Length);
            }

            switch (name)
            {
                case FieldIdentifier.CategoryValue:
                    return EntityName.Category;
                case FieldIdentifier.CompanyValue:
                    return EntityName.Company;
                case FieldIdentifier.ContactValue:
                    return EntityName.Contact;
                case FieldIdentifier.ProjectValue:
                    return EntityName.Project;
            }

            // The prefix is added back, so a name passed with or without the prefix looks up the
            // same key.
            var text = LanguageService.GetString(FieldIdentifier.CustomFieldPrefix + name);
            if (!string.IsNullOrEmpty(text)) return text;
            text = LanguageService.GetString(FieldIdentifier.SyncFilterPrefix + name);
            return !string.IsNullOrEmpty(text) ? text : name;
        }
    }
}
