/*
 * Holds the site-type names and their one-letter abbreviations as static strings, and maps an
 * abbreviation back to its full name.
 */
namespace CALRIRIX.Business.AccountManagement
{
    public static class AccountSiteType
    {
        public static readonly string SiteTypeBetting = "Betting";
        public static readonly string SiteTypeCfd = "CFD";
        public static readonly string SiteTypePhysical = "Stockbroking";

        public static readonly string SiteTypeBettingAbr = "B";
        public static readonly string SiteTypeCfdAbr = "C";
        public static readonly string SiteTypePhysicalAbr = "P";
        public static readonly string WebSiteTALSANIAAbr = "usa";

        /// <summary>
        /// The match is exact and case-sensitive: "C" gives "CFD", while "c", null, "usa" or any
        /// other value falls to the default and gives an empty string rather than throwing.
        /// </summary>
        public static string GetSiteTypeFullText(string prefix)
        {
            string result;

            switch (prefix)
            {
                case ("B"):
                    result = SiteTypeBetting;
                    break;
                case ("C"):
                    result = SiteTypeCfd;
                    break;
                case ("P"):
                    result = SiteTypePhysical;
                    break;
                default:
                    result = string.Empty;
                    break;
            }

            return result;
        }
    }
}
