/*
 * Maps segment names to ExchangeSegment values through try-get, add and remove methods marked
 * Safe.
 */
namespace CALRIRIX.Business
{
	public interface ISegmentLookup
	{
		bool TryGetValueSafe(string name, out ExchangeSegment exchSeg);
		void AddSafe(string name, ExchangeSegment exchSeg);
	    void RemoveSafe(string segName);
	}
}
