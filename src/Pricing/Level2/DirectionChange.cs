/*
 * The direction of a price move: up, down or unchanged.
 */
namespace CALRIRIX.Business.Pricing.Level2
{
    public enum DirectionChange
    {
        Up,
        Down,
        Same
    }
}
