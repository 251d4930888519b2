// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Text;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Reads the internationalised text fields of server XML, which carry UTF-16 (little-endian)
    /// text as base64.
    /// </summary>
    public static class Base64UnicodeDecoder
    {
        /// <summary>
        /// Decodes base64 to a UTF-16 string. Null stays null; text that is not valid base64 is
        /// returned unchanged.
        /// </summary>
        public static string UnpackBase64String(string packed)
        {
            if (string.IsNullOrEmpty(packed))
                return packed;
            try
            {
                byte[] bytes = Convert.FromBase64String(packed.Trim());
                return Encoding.Unicode.GetString(bytes);
            }
            catch (FormatException)
            {
                return packed;
            }
        }
    }
}
