/*
 * Turns the XML for a client lookup, rooted at a Doc element, into a ClientDetails object together
 * with its list of accounts. Create loads the text and reads each scalar property from the val
 * attribute of a child element, using one private reader per property. It then collects the
 * Accounts/Account nodes and hands the outer XML of each to the client account factory, so every
 * account is parsed again as its own document. Readers fall back to empty strings, false, null,
 * Unknown or Color.Empty when an element is missing or a code is not recognised. Like the account
 * factory, it is a single instance created lazily.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace CALRIRIX.Business.AccountManagement.Clients;

/// <summary>
/// Implements a client details factory.
/// </summary>
public class ClientDetailsFactory : IClientDetailsFactory
{
	private static volatile ClientDetailsFactory _instance;
	private static readonly object InstanceLock = new();

	private ClientDetailsFactory()
	{
	}

	/// <summary>
	/// Returns the one and only instance of a client details factory.
	/// </summary>
	public static ClientDetailsFactory Instance
	{
		// Uses the same double-checked pattern as the account factory, so only calls that find no
		// instance yet take the lock.
		get
		{
			if (_instance == null)
			{
				lock (InstanceLock)
				{
					if (_instance == null)
						_instance = new ClientDetailsFactory();
				}
			}

			return _instance;
		}
	}

	/// <summary>
	/// Creates and returns a client details object with the specified xml.
	/// </summary>
	/// <param name="xml">The xml that holds information about a specific client.</param>
	/// <returns>ClientDetails</returns>
	public IClientDetails Create(string xml)
	{
		// The internal constructor already sets up an empty Accounts list, and Create appends to
		// that list instead of replacing it.
		var clientDetails = new ClientDetails();
		var clientXmlDoc = new XmlDocument();
		// Malformed XML makes LoadXml throw. A well-formed document whose root is not Doc returns
		// a details object with every property at its default and no accounts.
		clientXmlDoc.LoadXml(xml);

		var documentXmlNode = clientXmlDoc.SelectSingleNode("Doc");
		if (documentXmlNode == null)
			return clientDetails;

		clientDetails.QueriedClientIdentifier = GetQueriedClientIdentifier(documentXmlNode);
		clientDetails.IdentifierType = GetIdentifierType(documentXmlNode);
		clientDetails.HasAssociatedClient = GetHasAssociatedClient(documentXmlNode);
		clientDetails.ClientId = GetClientId(documentXmlNode);
		clientDetails.Name = GetName(documentXmlNode);

		// A non-empty decoded NameI18N overrides Name, so when both elements are present Name ends
		// up holding the decoded text; GetName must run first.
		var i18NName = GetI18NName(documentXmlNode);
		if (!string.IsNullOrEmpty(i18NName))
			clientDetails.Name = i18NName;

		clientDetails.Username = GetUsername(documentXmlNode);
		clientDetails.L2Username = GetL2Username(documentXmlNode);
		clientDetails.L2EnabledType = GetL2EnabledType(documentXmlNode);
		clientDetails.IdentityLocale = GetIdentityLocale(documentXmlNode);
		clientDetails.ClientStatus = GetClientStatus(documentXmlNode);
		clientDetails.ClientStatusCode = GetClientStatusCode(documentXmlNode);
		clientDetails.ClientStatusDescription = GetClientStatusDescription(documentXmlNode);
		// A missing colour element stores Color.Empty, and an unrecognised name stores a colour
		// that is not a known colour. The ClientDetails getters report both as Gray.
		clientDetails.ClientStatusForegroundColor = GetClientStatusForegroundColor(documentXmlNode);
		clientDetails.ClientStatusBackgroundColor = GetClientStatusBackgroundColor(documentXmlNode);
		clientDetails.ClientStatusWebStatus = GetClientStatusWebStatus(documentXmlNode);
		clientDetails.PreferredAccountId = GetPreferredAccountId(documentXmlNode);
		clientDetails.LastLoginTimestamp = GetLastLoginTimestamp(documentXmlNode); 

		var accountList = GetClientAccounts(documentXmlNode);

		// AddRange keeps the Account nodes in document order.
		clientDetails.Accounts.AddRange(accountList);

		return clientDetails;
	}

	/// <summary>
	/// Every plain string reader has this shape: a missing element, an element without attributes,
	/// or a missing val attribute all give an empty string; otherwise val is returned unchanged.
	/// </summary>
	private static string GetQueriedClientIdentifier(XmlNode documentXmlNode)
	{
		var queriedClientIdentifierXmlNode = documentXmlNode.SelectSingleNode("QueriedClientIdentifier");
		if (queriedClientIdentifierXmlNode == null || queriedClientIdentifierXmlNode.Attributes == null)
			return string.Empty;

		var queriedClientIdentifierXmlAttribute = queriedClientIdentifierXmlNode.Attributes["val"];

		return queriedClientIdentifierXmlAttribute == null ? string.Empty : queriedClientIdentifierXmlAttribute.Value;
	}

	/// <summary>
	/// Falls back to Unknown rather than null because the property is not nullable, so a missing
	/// element and an unlisted code such as ci look the same.
	/// </summary>
	private static ClientIdentifierType GetIdentifierType(XmlNode documentXmlNode)
	{
		var identifierTypeXmlNode = documentXmlNode.SelectSingleNode("IdentifierType");
		if (identifierTypeXmlNode == null || identifierTypeXmlNode.Attributes == null)
			return ClientIdentifierType.Unknown;

		var identifierTypeXmlAttribute = identifierTypeXmlNode.Attributes["val"];

		var identifierType = identifierTypeXmlAttribute.Value;
		var clientIdentifierType = GetIdentifierType(identifierType);

		return clientIdentifierType;
	}

	/// <summary>
	/// CI gives ClientId, CU gives ClientUsername, AI gives AccountId and AA gives AccountAlias,
	/// all matched case-sensitively.
	/// </summary>
	private static ClientIdentifierType GetIdentifierType(string identifierType)
	{
		switch (identifierType)
		{
			case "CI":
				return ClientIdentifierType.ClientId;

			case "CU":
				return ClientIdentifierType.ClientUsername;

			case "AI":
				return ClientIdentifierType.AccountId;

			case "AA":
				return ClientIdentifierType.AccountAlias;

			default:
				return ClientIdentifierType.Unknown;
		}
	}

	/// <summary>
	/// Compares against TRUE ignoring case, so true and True both count, whereas the flags in the
	/// account factory need an exact Y.
	/// </summary>
	private static bool GetHasAssociatedClient(XmlNode documentXmlNode)
	{
		var hasAssociatedClientXmlNode = documentXmlNode.SelectSingleNode("HasAssociatedClient");
		if (hasAssociatedClientXmlNode == null || hasAssociatedClientXmlNode.Attributes == null)
			return false;

		var hasAssociatedClientXmlAttribute = hasAssociatedClientXmlNode.Attributes["val"];

		var hasAssociatedClient = hasAssociatedClientXmlAttribute != null && string.Equals(hasAssociatedClientXmlAttribute.Value, "TRUE", StringComparison.InvariantCultureIgnoreCase);

		return hasAssociatedClient;
	}

	/// <summary>
	/// ClientId is the only value ClientDetails.Equals compares, so two details objects whose XML
	/// lacks ClientID both hold an empty string and compare equal.
	/// </summary>
	private static string GetClientId(XmlNode documentXmlNode)
	{
		var clientIdXmlNode = documentXmlNode.SelectSingleNode("ClientID");
		if (clientIdXmlNode == null || clientIdXmlNode.Attributes == null)
			return string.Empty;

		var clientIdXmlAttribute = clientIdXmlNode.Attributes["val"];

		return clientIdXmlAttribute == null ? string.Empty : clientIdXmlAttribute.Value;
	}

	private static string GetName(XmlNode documentXmlNode)
	{
		var nameXmlNode = documentXmlNode.SelectSingleNode("Name");
		if (nameXmlNode == null || nameXmlNode.Attributes == null)
			return string.Empty;

		var nameXmlAttribute = nameXmlNode.Attributes["val"];

		return nameXmlAttribute == null ? string.Empty : nameXmlAttribute.Value;
	}

	private static string GetI18NName(XmlNode documentXmlNode)
	{
		var nameXmlNode = documentXmlNode.SelectSingleNode("NameI18N");
		if (nameXmlNode == null || nameXmlNode.Attributes == null)
			return string.Empty;

		var nameXmlAttribute = nameXmlNode.Attributes["val"];

		// As with the account nickname, val is run through UnpackBase64String. An absent attribute
		// gives empty, so Create keeps the plain name.
		return nameXmlAttribute == null ? string.Empty : GeneralFunctionLibrary.Base64UnicodeDecoder.UnpackBase64String(nameXmlAttribute.Value);
	}

	private static string GetUsername(XmlNode documentXmlNode)
	{
		var usernameXmlNode = documentXmlNode.SelectSingleNode("Username");
		if (usernameXmlNode == null || usernameXmlNode.Attributes == null)
			return string.Empty;

		var usernameXmlAttribute = usernameXmlNode.Attributes["val"];

		return usernameXmlAttribute == null ? string.Empty : usernameXmlAttribute.Value;
	}

	private static string GetL2Username(XmlNode documentXmlNode)
	{
		var usernameXmlNode = documentXmlNode.SelectSingleNode("L2Username");
		if (usernameXmlNode == null || usernameXmlNode.Attributes == null)
			return string.Empty;

		var usernameXmlAttribute = usernameXmlNode.Attributes["val"];

		return usernameXmlAttribute == null ? string.Empty : usernameXmlAttribute.Value;
	}

	/// <summary>
	/// Applies the same case-insensitive TRUE rule as GetHasAssociatedClient.
	/// </summary>
	private static bool GetL2EnabledType(XmlNode documentXmlNode)
	{
		var xmlNode = documentXmlNode.SelectSingleNode("L2EnabledType");
		if (xmlNode == null || xmlNode.Attributes == null)
			return false;

		var xmlAttribute = xmlNode.Attributes["val"];

		var enabled = xmlAttribute != null && string.Equals(xmlAttribute.Value, "TRUE", StringComparison.InvariantCultureIgnoreCase);

		return enabled;
	}

	private static string GetIdentityLocale(XmlNode documentXmlNode)
	{
		var identityLocaleXmlNode = documentXmlNode.SelectSingleNode("IdentityLocale");
		if (identityLocaleXmlNode == null || identityLocaleXmlNode.Attributes == null)
			return string.Empty;

		var identityLocaleXmlAttribute = identityLocaleXmlNode.Attributes["val"];

		return identityLocaleXmlAttribute == null ? string.Empty : identityLocaleXmlAttribute.Value;
	}

	private static ClientStatus? GetClientStatus(XmlNode documentXmlNode)
	{
		var clientStatusXmlNode = documentXmlNode.SelectSingleNode("ClientStatus");
		if (clientStatusXmlNode == null || clientStatusXmlNode.Attributes == null)
			return null;

		var clientStatusXmlAttribute = clientStatusXmlNode.Attributes["val"];

		var status = clientStatusXmlAttribute.Value;
		var clientStatus = GetClientStatus(status);

		return clientStatus;
	}

	/// <summary>
	/// Client status uses whole words, Active or Suspended, matched case-sensitively, while the web
	/// status below uses the letters A or S.
	/// </summary>
	private static ClientStatus? GetClientStatus(string status)
	{
		switch (status)
		{
			case "Active":
				return ClientStatus.Active;

			case "Suspended":
				return ClientStatus.Suspended;

			default:
				return null;
		}
	}

	private static string GetClientStatusCode(XmlNode documentXmlNode)
	{
		var clientStatusCodeXmlNode = documentXmlNode.SelectSingleNode("ClientStatusCode");
		if (clientStatusCodeXmlNode == null || clientStatusCodeXmlNode.Attributes == null)
			return string.Empty;

		var clientStatusCodeXmlAttribute = clientStatusCodeXmlNode.Attributes["val"];

		return clientStatusCodeXmlAttribute == null ? string.Empty : clientStatusCodeXmlAttribute.Value;
	}

	private static string GetClientStatusDescription(XmlNode documentXmlNode)
	{
		var clientStatusDescriptionXmlNode = documentXmlNode.SelectSingleNode("ClientStatusDescription");
		if (clientStatusDescriptionXmlNode == null || clientStatusDescriptionXmlNode.Attributes == null)
			return string.Empty;

		var clientStatusDescriptionXmlAttribute = clientStatusDescriptionXmlNode.Attributes["val"];

		return clientStatusDescriptionXmlAttribute == null ? string.Empty : clientStatusDescriptionXmlAttribute.Value;
	}

	private static Color GetClientStatusForegroundColor(XmlNode documentXmlNode)
	{
		var forgroundColorXmlNode = documentXmlNode.SelectSingleNode("ClientStatusFgColor");
		if (forgroundColorXmlNode == null || forgroundColorXmlNode.Attributes == null)
			return Color.Empty;

		var foregroundColorXmlAttribute = forgroundColorXmlNode.Attributes["val"];

		var colorName = foregroundColorXmlAttribute.Value;
		// Color.FromName takes a colour name such as Red. The result is stored as is and only
		// becomes Gray when it is read back through ClientDetails.
		var foregroundColor = Color.FromName(colorName);

		return foregroundColor;
	}

	private static Color GetClientStatusBackgroundColor(XmlNode documentXmlNode)
	{
		var backgroundColorXmlNode = documentXmlNode.SelectSingleNode("ClientStatusBgColor");
		if (backgroundColorXmlNode == null || backgroundColorXmlNode.Attributes == null)
			return Color.Empty;

		var backgroundColorXmlAttribute = backgroundColorXmlNode.Attributes["val"];

		var colorName = backgroundColorXmlAttribute.Value;
		var backgroundColor = Color.FromName(colorName);

		return backgroundColor;
	}

	private static ClientWebStatus? GetClientStatusWebStatus(XmlNode documentXmlNode)
	{
		var clientStatusXmlNode = documentXmlNode.SelectSingleNode("ClientStatusWebStatus");
		if (clientStatusXmlNode == null || clientStatusXmlNode.Attributes == null)
			return null;

		var clientStatusXmlAttribute = clientStatusXmlNode.Attributes["val"];

		var status = clientStatusXmlAttribute.Value;
		var clientStatus = GetClientWebStatus(status);

		return clientStatus;
	}

	/// <summary>
	/// A gives Active and S gives Suspended; anything else gives null, the same result as a missing
	/// ClientStatusWebStatus element.
	/// </summary>
	private static ClientWebStatus? GetClientWebStatus(string status)
	{
		switch (status)
		{
			case "A":
				return ClientWebStatus.Active;

			case "S":
				return ClientWebStatus.Suspended;

			default:
				return null;
		}
	}

	private static string GetPreferredAccountId(XmlNode documentXmlNode)
	{
		var preferredAccountIdXmlNode = documentXmlNode.SelectSingleNode("PreferredAccountID");
		if (preferredAccountIdXmlNode == null || preferredAccountIdXmlNode.Attributes == null)
			return string.Empty;

		var preferredAccountIdXmlAttribute = preferredAccountIdXmlNode.Attributes["val"];

		return preferredAccountIdXmlAttribute == null ? string.Empty : preferredAccountIdXmlAttribute.Value;
	}

	/// <summary>
	/// The timestamp is kept as raw text and no date parsing happens here, so its format is
	/// whatever the XML carries.
	/// </summary>
	private static string GetLastLoginTimestamp(XmlNode documentXmlNode)
	{
		var lastLoginTimestampXmlNode = documentXmlNode.SelectSingleNode("LastLoginTimestamp");
		if (lastLoginTimestampXmlNode == null || lastLoginTimestampXmlNode.Attributes == null)
			return string.Empty;

		var lastLoginTimestampXmlAttribute = lastLoginTimestampXmlNode.Attributes["val"];

		return lastLoginTimestampXmlAttribute == null ? string.Empty : lastLoginTimestampXmlAttribute.Value;
	}

	/// <summary>
	/// The path is relative to Doc, so only Account elements directly under an Accounts child of
	/// Doc are picked up; Account elements placed elsewhere are ignored.
	/// </summary>
	private static IEnumerable<IClientAccount> GetClientAccounts(XmlNode documentXmlNode)
	{
		var accountList = new List<IClientAccount>();

		var accountNodeList = documentXmlNode.SelectNodes("Accounts/Account");
		if (accountNodeList == null)
			return accountList;

		for (var index = 0; index < accountNodeList.Count; index++)
		{
			var accountXmlNode = accountNodeList[index];

			// OuterXml includes the Account element itself, so the account factory's lookup of a
			// root named Account finds it. Passing only the inner content would leave each account
			// at its defaults.
			var account = ClientAccount.Factory.Create(accountXmlNode.OuterXml);

			accountList.Add(account);
		}

		return accountList;
	}
}
