/*
 * Describes the result of a client lookup: the identifier that was queried and how it was
 * classified, the client's identity and status with its display colours, and the client's
 * accounts. Client details can be compared for equality with each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public interface IClientDetails : IEquatable<IClientDetails>
	{
        string QueriedClientIdentifier { get; set; }
        ClientIdentifierType IdentifierType { get; set; }
        bool HasAssociatedClient { get; set; }
        string ClientId { get; set; }
		string Name { get; set; }
        string Username { get; set; }
        string L2Username { get; set; }
        bool L2EnabledType { get; set; }
        string IdentityLocale { get; set; }
        ClientStatus? ClientStatus { get; set; }
        string ClientStatusCode { get; set; }
        string ClientStatusDescription { get; set; }
        /// <summary>
        /// The colours are System.Drawing values for showing the status.
        /// </summary>
        Color ClientStatusForegroundColor { get; set; }
        Color ClientStatusBackgroundColor { get; set; }
        ClientWebStatus? ClientStatusWebStatus { get; set; }
        string PreferredAccountId { get; set; }
        string LastLoginTimestamp { get; set; }
        /// <summary>
        /// The list property itself is settable, so callers can replace the whole list.
        /// </summary>
        List<IClientAccount> Accounts { get; set; }
        string AccountFundingRestrictions { get; set; }

	}
}
