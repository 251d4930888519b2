/*
 * Pairs a data object with a display value and, when a delegate is set through MapDisplay,
 * computes the shown value from both on every read of Display. Equality compares the data and the
 * mapped Display, while hashing uses only the data.
 */
namespace CALRIRIX.Business
{
    /// <summary>
    /// Generic class to map one object+object into
    /// another for display purposes
    /// eg objectA+objectB -> string.
    /// For simple cases where using a class is an overkill.
    /// </summary>
    public class DisplayItem<TData, TDisplay> where TData : class where TDisplay : class
    {
        private readonly TData _data;
        private readonly TDisplay _display;
        /// <summary>
        /// Write-only; while it is null, Display returns the stored display value unchanged.
        /// </summary>
        private MapDisplayFunc _mapDisplay;

        public DisplayItem(TData data, TDisplay display)
        {
            _data = data;
            _display = display;
        }

        public MapDisplayFunc MapDisplay
        {
            set { _mapDisplay = value; }
        }

        public TData Data
        {
            get { return _data; }
        }

        public TDisplay Display
        {
            get
            {
                if (_mapDisplay != null)
                {
                    return _mapDisplay(_data, _display);
                }

                return _display;
            }
        }

        /// <summary>
        /// Uses the stored display value, not the mapped one, so it can differ from Display once a
        /// map is set.
        /// </summary>
        public override string ToString()
        {
            return _display.ToString();
        }

        public override int GetHashCode()
        {
            return _data.GetHashCode();
        }

        public override bool Equals(object other)
        {
            DisplayItem<TData, TDisplay> o = other as DisplayItem<TData, TDisplay>;
            if (o == null)
                return false;
            else if(_data == null && o.Data != null)
                return false;
            else if(Display == null && o.Display != null)
                return false;
            else
            {
                // The static object.Equals counts two nulls as equal.
                return Equals(_data, o.Data) && Equals(Display, o.Display);
            }
        }

        public delegate TDisplay MapDisplayFunc(TData data, TDisplay display);
    }
}
