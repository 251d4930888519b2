/*
 * Carries one price-in-size update, made of ask and bid prices, their volumes and a tier ladder,
 * with value-style equality, deconstruction and implicit conversion to and from a five-element
 * tuple.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.Pricing.L1.Tier
{
	public class PriceInSizeUpdated
	{
		public double Ask { get; set; }
		public double Bid { get; set; }
		public decimal AskVol { get; set; }
		public decimal BidVol { get; set; }
		public List<TierModel> Ladder { get; set; }

		public PriceInSizeUpdated(
			double ask, 
			double bid, 
			decimal askVol, 
			decimal bidVol, 
			List<TierModel> ladder)
		{
			Ask = ask;
			Bid = bid;
			AskVol = askVol;
			BidVol = bidVol;
			Ladder = ladder;
		}

		public override bool Equals(object obj)
		{
			// Prices and volumes compare by value, but Ladder uses List's default comparer, which
			// is reference equality, so two updates whose ladders hold the same items in different
			// list instances are unequal.
			return obj is PriceInSizeUpdated updated &&
			       Ask == updated.Ask &&
			       Bid == updated.Bid &&
			       AskVol == updated.AskVol &&
			       BidVol == updated.BidVol &&
			       EqualityComparer<List<TierModel>>.Default.Equals(Ladder, updated.Ladder);
		}

		public override int GetHashCode()
		{
			// Multiply-and-add over the same five members Equals uses, so equal instances hash
			// equally; overflow wraps silently in the default unchecked context.
			var hashCode = -1022512125;
			hashCode = hashCode * -1521134295 + Ask.GetHashCode();
			hashCode = hashCode * -1521134295 + Bid.GetHashCode();
			hashCode = hashCode * -1521134295 + AskVol.GetHashCode();
			hashCode = hashCode * -1521134295 + BidVol.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<List<TierModel>>.Default.GetHashCode(Ladder);
			return hashCode;
		}

		/// <summary>
		/// Lets callers write var (ask, bid, askVol, bidVol, ladder) = update;
		/// </summary>
		public void Deconstruct(out double ask, out double bid, out decimal askVol, out decimal bidVol,
			out List<TierModel> ladder)
		{
			ask = Ask;
			bid = Bid;
			askVol = AskVol;
			bidVol = BidVol;
			ladder = Ladder;
		}

		public static implicit operator (double ask, double bid, decimal askVol, decimal bidVol, List<TierModel> ladder)(
			PriceInSizeUpdated value) =>
			(value.Ask, value.Bid, value.AskVol, value.BidVol, value.Ladder);

		public static implicit operator PriceInSizeUpdated(
			(double ask, double bid, decimal askVol, decimal bidVol, List<TierModel> ladder) value) =>
			new PriceInSizeUpdated(value.ask, value.bid, value.askVol, value.bidVol, value.ladder);
	}
}
