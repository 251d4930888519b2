/*
 * Extends the account definition with a way to derive a copy that carries a different site type
 * while every other slot stays the same.
 */
using System;
using CALRIRIX.Business;

namespace CALRIRIX.Business
{
    [Serializable]
    public class MasterAccountDefinition : AccountDefinition
    {
        public MasterAccountDefinition(string[] accountDetails) : base(accountDetails) { }

        public MasterAccountDefinition ToSiteType(string siteType)
        {
            // The array is copied before it is changed, so the source definition keeps its
            // original site type.
            string[] details = (_accountDetails.Clone()) as string[];
            MasterAccountDefinition ma = new MasterAccountDefinition(details);
            // An array too short to hold the site-type slot is returned unchanged.
            if (ma._accountDetails.Length > AccountDefinition.SiteTypeIndex) ma._accountDetails[AccountDefinition.SiteTypeIndex] = siteType;
            return ma;
        }
    }
}
