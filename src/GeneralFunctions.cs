using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    class GeneralFunctions
    {
        #region Public Methods

        public static Dictionary<string, string> CreateFIDMessageDictionary(string fidMessage)
        {
            var dictionary = new Dictionary<string, string>();

            // The parts alternate key, value, key, value. For example, parts A, 1, B, 2, C give
            // A→1 and B→2, and the unpaired C is dropped. A repeated key throws from
            // Dictionary.Add.
            string[] pairs = fidMessage.Split(new[] { '\x01', '\x02', '\x03', '\x04', '\x1f', '\x1e', '\x00', '\n' });

            int count = pairs.Length;
            // Stopping at count - 1 keeps i + 1 in range; an empty input splits into one empty
            // part and yields an empty dictionary.
            for (int i = 0; i < count - 1; i += 2)
                dictionary.Add(pairs[i], pairs[i + 1]);

            return dictionary;
        }

        public static Dictionary<string, string> CreateFIXMessageDictionary(string fixMessage)
        {

            var mess = new FixMessage(fixMessage);
            var dictionary = new Dictionary<string, string>();

            // Keys are the numeric tag values written as text; two entries with the same tag would
            // make Add throw.
            foreach (var pair in mess.Entries)
                dictionary.Add(((int)pair.Key).ToString(), mess.Get(pair.Key));

            return dictionary;
        }

        #endregion
    }
}
