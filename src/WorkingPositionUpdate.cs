using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.Business.Positions.Model;

namespace CALRIRIX.Business
{
    class PortfolioUpdate : PositionUpdate
    {
        public PortfolioUpdate(PositionDefinition pos, string account)
            : base(pos, account)
        {

        }

        public override IUpdate Clone()
        {
            // Merging into an empty clone copies this update's fields and its final flag.
            PositionUpdate clone = new PortfolioUpdate(Position, Account);
            clone.Merge(this);
            return clone;
        }
    }


    public static class PositionTagHelper
    {
        public static PositionTag TagFromXml(String xml)
        {
            if (xml[0] == 'A')
            {
                // Expects "A" followed by an integer, e.g. "A12" gives tag 12; a non-numeric rest
                // throws, and an empty string throws on the index.
                return (PositionTag)System.Convert.ToInt32(xml.Substring(1, xml.Length - 1));
            }
            else return PositionTag.InvalidPositionTag;
        }

        public static string TagToXml(PositionTag tag)
        {
            // Inverse of TagFromXml: tag 12 gives "A12".
            return "A" + ((int)tag).ToString();
        }
    }

    //! The base element for any update message.
    public class PositionUpdate : TagUpdate<PositionTag>
    {
        private readonly PositionDefinition _position;
        private readonly string _strAccount;
        /// <summary>
        /// Once set, the update takes no more merges until Clear resets it.
        /// </summary>
        private bool _finalObject;

        protected PositionUpdate(PositionDefinition pos, string strAccount)
        {
            _position = pos;
            _strAccount = strAccount;
        }

        public PositionDefinition Position
        {
            get { return _position; }
        }

        public string Account
        {
            get { return _strAccount; }
        }

        public bool Deleted
        {
            get { return _finalObject; }
        }

        public override void Clear()
        {
            _finalObject = false;
            base.Clear();
        }

        //! Clone method
        /*!
          Clones itself and return the generic class. Needed by the client
          to make a copy of the update message.
          \return The update object.
          \sa Merge()
        */
        public override IUpdate Clone()
        {
            PositionUpdate clone = new PositionUpdate(_position, _strAccount);
            clone.Merge(this);
            return clone;
        }

        public override bool FinalObject()
        {
            return _finalObject;
        }

        public override void MakeFinalObject()
        {
            _finalObject = true;
        }

        //! Merge method
        /*!
          Merge the update element with a previous element of the same type
          \param update The new update element
          \sa Clone()
        */
        public override bool Merge(IUpdate update)
        {
            // If I'm final, return.
            if (FinalObject())
                return false;

            // We should merge only the same type. If not, we should return false.
            if (update.TypeID() == TypeID())
            {
                PositionUpdate pu2 = update as PositionUpdate;
                // Only updates for the same position, matched by primary key, are merged; others
                // return false and stay separate.
                if (pu2 != null && pu2.Position.GetPrimaryKey() == Position.GetPrimaryKey())
                {
                    // Fields are merged before the final flag is copied, so the last data still
                    // arrives with the deletion.
                    bool retVal = base.Merge(update);

                    if (pu2.FinalObject())
                    {
                        MakeFinalObject();

                        // The object will be deleted from the client datastore
                        // since the final flag has been set.
                        return true;
                    }
                    return retVal;
                }
            }

            return false;
        }

        public override bool SupportFinalObject()
        {
            return true;
        }

        public override UpdateType TypeID()
        {
            return UpdateType.DealUpdate;
        }
    };

    public class WorkingPositionUpdate : PositionUpdate
    {
        public WorkingPositionUpdate(PositionDefinition pos, string strAccount)
            : base(pos, strAccount)
        {

        }

        public override IUpdate Clone()
        {
            PositionUpdate clone = new WorkingPositionUpdate(Position, Account);
            clone.Merge(this);
            return clone;
        }
    }
}
