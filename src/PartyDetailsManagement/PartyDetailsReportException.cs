/*
 * Exception that carries only a message, passed unchanged to the base Exception.
 */
using System;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    internal class PartyDetailsReportException : Exception
    {
        public PartyDetailsReportException(string message) : base(message)
        {
        }
    }
}
