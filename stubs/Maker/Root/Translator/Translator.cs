// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;

namespace CALRIRIX.GeneralFunctionLibrary.Translator
{
    /// <summary>Looks up the display text for a word key in the user's language.</summary>
    public interface ITranslator
    {
        /// <summary>The translation, or null when there is none.</summary>
        string GetWord(string key);
    }

    /// <summary>
    /// The host's dictionary of translated words, held in memory. The host loads the words with
    /// SetWord; keys are compared without regard to case.
    /// </summary>
    public sealed class Translator : ITranslator
    {
        private static readonly Translator _instance = new Translator();

        private readonly Dictionary<string, string> _words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private Translator()
        {
        }

        public static Translator Instance
        {
            get { return _instance; }
        }

        public void SetWord(string key, string word)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            lock (_words)
                _words[key] = word;
        }

        public string GetWord(string key)
        {
            if (key == null)
                return null;
            lock (_words)
            {
                string word;
                return _words.TryGetValue(key, out word) ? word : null;
            }
        }
    }
}
