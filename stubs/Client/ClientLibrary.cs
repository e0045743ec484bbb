// Stand-in for the client library's address parser (PELDEBEX.Library.ClientLibrary, absent): splits a
// free-text address (lines, or parts separated by commas) into streets, "postal code city" and country.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PELDEBEX.Library.ClientLibrary
{
    public static class PostAddress
    {
        private static readonly Regex s_zipCity = new Regex(@"^(?<zip>([A-Z]{1,2}-)?\d{4,5})\s+(?<city>.+)$");

        public static PELDEBEX.ServerCluster.Property.PostAddress ParsePostAddress(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            char[] separators = text.Contains("\n") ? new[] { '\r', '\n' } : new[] { ',' };
            string[] lines = text.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            int cityLine = Array.FindLastIndex(lines, l => s_zipCity.IsMatch(l));
            string[] streets = lines.Take(Math.Min(cityLine < 0 ? lines.Length : cityLine, 4)).ToArray();
            var address = new PELDEBEX.ServerCluster.Property.PostAddress
            {
                Street1 = streets.ElementAtOrDefault(0),
                Street2 = streets.ElementAtOrDefault(1),
                Street3 = streets.ElementAtOrDefault(2),
                Street4 = streets.ElementAtOrDefault(3)
            };
            if (cityLine >= 0)
            {
                Match match = s_zipCity.Match(lines[cityLine]);
                address.Zip = match.Groups["zip"].Value;
                address.City = match.Groups["city"].Value;
                address.Country = cityLine + 1 < lines.Length ? lines[lines.Length - 1] : null;
            }
            return address;
        }
    }
}
