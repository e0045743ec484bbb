/*
 * Holds an imported postal address either as one whole text or as four street lines, city,
 * province, postal code and country, plus a label. ToString returns the whole text when present
 * and otherwise stacks the parts line by line.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
	/// <summary>
	/// Summary description for ImportPostAddress.
	/// </summary>
	public class ImportPostAddress
	{
		/// <summary>
		/// When non-empty, this text takes precedence over every separate part in ToString.
		/// </summary>
		private string  m_sPostAddress;
		private string  m_sLabel;

		private string  m_sStreet1;
		private string  m_sStreet2;
		private string  m_sStreet3;
		private string  m_sStreet4;
		private string  m_sCity;
		private string  m_sProvince;
		private string  m_sPostalCode;
		private string  m_sCountry;

		public string PostAddress
		{
			get { return m_sPostAddress; }
			set { m_sPostAddress = value; }
		}

		public string Label
		{
			get { return m_sLabel; }
			set { m_sLabel = value; }
		}

		public string Street1
		{
			get { return m_sStreet1; }
			set { m_sStreet1 = value; }
		}

		public string Street2
		{
			get { return m_sStreet2; }
			set { m_sStreet2 = value; }
		}

		public string Street3
		{
			get { return m_sStreet3; }
			set { m_sStreet3 = value; }
		}

		public string Street4
		{
			get { return m_sStreet4; }
			set { m_sStreet4 = value; }
		}

		public string City
		{
			get { return m_sCity; }
			set { m_sCity = value; }
		}

		public string Province
		{
			get { return m_sProvince; }
			set { m_sProvince = value; }
		}

		public string PostalCode
		{
			get { return m_sPostalCode; }
			set { m_sPostalCode = value; }
		}

		public string Country
		{
			get { return m_sCountry; }
			set { m_sCountry = value; }
		}

		public override string ToString()
		{
			// IsNullOrEmpty means a whitespace-only PostAddress is still returned as it stands.
			if ( ! String.IsNullOrEmpty(PostAddress))
			{
				return PostAddress;
			}
			else
			{

				// Each part gets its own line even when null or empty, so the result always has
				// seven newlines. For example, with only Street1 and City set, three blank lines
				// sit between them and three empty lines follow City.
				return Street1 + "\n" +
					Street2 + "\n" +
					Street3 + "\n" +
					Street4 + "\n" +
					City + "\n" +
					Province + "\n" +
					PostalCode + "\n" +
					Country;
			}
		}
	}
}
