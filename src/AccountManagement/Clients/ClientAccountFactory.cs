/*
 * Builds client account objects from an XML fragment whose root element is Account, reading each
 * field from the val attribute of a child element. Create parses the text and then calls one
 * private reader per property. Each reader falls back to an empty string, null or false when its
 * child element is missing, and coded values are turned into enum members through case-sensitive
 * string switches. A single factory instance is created lazily under a lock and is reached through
 * ClientAccount.Factory, which the client details factory calls once for each account node.
 */
using System.Xml;

namespace CALRIRIX.Business.AccountManagement.Clients;

/// <summary>
/// Holds no state apart from the shared instance, so one object serves every caller, and the
/// private constructor keeps creation behind Instance.
/// </summary>
public class ClientAccountFactory : IClientAccountFactory
{
	private static volatile ClientAccountFactory _instance;
	private static readonly object InstanceLock = new();

	private ClientAccountFactory()
	{
	}

	public static ClientAccountFactory Instance
	{
		get
		{
			// The outer check skips the lock once the instance exists. The inner check stops a
			// second instance from being created when two threads both saw null before either took
			// the lock.
			if (_instance == null)
			{
				lock (InstanceLock)
				{
					if (_instance == null)
						_instance = new ClientAccountFactory();
				}
			}

			return _instance;
		}
	}

	/// <summary>
	/// LoadXml throws on text that is not well-formed XML. When the root element is not Account,
	/// the account comes back with every property at its field default, for example AccountId null
	/// and AccountFundingRestrictions empty.
	/// </summary>
	public IClientAccount Create(string xml)
	{
		var account = new ClientAccount();
		var accountXmlDoc = new XmlDocument();
		accountXmlDoc.LoadXml(xml);

		var accountXmlNode = accountXmlDoc.SelectSingleNode("Account");
		if (accountXmlNode == null)
			return account;

		account.AccountId = GetAccountId(accountXmlNode);
		account.AccountStatus = GetAccountStatus(accountXmlNode);
		account.AuthorityType = GetAuthorityType(accountXmlNode);
		account.IsPrimaryContact = GetIsPrimaryContact(accountXmlNode);
		account.NickName = GetNickName(accountXmlNode);

		// The decoded internationalised nickname replaces the plain one only when it is non-empty,
		// so the plain NickName has to be read first.
		var nickNameI18N = GetNickNameI18N(accountXmlNode);
		if (!string.IsNullOrEmpty(nickNameI18N))
			account.NickName = nickNameI18N;

		account.SiteType = GetSiteType(accountXmlNode);
		account.IsMetaTraderAccount = GetIsMetaTraderAccount(accountXmlNode);
		account.PoaDecisionMakerType = GetPoaDecisionMakerType(accountXmlNode);
		account.PoaDecisionMakerAccount = GetPoaDecisionMakerAccount(accountXmlNode);
		// The raw val text is stored through the property setter, which keeps only DOMESTIC
		// (stored as DOM) or INTERNATIONAL (stored as INT). Any other text, including lowercase
		// forms, becomes empty.
		account.AccountFundingRestrictions = GetFundingRestrictions(accountXmlNode);

		return account;
	}
	
	private POADecisionMakerType? GetPoaDecisionMakerType(XmlNode node)
	{
		var poaXmlNode = node.SelectSingleNode("PoADecisionMaker");

		if (poaXmlNode == null || poaXmlNode.Attributes == null)
            return null;

        var poaXmlAttribute = poaXmlNode.Attributes["val"];

        var poaDecisionMaker = poaXmlAttribute.Value;

        var poaDecisionMakerType = GetPoaDecisionMaker(poaDecisionMaker);

        return poaDecisionMakerType;
	}

    /// <summary>
    /// The match is exact and case-sensitive: Y gives ShowChecked, C gives ShowUnchecked and N
    /// gives Hide. Anything else, such as y or an empty value, gives null.
    /// </summary>
    private static POADecisionMakerType? GetPoaDecisionMaker(string poa)
    {
        switch (poa)
        {
            case "Y":
                return POADecisionMakerType.ShowChecked;

            case "N":
                return POADecisionMakerType.Hide;

            case "C":
                return POADecisionMakerType.ShowUnchecked;

            default:
                return null;
        }
    }
	
	/// <summary>
	/// Returns the raw val text without translation, and returns null rather than empty when the
	/// element is absent, unlike the string readers below.
	/// </summary>
	private string GetPoaDecisionMakerAccount(XmlNode node)
	{
		var poaXmlNode = node.SelectSingleNode("PoADecisionMakerAccount");

		if (poaXmlNode == null || poaXmlNode.Attributes == null)
			return null;

		var poaXmlAttribute = poaXmlNode.Attributes["val"];

		return poaXmlAttribute.Value;
	}

    private string GetFundingRestrictions(XmlNode accountXmlNode)
	{
		var fundingXmlNode = accountXmlNode.SelectSingleNode("AccountFundingRestrictions");
		if (fundingXmlNode == null || fundingXmlNode.Attributes == null)
			return string.Empty;

		var fundingXmlAttribute = fundingXmlNode.Attributes["val"];

		return fundingXmlAttribute == null ? string.Empty : fundingXmlAttribute.Value;
	}

	private static string GetAccountId(XmlNode accountXmlNode)
	{
		var accountIdXmlNode = accountXmlNode.SelectSingleNode("AccountID");
		if (accountIdXmlNode == null || accountIdXmlNode.Attributes == null)
			return string.Empty;

		var accountIdXmlAttribute = accountIdXmlNode.Attributes["val"];

		return accountIdXmlAttribute == null ? string.Empty : accountIdXmlAttribute.Value;
	}

	/// <summary>
	/// Lookup happens in two steps: the XmlNode overload reads val and the string overload maps it,
	/// so SA becomes SuspendedAll. An unlisted code gives null, the same result as a missing
	/// element.
	/// </summary>
	private static ClientAccountStatus? GetAccountStatus(XmlNode accountXmlNode)
	{
		var accountStatusXmlNode = accountXmlNode.SelectSingleNode("AccountStatus");
		if (accountStatusXmlNode == null || accountStatusXmlNode.Attributes == null)
			return null;

		var accountStatusXmlAttribute = accountStatusXmlNode.Attributes["val"];

		var status = accountStatusXmlAttribute.Value;
		var accountStatus = GetAccountStatus(status);

		return accountStatus;
	}

	private static ClientAccountStatus? GetAccountStatus(string status)
	{
		switch (status)
		{
			case "A":
				return ClientAccountStatus.Active;

			case "SA":
				return ClientAccountStatus.SuspendedAll;

			case "SD":
				return ClientAccountStatus.SuspendedFromDealing;

			case "SS":
				return ClientAccountStatus.SuspendedFromSports;

			case "SF":
				return ClientAccountStatus.SuspendedFromFinance;

			default:
				return null;
		}
	}

	private static ClientAuthorityType? GetAuthorityType(XmlNode accountXmlNode)
	{
		var authorityTypeXmlNode = accountXmlNode.SelectSingleNode("AuthorityType");
		if (authorityTypeXmlNode == null || authorityTypeXmlNode.Attributes == null)
			return null;

		var authorityTypeXmlAttribute = authorityTypeXmlNode.Attributes["val"];

		var authorityType = authorityTypeXmlAttribute.Value;
		var clientAuthorityType = GetAuthorityType(authorityType);

		return clientAuthorityType;
	}

	/// <summary>
	/// Matches the whole upper-case phrase including its spaces, so JOINT OWNER maps to JointOwner,
	/// while Joint Owner or JOINT_OWNER gives null.
	/// </summary>
	private static ClientAuthorityType? GetAuthorityType(string authorityType)
	{
		switch (authorityType)
		{
			case "OWNER":
				return ClientAuthorityType.Owner;

			case "JOINT OWNER":
				return ClientAuthorityType.JointOwner;

			case "LIMITED POWER OF ATTORNEY":
				return ClientAuthorityType.LimitedPowerOfAttorney;

			case "FULL POWER OF ATTORNEY":
				return ClientAuthorityType.FullPowerOfAttorney;

			case "BROKER":
				return ClientAuthorityType.Broker;

			case "TRUSTEE TRADING":
				return ClientAuthorityType.TrustteTrading;

			case "COUNTER PARTY":
				return ClientAuthorityType.CounterParty;

			case "OMNIBUS":
				return ClientAuthorityType.Omnibus;

			default:
				return null;
		}
	}

	/// <summary>
	/// True only for the exact text Y; N, y, TRUE or a missing attribute all give false.
	/// </summary>
	private static bool GetIsPrimaryContact(XmlNode accountXmlNode)
	{
		var isPrimaryContactXmlNode = accountXmlNode.SelectSingleNode("IsPrimaryContact");
		if (isPrimaryContactXmlNode == null || isPrimaryContactXmlNode.Attributes == null)
			return false;

		var isPrimaryContactXmlAttribute = isPrimaryContactXmlNode.Attributes["val"];

		var isPrimaryContact = isPrimaryContactXmlAttribute != null && isPrimaryContactXmlAttribute.Value == "Y";

		return isPrimaryContact;
	}

	private static string GetNickName(XmlNode accountXmlNode)
	{
		var nickNameXmlNode = accountXmlNode.SelectSingleNode("NickName");
		if (nickNameXmlNode == null || nickNameXmlNode.Attributes == null)
			return string.Empty;

		var nickNameXmlAttribute = nickNameXmlNode.Attributes["val"];

		return nickNameXmlAttribute == null ? string.Empty : nickNameXmlAttribute.Value;
	}

	/// <summary>
	/// The val text is passed through Base64UnicodeDecoder.UnpackBase64String before it is
	/// returned. A missing element or attribute gives empty, which makes Create keep the plain
	/// nickname.
	/// </summary>
	private static string GetNickNameI18N(XmlNode accountXmlNode)
	{
		var nickNameXmlNode = accountXmlNode.SelectSingleNode("NickNameI18N");
		if (nickNameXmlNode == null || nickNameXmlNode.Attributes == null)
			return string.Empty;

		var nickNameXmlAttribute = nickNameXmlNode.Attributes["val"];

		return nickNameXmlAttribute == null ? string.Empty : GeneralFunctionLibrary.Base64UnicodeDecoder.UnpackBase64String(nickNameXmlAttribute.Value);
	}

	private static ClientSiteType? GetSiteType(XmlNode accountXmlNode)
	{
		var siteTypeXmlNode = accountXmlNode.SelectSingleNode("SiteType");
		if (siteTypeXmlNode == null || siteTypeXmlNode.Attributes == null)
			return null;

		var siteTypeXmlAttribute = siteTypeXmlNode.Attributes["val"];

		var siteType = siteTypeXmlAttribute.Value;
		var clientSiteType = GetSiteType(siteType);

		return clientSiteType;
	}

	/// <summary>
	/// Codes are single upper-case letters (U, B, C, X, P); any other letter or a lowercase form
	/// gives null.
	/// </summary>
	private static ClientSiteType? GetSiteType(string siteType)
	{
		switch (siteType)
		{
			case "U":
				return ClientSiteType.Unregulated;

			case "B":
				return ClientSiteType.SpreadBetting;

			case "C":
				return ClientSiteType.Cfd;

			case "X":
				return ClientSiteType.Forex;

			case "P":
				return ClientSiteType.Physical;

			default:
				return null;
		}
	}

	/// <summary>
	/// Reads the IsMt4Account element and applies the same exact-Y rule as GetIsPrimaryContact.
	/// </summary>
	private static bool GetIsMetaTraderAccount(XmlNode accountXmlNode)
	{
		var metaTraderXmlNode = accountXmlNode.SelectSingleNode("IsMt4Account");
		if (metaTraderXmlNode == null || metaTraderXmlNode.Attributes == null)
			return false;

		var metaTraderXmlAttribute = metaTraderXmlNode.Attributes["val"];

		var isMetaTraderAccount = metaTraderXmlAttribute != null && metaTraderXmlAttribute.Value == "Y";

		return isMetaTraderAccount;
	}
}
