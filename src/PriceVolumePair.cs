/*
 * Holds a price and a quantity as strings and derives display forms from them. When parsing fails,
 * each derived form falls back to a default string instead of throwing.
 */
using System;

namespace CALRIRIX.Business
{
	public class PriceVolumePair
	{
		private const long QTY_DIVIDER = 1000000;

		private string m_price = "";
		private string m_qty = "";
		public PriceVolumePair(string price, string qty)
		{
			m_price=price;
			m_qty=qty;
		}

		public string Price
		{
			get {return m_price;}
			set {m_price=value;}
		}

		public string Qty
		{
			get {return m_qty;}
			set {m_qty=value;}
		}

		/// <summary>
		/// Divides the parsed quantity by QTY_DIVIDER, so "2500000" becomes "2.5". An unparsable
		/// value gives "0".
		/// </summary>
		public string QtyRounded
		{
			get
			{
				string strQty="0";
				try
				{
					double dblQty=Convert.ToDouble(m_qty);
					dblQty=dblQty/QTY_DIVIDER;
					strQty=Convert.ToString(dblQty);
				}
				catch{}
				return strQty;
			}
		}

		public string PriceFormatted
		{
			get
			{
				string strPrice="0.00000";
				try
				{
					string strPriceFormatted="";
					int iDot=m_price.IndexOf('.');
					if (iDot==-1)
					{
						strPriceFormatted+="0.";
					}
					else
					{
						if (iDot==0)
						{
							strPriceFormatted+="0";
						}
					}
					// Keeps at most five digits after the dot, then pads with zeros until there
					// are five. For example "1.2" becomes "1.20000".
					int iNumberOfDigits=iDot+6<=m_price.Length ? iDot+6: m_price.Length;
					strPriceFormatted+=m_price.Substring(0,iNumberOfDigits);
					while (strPriceFormatted.Length-iDot<6)
					{
						strPriceFormatted+="0";
					}
					strPrice=strPriceFormatted;
				}
				catch{}			
				return strPrice;
			}
		}
	}
}
