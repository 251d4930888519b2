/*
 * Describes the result of a cap check: its context, an id, a settable CapStatus, name/value
 * entries and a list of failure descriptions.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.OrderManager
{
    public enum CapStatus
    {
        CAP_NOT_SENT,
        CAP_SENT,
        CAP_TIMEOUT,
        CAP_PASS,
        CAP_FAIL,
        CAP_ORDER_INVALID,
        CAP_ERROR
    }

    public interface ICapCheckResult
    {
        CapCheckContext Context { get; }
        CapStatus Status { get; set; }
        Dictionary<string, string> CapCheckEntries { get; }
        uint CapId { get; }
        List<string> FailureDescriptionList { get; }
    }
}
