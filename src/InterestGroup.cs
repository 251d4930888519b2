/*
 * Describes a messaging subscription group by a name, a group type string and the .NET message
 * class used to parse its payloads, and exposes a set of shared predefined groups. Identity is the
 * name alone: equality, hash code and text form all come from Name, so two groups with the same
 * name but different types or message classes compare equal. CreateMessage turns raw text into the
 * group's message object by reflection, while the handler classes use MsgType's full name to
 * choose a parser.
 */
using System;

namespace CALRIRIX.Business
{
    using CALRIRIX.GeneralFunctionLibrary;
    using CALRIRIX.GeneralFunctionLibrary.Fid;
    using CALRIRIX.GeneralFunctionLibrary.Fix;
    using CALRIRIX.Messaging;

    public class InterestGroup
    {
        readonly string m_name;
        /// <summary>
        /// This group type string is passed through to the messaging layer when interest in the
        /// group is registered.
        /// </summary>
        readonly string m_type;
        /// <summary>
        /// CreateMessage needs this class to have a public constructor taking one string. The
        /// interest handlers compare its full name against the Fid, Fix and String message classes.
        /// </summary>
        readonly Type m_msgType;
        public Type MsgType
        {
            get { return m_msgType; }
        }
        public InterestGroup(string strName, string strType, Type msgType)
        {
            m_name = strName;
            m_type = strType;
            m_msgType = msgType;
        }
        
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Hashes the name so dictionary and set lookups agree with Equals. This requires a
        /// non-null name.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        
        /// <summary>
        /// Any argument that is not an InterestGroup, including null, is unequal. Names are
        /// compared ordinally and case-sensitively.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var item = obj as InterestGroup;
            if (item == null) return false;
            return item.Name.Equals(Name);
        }

        /// <summary>
        /// Tests the left side for null first, so two null references compare equal and a null left
        /// side never calls Equals.
        /// </summary>
        public static bool operator ==(InterestGroup a, InterestGroup b)
        {
            if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        /// <summary>
        /// Defined through == so the two operators always agree.
        /// </summary>
        public static bool operator !=(InterestGroup a, InterestGroup b)
        {
            if (a == b)
                return false;
            return true;
        }

        /// <summary>
        /// These groups are created once when the type initialises. Because equality is by name, a
        /// group built elsewhere with one of these names compares equal to the instance here,
        /// whatever its type or message class.
        /// </summary>
        public static InterestGroup Transactional               = new InterestGroup(InterestGroupName.Transactional               , InterestGroupType.TX          , typeof(FixMessage));
        public static InterestGroup L2PositionKeeperAnnounce    = new InterestGroup(InterestGroupName.PositionKeeperAnnounce    , InterestGroupType.Default     , typeof(FixMessage));
        public static InterestGroup InstrumentData              = new InterestGroup(InterestGroupName.InstrumentData              , InterestGroupType.Transactional, typeof(FixMessage));
        public static InterestGroup EventAudit                  = new InterestGroup(InterestGroupName.EventAudit                  , InterestGroupType.Transactional, typeof(FixMessage));
        public static InterestGroup BlotterOrders               = new InterestGroup(InterestGroupName.BlotterOrders               , InterestGroupType.Transactional, typeof(StringMessage));
        public static InterestGroup AllBlotterOrders            = new InterestGroup(InterestGroupName.AllBlotterOrders            , InterestGroupType.X           , typeof(FixMessage));
        public static InterestGroup Blotter                     = new InterestGroup(InterestGroupName.Blotter                     , InterestGroupType.Transactional, typeof(FixMessage));
        public static InterestGroup Pram                        = new InterestGroup(InterestGroupName.Pram                        , InterestGroupType.TX          , typeof(FixMessage));
        public static InterestGroup PramNotification            = new InterestGroup(InterestGroupName.PramNotification            , InterestGroupType.Default     , typeof(FixMessage));
        public static InterestGroup TradesSnapshotResponse      = new InterestGroup(InterestGroupName.TradesSnapshotResponse      , InterestGroupType.Transactional, typeof(FidMessage));
        public static InterestGroup PricingSnapshotResponse     = new InterestGroup(InterestGroupName.PricingSnapshotResponse     , InterestGroupType.Transactional, typeof(FidMessage));
        public static InterestGroup InstrumentData2             = new InterestGroup(InterestGroupName.InstrumentData2             , InterestGroupType.Transactional, typeof(StringMessage));
        public static InterestGroup ExchangeDownloadResponse    = new InterestGroup(InterestGroupName.ExchangeDownloadResponse    , InterestGroupType.Transactional, typeof(FixMessage));
        public static InterestGroup AccountDetails              = new InterestGroup("AccountDetails"                              , InterestGroupType.TX          , typeof(FixMessage));
        public static InterestGroup ClientDetails               = new InterestGroup("ClientDetails"                               , InterestGroupType.TX          , typeof(FixMessage));
        public static InterestGroup UserData                    = new InterestGroup("UserData"                                    , InterestGroupType.Transactional, typeof(FixMessage));
        public static InterestGroup MonkeySheetAlert            = new InterestGroup("MonkeySheetNotification"                     , InterestGroupType.Default     , typeof(FixMessage));
        public static InterestGroup ExposureBroadcast           = new InterestGroup(InterestGroupName.ExposureBroadcast, InterestGroupType.Default, typeof(FixMessage));
        public static InterestGroup ExposureAutohedge           = new InterestGroup(InterestGroupName.ExposureAutohedge, InterestGroupType.TX, typeof(FixMessage));
        public static InterestGroup AccountUpdate               = new InterestGroup(InterestGroupName.AccountUpdate, InterestGroupType.Default, typeof(FixMessage));
        /// <summary>
        /// AccountLocation is registered under the InterestGroupName.Management name, so it shares
        /// identity and manager with any group of that name.
        /// </summary>
        public static InterestGroup AccountLocation             = new InterestGroup(InterestGroupName.Management, InterestGroupType.TX, typeof(StringMessage));
        public static InterestGroup ManualOrdersSnapshot        = new InterestGroup(InterestGroupName.ManualOrdersSnapshot, InterestGroupType.TX, typeof(FixMessage));
        public static InterestGroup ManualOrders                = new InterestGroup(InterestGroupName.ManualOrders, InterestGroupType.X, typeof(FixMessage));

        public string Name
        {
            get { return m_name; }
        }
        public string Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Calls the message class's single-string constructor through reflection. The "as" cast
        /// yields null if the class does not implement IL2Message, and Activator throws if no
        /// matching constructor exists.
        /// </summary>
        public IL2Message CreateMessage(string strMessage)
        {
            return Activator.CreateInstance(m_msgType, strMessage) as IL2Message;
        }
    }
}
