/*
 * Gives a list of strings its own client address type.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class ClientAddress : List<string>
    {

    }
}
