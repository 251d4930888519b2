/*
 * Holds a CancellationTokenSource, with methods to cancel a REST request and to dispose of the
 * source.
 */
using System.Threading;

namespace CALRIRIX.Business.Rest
{
    public interface IRestCancelation
    {
        CancellationTokenSource _tokenSource { get; set; }
        void CancelRequest();
        
        void CancellationTokenDisposable();
    }
}
