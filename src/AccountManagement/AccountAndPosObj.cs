/*
 * Holds an account's details, an untyped position-information object and a list of position id
 * strings together; the constructor stores the three references as given.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.AccountManagement
{
    public class AccountAndPosObj
    {
        public IAccountDetails AccountDetail;
        public object PosInfo;
        public List<string> TALSANIAPositionIds;

        public AccountAndPosObj(IAccountDetails accDet, object posInfo, List<string> talsaNiaPositionIds)
        {
            AccountDetail = accDet;
            PosInfo = posInfo;
            TALSANIAPositionIds = talsaNiaPositionIds;
        }
    }
}
