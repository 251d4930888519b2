/*
 * Internal event data holding one price, fixed at construction.
 */
using System;
namespace CALRIRIX.Business
{
    internal class PriceUpdateEventArgs : EventArgs
    {
        private readonly double _price;
        public PriceUpdateEventArgs(double price)
        {
            _price = price;
        }

        public double Price => _price;
    }
}
