// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// A message received from or sent to a server. Callers read its text through ToString().
    /// </summary>
    public interface IL2Message
    {
    }

    /// <summary>
    /// A message carried as plain text, for groups whose payload is not FIX or FID.
    /// </summary>
    public class StringMessage : IL2Message
    {
        private readonly string _text;

        public StringMessage(string text)
        {
            _text = text ?? string.Empty;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
