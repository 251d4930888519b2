namespace CALRIRIX.Business.AccountManagement.Clients;

/// <summary>
/// Represents a client account.
/// </summary>
public class ClientAccount : IClientAccount
{
	private string _accountId;
	private ClientAccountStatus? _accountStatus;
	private ClientAuthorityType? _authorityType;
	private bool _isPrimaryContact;
	private string _nickName;
	private ClientSiteType? _siteType;
	private bool _isMetaTraderAccount;
	private POADecisionMakerType? _poaDecisionMakerType;
	private string _poaDecisionMakerAccount;
	/// <summary>
	/// Starts empty so the getter never returns null, even if the setter is never called.
	/// </summary>
	private string _accountFundingRestrictions = string.Empty;

	/// <summary>
	/// Instantiates a client account.
	/// </summary>
	internal ClientAccount()
	{
	}

	/// <summary>
	/// Returns a reference to the client account factory.
	/// </summary>
	public static IClientAccountFactory Factory => ClientAccountFactory.Instance;

	/// <summary>
	/// Gets or sets the account funding restrictions.
	/// </summary>
	public string AccountFundingRestrictions
	{
		get => _accountFundingRestrictions;
		// Normalises long names to short codes. DOMESTIC is stored as DOM and INTERNATIONAL as
		// INT. Any other value, including an existing short code or null, is stored as empty.
		// Assigning "DOM" back therefore clears it.
		set
		{
			switch (value)
			{
				case "DOMESTIC":
					_accountFundingRestrictions = "DOM";
					break;

				case "INTERNATIONAL":
					_accountFundingRestrictions = "INT";
					break;

				default:
					_accountFundingRestrictions = string.Empty;
					break;
			}
		}
	}

	/// <summary>
	/// Gets or sets the account identifier. Example: Z4402-201.
	/// </summary>
	public string AccountId
	{
		get => _accountId;
		set => _accountId = value;
	}

	/// <summary>
	/// Gets or sets the account status.
	/// </summary>
	public ClientAccountStatus? AccountStatus
	{
		get => _accountStatus;
		set => _accountStatus = value;
	}

	/// <summary>
	/// Gets or sets the client's authority type.
	/// </summary>
	public ClientAuthorityType? AuthorityType
	{
		get => _authorityType;
		set => _authorityType = value;
	}

	/// <summary>
	/// Gets or sets a flag to determine if the client is the primary contact.
	/// </summary>
	public bool IsPrimaryContact
	{
		get => _isPrimaryContact;
		set => _isPrimaryContact = value;
	}

	/// <summary>
	/// Gets or sets the account nickname.
	/// </summary>
	public string NickName
	{
		get => _nickName;
		set => _nickName = value;
	}

	/// <summary>
	/// Gets or sets the account site type.
	/// </summary>
	public ClientSiteType? SiteType
	{
		get => _siteType;
		set => _siteType = value;
	}

	/// <summary>
	/// Gets or sets either the client account is a MetaTrader account.
	/// </summary>
	public bool IsMetaTraderAccount
	{
		get => _isMetaTraderAccount;
		set => _isMetaTraderAccount = value;
	}

    /// <summary>
    /// Gets or sets the POA decision maker type.
    /// </summary>
    public POADecisionMakerType? PoaDecisionMakerType
    {
		get => _poaDecisionMakerType;
		set => _poaDecisionMakerType = value;
    }

	/// <summary>
	/// Gets or sets the POA decision maker account.
	/// </summary>
	public string PoaDecisionMakerAccount
	{
		get => _poaDecisionMakerAccount;
		set => _poaDecisionMakerAccount = value;
	}
}
