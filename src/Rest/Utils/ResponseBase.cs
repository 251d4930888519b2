/*
 * Carries a response's status code, its global and ordinary error lists and a dumpStack flag as
 * plain get/set properties. Until they are assigned, the lists are null, statusCode is 0 and
 * dumpStack is false.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest.Utils
{
    public class ResponseBase
    {
        private List<string> _globalErrors;

        public List<string> globalErrors
        {
            get { return _globalErrors; }
            set { _globalErrors = value; }
        }

        private int _statusCode;

        public int statusCode
        {
            get { return _statusCode; }
            set { _statusCode = value; }
        }

        private List<string> _errors;

        public List<string> errors
        {
            get { return _errors;  }
            set { _errors = value; }
        }

        private bool _dumpStack;

        public bool dumpStack
        {
            get { return _dumpStack; }
            set { _dumpStack = value; }
        }
    }
}
