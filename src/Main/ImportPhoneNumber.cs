/*
 * Holds an imported phone number either as one preformatted string or as separate country, area,
 * local and extension parts, plus a label. ToString prefers the whole string and falls back to
 * joining the parts.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
	/// <summary>
	/// Summary description for ImportPhoneNumber.
	/// </summary>
	public class ImportPhoneNumber
	{
		private string m_sPhoneNumber;
		private string m_sLabel;
		private string m_sCountryCode;
		private string m_sAreaCode;
		private string m_sPhone;
		private string m_sExtension;

		public string PhoneNumber
		{
			get { return m_sPhoneNumber; }
			set { m_sPhoneNumber = value; }
		}

		public string Label
		{
			get { return m_sLabel; }
			set { m_sLabel = value; }
		}

		public string CountryCode
		{
			get { return m_sCountryCode; }
			set { m_sCountryCode = value; }
		}

		public string AreaCode
		{
			get { return m_sAreaCode; }
			set { m_sAreaCode = value; }
		}

		public string Phone
		{
			get { return m_sPhone; }
			set { m_sPhone = value; }
		}

		public string Extension
		{
			get { return m_sExtension; }
			set { m_sExtension = value; }
		}

		public override string ToString()
		{
			if ( ! String.IsNullOrWhiteSpace (PhoneNumber ))
			{
				// The extension follows a dot only when it has visible text, e.g. "555-1234" with
				// "22" gives "555-1234.22".
				if ( ! String.IsNullOrWhiteSpace(Extension) )
				{
					return PhoneNumber + "." + Extension;
				}
				else
				{
					return PhoneNumber;
				}
			}
			else
			{
				// Separators are added even for empty or null parts, so "1", "416", "5551234" and
				// no extension give "1-416 5551234-".
				return  CountryCode + "-" + AreaCode + " " + Phone + "-" + Extension;
			}
		}
	}
}
