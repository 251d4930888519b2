/*
 * Builds one FIX message of type "UARCR" and sends it on the transactional interest group. The
 * message holds a positions group with one entry per roll instruction. Each entry carries the
 * instruction serialised as compact XML and a Y/N flag taken from forceRoll. An instruction whose
 * serialisation throws an IO, argument or security exception is left out of the group, and any
 * other exception is rethrown. The return value counts the entries that were actually added.
 */
using System;
using System.Collections.Generic;
using System.Security;

using System.IO;

using System.Xml;
using System.Xml.Serialization;

using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.Positions.Session;
using CALRIRIX.Business.Positions.XMLBinding;

using CALRIRIX.Messaging;

namespace CALRIRIX.Business.Positions.Autoroll
{
    public class AutorollMessaging
    {
        private static readonly string User = "PositionKeeper";
        private static readonly IUserManager _userManager = UserManager.Instance;

        /// <summary>
        /// The serializer, writer settings and namespace map are built once and shared by every
        /// instruction. The message is sent even when no entry was added, so an empty list still
        /// sends a message with an empty group and returns 0.
        /// </summary>
        public static int SendAutoRollInstructions(List<PositionRollInstructions> instructions, bool forceRoll)
        {
            var count = 0;

            var fix = new FixMessage();
            fix.Set(FixTag.MsgType, "UARCR");
            fix.Set(FixTag.SenderCompID, _userManager.L2UserName);

            var positions = new FixComplexEntry(FixTag.NoPositions);

            FixSimpleEntrySortedDictionary position;
            XmlSerializer serialiser = GetXmlSerializer();
            XmlWriterSettings settings = GetXmlWriterSettings();
            // An empty prefix mapped to an empty namespace stops XmlSerializer from writing the
            // default xsi and xsd namespace declarations into each fragment.
            XmlSerializerNamespaces n = new XmlSerializerNamespaces();            
            n.Add("", "");


            foreach (var instruction in instructions)
            {
                string serialisedPosition=null;
                using (StringWriter sw = new StringWriter())
                {
                    using (XmlWriter xw = XmlWriter.Create(sw, settings))
                    {
                        try
                        {
                            serialiser.Serialize(xw, instruction, n);
                            serialisedPosition = sw.ToString();
                        }
                        catch (Exception e)
                        {
                            // Only swallow these expected exceptions. 
                            // Fatals should be allowed to propagate
                            if (e is UnauthorizedAccessException
                                || e is ArgumentException
                                || e is ArgumentNullException
                                || e is PathTooLongException
                                || e is IOException
                                || e is SecurityException
                                )
                            {
                                // Skips this instruction entirely. No entry is added and count is
                                // not incremented, and the using blocks still dispose the writers.
                                continue;
                            }
                            else
                            {
                                throw e;
                            }
                        }
                    }
                }
                position = new FixSimpleEntrySortedDictionary();
                position.Set(FixTag.XmlData, serialisedPosition);
                // The same forceRoll flag is applied to every entry in the batch.
                position.Set(FixTag.XAWCode, forceRoll ? "Y" : "N");
                positions.Add(position);
                count++;
                
            }
            fix.Set(positions);

            // The whole batch goes out in a single send after the loop, not one message per
            // instruction.
            SecomConnection.Instance.SendMessage(fix.ToString(), InterestGroupName.Transactional, User);
                        
            return count;
        }

        /// <summary>
        /// Creates a serializer for PositionRollInstructions whose default XML namespace is the
        /// schema string passed to the constructor.
        /// </summary>
        private static XmlSerializer GetXmlSerializer()
        {
            var xmlRootAttribute = new XmlRootAttribute();            
            xmlRootAttribute.ElementName = "PositionRollInstructions";
            xmlRootAttribute.IsNullable = true;
            return new XmlSerializer(typeof(PositionRollInstructions), "http://schemas.example/account/1.0");
        }

        /// <summary>
        /// Produces single-line output with no XML declaration, so each XmlData value holds only
        /// the serialised element.
        /// </summary>
        private static XmlWriterSettings GetXmlWriterSettings()
        {
            var settings = new XmlWriterSettings();
            settings.Indent = false;
            settings.OmitXmlDeclaration = true;
            settings.NewLineOnAttributes = false;
            return settings;
        }

    }
}
