/*
 * Declares an empty type with only a parameterless constructor.
 */
namespace CALRIRIX.Business.Positions.Model
{
    public class PositionDD
    {
        public PositionDD()
        {
        }
    }
}
