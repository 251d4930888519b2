/*
 * Contract for tick size lookup, price stepping, price validation and decimal-place reporting.
 */
namespace CALRIRIX.Business
{
	public interface ITickMatrix
	{
		decimal GetTickSize( decimal value );

		decimal Increment(decimal value);

		decimal Decrement(decimal value);

		bool Validate(decimal value);

		int DecimalPlaces(double value);

    }

}
