/*
 * Exception the factory throws when a FIX message lacks mandatory party fields.
 */
using System;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    internal class PartyDetailsException : Exception
    {
        public PartyDetailsException(string message) : base(message)
        {
        }
    }
}
