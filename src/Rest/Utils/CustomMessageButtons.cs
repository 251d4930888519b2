/*
 * Describes one button by type, label and url, storing each string as given without checks.
 */
namespace CALRIRIX.Business.Rest.Utils
{
    public class CustomMessageButtons
    {
        private string _type;
        private string _label;
        private string _url;

        public string type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        public string label
        {
            get { return this._label; }
            set { this._label = value; }
        }

        public string url
        {
            get { return this._url; }
            set { this._url = value; }
        }
    }
}
