/*
 * Turns an instrument's betting, CFD and physical flags into a display label. It returns an empty
 * string for a null instrument or when no branch matches, for example a non-physical instrument
 * that is neither betting nor CFD.
 */
namespace CALRIRIX.Business
{
	using CALRIRIX.Business.Instruments;


    public static class InstrumentSiteType
    {
		private const string SiteTypeCfd = "CFD";
		private const string SiteTypeBetting = "Betting";
		private const string SiteTypeCfdAndBetting = "CFD / Betting";
		private const string SiteTypePhysical = "Broking";
		public const string SiteTypePhysicalCFD = "P+C+M+";

		public static string GetSiteTypeFullText(InstrumentDefinitionClass instrument)
		{
			string siteTypeFullText = string.Empty;
			if (instrument == null)
				return siteTypeFullText;

			// Branch order matters: the combined CFD and betting case must be tested before the
			// single-flag cases. Physical instruments never get a betting label, so a physical
			// betting instrument without CFD reads "Broking".
			if (instrument.IsBetting && instrument.IsCFD && !instrument.IsPhysical)
			{
				siteTypeFullText = SiteTypeCfdAndBetting;

			}
			else if (instrument.IsBetting && !instrument.IsPhysical)
			{
				siteTypeFullText = SiteTypeBetting;

			}
			else if (instrument.IsCFD && !instrument.IsPhysical)
			{
				siteTypeFullText = SiteTypeCfd;

			}
			else if (instrument.IsCFD && instrument.IsPhysical)
			{
				siteTypeFullText = "CFD/Broking";

			}
			else if (instrument.IsPhysical)
			{
				siteTypeFullText = SiteTypePhysical;

			}
			return siteTypeFullText;

		}


	}
}
