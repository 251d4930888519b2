/*
 * Keeps per-user state fed by FIX messages: a tag-to-value map guarded by a reader/writer lock and
 * a separate map of web login fields guarded by locking on the map itself. Process decides by
 * message type: "5" reports every stored tag as changed and then clears all state, "U+" parses XML
 * from the Text field into the web fields, and any other type merges each entry into the tag map.
 * Changed keys build up in two update sets; Process returns a clone of the filled set and clears
 * both, so each call reports only its own changes. Changing Account or UserName raises an event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Collects the FIX tags changed by one call to Process; Clone merges this set into a fresh
    /// instance so the original can be cleared afterwards.
    /// </summary>
    public class UserDefinitionUpdate : TagUpdate<FixTag>
    {
        public override UpdateType TypeID()
        {
            return UpdateType.UserDefinition;
        }

        public override IUpdate Clone()
        {
            UserDefinitionUpdate d = new UserDefinitionUpdate();
            d.Merge(this);
            return d;
        }
    }

    /// <summary>
    /// Holds the web login fields changed by one XML logon message, cloned the same way as the FIX
    /// update set.
    /// </summary>
    internal class UserDefinition_WebUpdate : TagUpdate<UserManagerUpdateFields>
    {
        public override UpdateType TypeID()
        {
            return UpdateType.UserDefinition_Web;
        }

        public override IUpdate Clone()
        {
            UserDefinition_WebUpdate d = new UserDefinition_WebUpdate();
            d.Merge(this);
            return d;
        }
    }

    public class UserDefinition : IFixObject, IL2Object
    {
        /// <summary>
        /// Both events are raised from SetField while the writer lock is held, and only when the
        /// value actually changes.
        /// </summary>
        public event EventHandler IgUserSet;
        public event EventHandler AccountSet;
        /// <summary>
        /// Pending change sets; Process returns a clone and empties both before it returns.
        /// </summary>
        private readonly UserDefinitionUpdate Update;
        private readonly UserDefinition_WebUpdate Update_Web;
        private readonly Dictionary<FixTag, string> m_Values = new Dictionary<FixTag, string>();
        private readonly Dictionary<UserManagerUpdateFields, string> m_WebValues = new Dictionary<UserManagerUpdateFields, string>();

        /// <summary>
        /// Set true when a non-logon message changes any field and false on logout; it is read and
        /// written without a lock.
        /// </summary>
        private bool m_bLogonStatus;
        private ReaderWriterLock _readerWriterLock = new ReaderWriterLock();

        /// <summary>
        /// Creates a new UserDefinition and registers the update
        /// </summary>
        public UserDefinition()
        {
            Update = new UserDefinitionUpdate();
            Update_Web = new UserDefinition_WebUpdate();
        }

        /// <summary>
        /// Retrieve the value of one of the fields from the account
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public string GetField(FixTag tag)
        {
            string sValue;
            // A timeout of -1 waits without limit; a tag never set gives null.
            _readerWriterLock.AcquireReaderLock(-1);
            try
            {
                m_Values.TryGetValue(tag, out sValue);
            }
            finally
            {
                _readerWriterLock.ReleaseReaderLock();
            }
            return sValue;
        }

        /// <summary>
        /// Retrieve the value of one of the web login fields from the account
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public string GetField(UserManagerUpdateFields tag)
        {
            string sValue;
            lock (m_WebValues)
            {
                m_WebValues.TryGetValue(tag, out sValue);
            }
            return sValue;
        }

        /// <summary>
        /// Retrieve the logon status
        /// </summary>
        /// <returns></returns>
        public bool IsLoggedOn
        {
            get
            {
                return m_bLogonStatus;
            }
        }

        /// <summary>
        /// Returns true only when the value was added or differs from the stored one; for example
        /// storing "ABC" over "ABC" returns false and raises no event.
        /// </summary>
        private bool SetField(FixTag tag, string strValue)
        {
            _readerWriterLock.AcquireWriterLock(-1);
            try
            {
                if (strValue.Length > 0)
                {
                    string sValue;
                    if (!m_Values.TryGetValue(tag, out sValue) || sValue != strValue)
                    {
                        m_Values[tag] = strValue;

                        if (tag == FixTag.Account)
                        {
                            EventHandler accountSet = AccountSet;
                            if (accountSet != null)
                            {
                                accountSet(this, EventArgs.Empty);
                            }
                        }
                        if (tag == FixTag.UserName)
                        {
                            EventHandler igNameSet = IgUserSet;
                            if (igNameSet != null)
                            {
                                igNameSet(this, EventArgs.Empty);
                            }
                        }

                        return true;
                    }
                }
                else
                {
                    // An empty value removes the tag, and true means it was present; no event is
                    // raised on removal.
                    return m_Values.Remove(tag);
                }
            }
            catch (Exception e)
            {
                // Errors, including a null value, are logged and the method falls through to
                // return false once the lock is released.
                Logger.Log(LogLevel.Error, "Error in SetField", e);
            }
            finally
            {
                _readerWriterLock.ReleaseWriterLock();
            }
            return false;
        }

        /// <summary>
        /// Follows the same add, change and remove rules as the FIX overload, without events.
        /// </summary>
        private bool SetField(UserManagerUpdateFields tag, string strValue)
        {
            lock (m_WebValues)
            {
                try
                {
                    if (strValue.Length > 0)
                    {
                        string sValue;
                        if (!m_WebValues.TryGetValue(tag, out sValue) || sValue != strValue)
                        {
                            m_WebValues[tag] = strValue;

                            return true;
                        }
                    }
                    else
                    {
                        return m_WebValues.Remove(tag);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Error, "Error in SetField", e);
                }
            }
            return false;
        }

        public string PramServer
        {
            get { return "PramSvr"; }
        }

        #region IL2Object Members

        /// <summary>
        /// Every instance returns the same key.
        /// </summary>
        public string GetPrimaryKey()
        {
            return "UserManager";
        }

        public IUpdate Process(FixMessage message)
        {
            if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, "UserDefinition::Process");
            IUpdate iupdate = null;

            // The stored tags must be copied into Update before Logout empties the map, or the
            // logout would report no changes.
            if (message[FixTag.MsgType] == "5") //SYSTEM: Logout
            {
                // Copy values
                foreach (KeyValuePair<FixTag, string> t in m_Values)
                {
                    Update.Add(t.Key);
                }
                Logout();

                if (Update.Count > 0)
                {
                    iupdate = Update;
                }
            }
            else if (message[FixTag.MsgType] == "U+") // SYSTEM: Web Logon
            {
                try
                {
                    if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, "UserDefinition::Process - Web Logon");
                    // Parsing errors are logged only at debug level and leave the result null.
                    iupdate = ProcessXmlData(message[FixTag.Text]);
                }
                catch (Exception e)
                {
                    if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, "UserDefinition::Process - Web Logon - " + e.Message);
                }
            }
            else
            {
                // Each entry except MsgType is offered to SetField, and only tags whose value
                // changed are recorded.
                foreach (KeyValuePair<FixTag, FixEntry> t in message.Entries)
                {
                    // Skip the msg type field
                    switch (t.Key) { case FixTag.MsgType: continue; }

                    if (SetField(t.Key, t.Value.Value))
                    {
                        Update.Add(t.Key);
                        m_bLogonStatus = true;
                    }
                }

                if (Update.Count > 0)
                {
                    iupdate = Update;
                }
            }

            // Setup logging
            String tmpL2Logging = GetField(FixTag.L2LoggingFlags);

            if (String.IsNullOrEmpty(tmpL2Logging))
            {
                tmpL2Logging = GetField(FixTag.Text);
            }

            if (!string.IsNullOrEmpty(tmpL2Logging) && tmpL2Logging.Contains("FullLogging"))
            {
                // Full logging is only ever switched on here, never off.
                Logger.EnableFullLogging();
            }

            if (iupdate != null)
            {
                // Cloning before clearing hands the caller a snapshot; both sets are cleared
                // whichever one was returned.
                IUpdate update = iupdate.Clone();
                Update.Clear();
                Update_Web.Clear();
                return update;
            }
            else
                return null;
        }

        /// <summary>
        /// Expects top-level Doc elements whose children are named after UserManagerUpdateFields
        /// members, matched case-sensitively; an L2User child is searched one level deeper in the
        /// same way, and names that are not members are skipped.
        /// </summary>
        private IUpdate ProcessXmlData(string strXml)
        {
            if (string.IsNullOrEmpty(strXml)) return null;

            // DTDs are ignored and no resolver is set, so no external entities are fetched while
            // parsing.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (StringReader rdrXml = new StringReader(strXml))
            using (XmlReader xmlReader = XmlReader.Create(rdrXml, settings))
            {
                XPathDocument docXml = new XPathDocument(xmlReader);
                XPathNavigator navigator = docXml.CreateNavigator();
                XPathNodeIterator iterDoc = navigator.Select("Doc");

                while (iterDoc.MoveNext())
                {
                    XPathNavigator subNavigator = iterDoc.Current;
                    // A failure inside one Doc element is logged and the loop moves on to the next
                    // Doc, keeping fields already stored.
                    try
                    {
                        XPathNodeIterator iterNode = subNavigator.SelectChildren(XPathNodeType.All);
                        while (iterNode.MoveNext())
                        {
                            XPathNavigator node = iterNode.Current;

                            if (node.Name != "L2User")
                            {
                                //standard juniper login
                                if (Enum.IsDefined(typeof(UserManagerUpdateFields), node.Name))
                                {
                                    var tag = (UserManagerUpdateFields)Enum.Parse(typeof(UserManagerUpdateFields), node.Name);
                                    var value = node.Value;
                                    // An empty element removes the field, and the removal is still
                                    // recorded as a change.
                                    if (SetField(tag, value))
                                    {
                                        Update_Web.Add(tag);
                                    }
                                }
                            }
                            else
                            {
                                //prsn2+ trader login
                                XPathNodeIterator L2Data = node.SelectChildren(XPathNodeType.All);

                                while (L2Data.MoveNext())
                                {
                                    XPathNavigator Prefs = L2Data.Current;

                                    if (Prefs != null)
                                    {
                                        if (Enum.IsDefined(typeof(UserManagerUpdateFields), Prefs.Name))
                                        {
                                            var tag = (UserManagerUpdateFields)Enum.Parse(typeof(UserManagerUpdateFields), Prefs.Name);
                                            var value = Prefs.Value;
                                            if (SetField(tag, value))
                                            {
                                                Update_Web.Add(tag);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogLevel.Error, "Exception getting remaining items", ex);
                    }
                }
            }

            // The web update set is returned itself, not cleared here; Process clones it and then
            // clears it.
            if (Update_Web.Count > 0)
            {
                return Update_Web;
            }

            return null;
        }

        /// <summary>
        /// Resets the logon flag and drops all stored values from both maps.
        /// </summary>
        private void Logout()
        {
            m_bLogonStatus = false;
            m_Values.Clear();
            m_WebValues.Clear();
        }

        #endregion
    }
}
