using System;
using System.Collections.Generic;
using System.Drawing;

namespace CALRIRIX.Business.AccountManagement.Clients;

/// <summary>
/// Represents client details.
/// </summary>
public class ClientDetails : IClientDetails, IEquatable<IClientDetails>
{
	/// <summary>
	/// Colors are stored as given and replaced with Gray only when read. See CheckForUnknownColor.
	/// </summary>
	private string _queriedClientIdentifier;
	private ClientIdentifierType _identifierType;
	private bool _hasAssociatedClient;
	private string _clientId;
	private string _name;
	private string _username;
	private string _l2Username;
	private bool _l2EnabledType;
	private string _identityLocale;
	private ClientStatus? _clientStatus;
	private string _clientStatusCode;
	private string _clientStatusDescription;
	private Color _clientStatusForegroundColor;
	private Color _clientStatusBackgroundColor;
	private ClientWebStatus? _clientStatusWebStatus;
	private string _preferredAccountId;
	private string _lastLoginTimestamp;
	private List<IClientAccount> _accounts;
	/// <summary>
	/// Starts empty, but unlike ClientAccount this setter stores any value, null included.
	/// </summary>
	private string _accountFundingRestrictions = string.Empty;

	/// <summary>
	/// Instantiates a client details object.
	/// </summary>
	internal ClientDetails()
	{
		// Created here so the factory can AddRange into the list without a null check. Replacing
		// it through the setter with null breaks that.
		_accounts = new List<IClientAccount>();
	}

	/// <summary>
	/// Returns a reference to the client details factory.
	/// </summary>
	public static IClientDetailsFactory Factory => ClientDetailsFactory.Instance;

	/// <summary>
	/// Gets or sets the client identifier that was originally requested.
	/// </summary>
	public string QueriedClientIdentifier
	{
		get => _queriedClientIdentifier;
		set => _queriedClientIdentifier = value;
	}

	/// <summary>
	/// Gets or sets the type of queried client identifier.
	/// </summary>
	public ClientIdentifierType IdentifierType
	{
		get => _identifierType;
		set => _identifierType = value;
	}

	/// <summary>
	/// Gets or sets a flag to determine if this client details has an associated client.
	/// </summary>
	public bool HasAssociatedClient
	{
		get => _hasAssociatedClient;
		set => _hasAssociatedClient = value;
	}

	/// <summary>
	/// Gets or sets the client identifier.
	/// </summary>
	public string ClientId
	{
		get => _clientId;
		set => _clientId = value;
	}

	/// <summary>
	/// Gets or sets the name.
	/// </summary>
	public string Name
	{
		get => _name;
		set => _name = value;
	}

	/// <summary>
	/// Gets or sets the username used for CASS/FIXUP authentication.
	/// </summary>
	public string Username
	{
		get => _username;
		set => _username = value;
	}

	/// <summary>
	/// Gets or sets the username used for Level2 authentication.
	/// </summary>
	public string L2Username
	{
		get => _l2Username;
		set => _l2Username = value;
	}

	/// <summary>
	/// Gets or sets a boolean flag to determine whether this is a Level2 enabled client.
	/// </summary>
	public bool L2EnabledType
	{
		get => _l2EnabledType;
		set => _l2EnabledType = value;
	}

	/// <summary>
	/// Gets or sets the identifying locale, such as EN_US or EN_GB.
	/// </summary>
	public string IdentityLocale
	{
		get => _identityLocale;
		set => _identityLocale = value;
	}

	/// <summary>
	/// Gets or sets the client status.
	/// </summary>
	public ClientStatus? ClientStatus
	{
		get => _clientStatus;
		set => _clientStatus = value;
	}

	/// <summary>
	/// Gets or sets the client status code associated with the client status.
	/// </summary>
	public string ClientStatusCode
	{
		get => _clientStatusCode;
		set => _clientStatusCode = value;
	}

	/// <summary>
	/// Gets or sets the client status description.
	/// </summary>
	public string ClientStatusDescription
	{
		get => _clientStatusDescription;
		set => _clientStatusDescription = value;
	}

	/// <summary>
	/// Gets or sets the foreground color associated with the client status.
	/// </summary>
	public Color ClientStatusForegroundColor
	{
		// The getter returns Gray for an empty or non-named color. The stored value is left
		// unchanged.
		get => CheckForUnknownColor(_clientStatusForegroundColor);
		set => _clientStatusForegroundColor = value;
	}

	/// <summary>
	/// Gets or sets the background color associated with the client status.
	/// </summary>
	public Color ClientStatusBackgroundColor
	{
		get => CheckForUnknownColor(_clientStatusBackgroundColor);
		set => _clientStatusBackgroundColor = value;
	}

	/// <summary>
	/// Gets or sets the client web status (Active or Suspended). This attribute is only used by B2C.
	/// </summary>
	public ClientWebStatus? ClientStatusWebStatus
	{
		get => _clientStatusWebStatus;
		set => _clientStatusWebStatus = value;
	}

	/// <summary>
	/// Gets or sets the preferred account identifier.
	/// </summary>
	public string PreferredAccountId
	{
		get => _preferredAccountId;
		set => _preferredAccountId = value;
	}

	/// <summary>
	/// Gets or sets the last login timestamp of the associated client;
	/// </summary>
	public string LastLoginTimestamp
	{
		get => _lastLoginTimestamp;
		set => _lastLoginTimestamp = value;
	}

	/// <summary>
	/// Gets or sets a collection of client accounts.
	/// </summary>
	public List<IClientAccount> Accounts
	{
		get => _accounts;
		set => _accounts = value;
	}

	/// <summary>
	/// Gets or sets the account funding restriction at client level.
	/// </summary>
	public string AccountFundingRestrictions
	{
		get => _accountFundingRestrictions;
		set => _accountFundingRestrictions = value;
	}

	/// <summary>
	/// Determines whether the specified client details are equal to the current object.
	/// </summary>
	/// <param name="other">The object to compare with the current object.</param>
	/// <returns>True if the specified object is equal to the current object, otherwise false.</returns>
	public bool Equals(IClientDetails other)
	{
		return ClientId == other.ClientId;
	}

	/// <summary>
	/// Color.Empty and colors not built from a known name, such as ARGB values or unrecognised
	/// names from Color.FromName, all come back as Gray. For example, FromName("NotAColor") is not
	/// known and gives Gray.
	/// </summary>
	private Color CheckForUnknownColor(Color color)
	{
		if (!color.IsKnownColor || color.IsEmpty)
			return Color.Gray;

		return color;
	}
}
