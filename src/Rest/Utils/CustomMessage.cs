/*
 * Carries a message text, a proceed flag and a list of buttons, with no logic beyond storing and
 * returning each value.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest.Utils
{
    public class CustomMessage
    {
        private string _message;
        private Boolean _canProceed;
        /// <summary>
        /// The list is kept by reference and stays null until assigned.
        /// </summary>
        private List<CustomMessageButtons> _buttons;

        public string message
        {
            get { return this._message; }
            set { this._message = value; }
        }

        public Boolean canProceed
        {
            get { return this._canProceed; }
            set { this._canProceed = value; }
        }

        public List<CustomMessageButtons> buttons
        {
            get { return this._buttons; }
            set { this._buttons = value; }
        }
    }
}
