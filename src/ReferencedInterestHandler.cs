/*
 * Interest handler with a count that starts at 1; AddRef and Release each return the new count,
 * and Release simply decrements.
 */
using CALRIRIX.Messaging;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business
{
    internal class ReferencedInterestHandler : InterestHandler
    {
        private int _Ref = 1;

        public ReferencedInterestHandler(InterestGroup grp, bool AutoStart)
            : base(grp, AutoStart)
        {
        }

        public int AddRef()
        {
            return ++_Ref;
        }

        public int Release()
        {
            return --_Ref;
        }
    }
}
