/*
 * Factory that reads a position message from an XPathNavigator, taking the primary key from the
 * DEAL_ID attribute read with an empty namespace.
 */
using System.Xml.XPath;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business
{
    internal class PositionDefinition_ClassFactory
    {
        static public PositionDefinition_ClassFactory GetFactory()
        {
            return new PositionDefinition_ClassFactory();
        }

        private PositionDefinition_ClassFactory()
        {
        }

        public string GetPrimaryKey(XPathNavigator message)
        {
            // Returns an empty string when the attribute is absent, which CreateInstance treats as
            // having no key.
            return message.GetAttribute(PositionTagHelper.TagToXml(PositionTag.DEAL_ID), string.Empty);
        }

        public PositionDefinition CreateInstance(bool bWorking, string strAccount, XPathNavigator message)
        {
            bool bFoundBookCost = false;

            // Only the first attribute is checked for STOP_TYPE; the loop then scans every
            // attribute for BOOK_COST.
            if (message.MoveToFirstAttribute())
            {
                // Check if we need to handle this at all
                switch (PositionTagHelper.TagFromXml(message.Name))
                {
                    case PositionTag.STOP_TYPE:
                        return null;
                }

                do
                {
                    switch (PositionTagHelper.TagFromXml(message.Name))
                    {
                        case PositionTag.BOOK_COST:
                            bFoundBookCost = true;
                            break;
                    }
                }
                while (message.MoveToNextAttribute());

                // Moves back to the element so GetPrimaryKey reads from it rather than from the
                // last attribute visited; with no attributes the navigator never left the element.
                message.MoveToParent();
            }

            string strKey = GetPrimaryKey(message);

            if (!string.IsNullOrEmpty(strKey))
            {
                if (bFoundBookCost)
                {
                    return null;
                }
                else
                {
                    if (bWorking)
                    {
                        return null;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return null;
        }
    }
}
