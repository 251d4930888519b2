/*
 * Event data naming a symbol and whether it was added, updated or deleted; both can be changed
 * after construction.
 */
using System;
namespace CALRIRIX.Business
{
    public class UpdateEventArgs : EventArgs
    {
        public enum OP
        {
            /// <summary>
            /// NotSet is zero, so it is the value of a freshly defaulted OP.
            /// </summary>
            NotSet = 0,
            Add = 1,
            Update = 2,
            Delete = 3
        }
        private OP _operation;
        private string _symbol;


        public UpdateEventArgs(string sym, OP op)
        {
            Symbol = sym;
            Operation = op;
        }

        public string Symbol
        {
            get => _symbol;
            set => _symbol = value;
        }

        public OP Operation
        {
            get => _operation;
            set => _operation = value;
        }

    }
}
