using CALRIRIX.Business.Dictionary.Interfaces;
using CALRIRIX.Business.ScaleFactor;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    /// <summary>
    /// Turns a feed price into the price shown: OTC prices are multiplied by their display scale
    /// (the 1 / factor multiplier of the scale factor service), other prices pass unchanged.
    /// </summary>
    public class PriceScaler : IPriceScaler
    {
        /// <summary>
        /// A NaN price (no price yet) or a scale that is not positive leaves the price as given.
        /// </summary>
        public double ScalePrice(string symbol, bool isOtc, double price, double scale)
        {
            if (!isOtc || double.IsNaN(price) || double.IsNaN(scale) || scale <= 0)
                return price;

            return price * scale;
        }

        /// <summary>
        /// Takes the scale from the order's instrument through the scale factor service; orders on
        /// non-OTC instruments are not scaled.
        /// </summary>
        public double ScalePrice(IL2Order order, double price)
        {
            var instrument = order?.Instrument as InstrumentDefinitionOTC;
            if (instrument == null)
                return price;

            var scale = ScaleFactorService.Instance.GetScaleFactorForInstrument(instrument, instrument.IsShare);
            return ScalePrice(instrument.Symbol, true, price, (double)scale);
        }
    }
}
