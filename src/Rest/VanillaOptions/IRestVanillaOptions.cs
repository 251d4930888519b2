using CALRIRIX.Protobuf.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.VanillaOptions
{
    /// <summary>
    /// The vanilla option naming patterns are cached, so only the first call fetches them and later
    /// calls return the cached list.
    /// </summary>
    public interface IRestVanillaOptions
    {
        /// <summary>
        /// Returns the Vanilla Options <![CDATA[Naming Pattern]]> from the cache
        /// The first time the method is called. Each following call will return
        /// the cached value
        /// </summary>
        IList<string> GetVanillaOptionsNamingPattern();
        /// <summary>
        /// Returns the Vanilla Options <![CDATA[Naming Pattern]]> from the cache
        /// The first time the method is called. Each following call will return
        /// the cached value
        /// </summary>
        Task<IList<string>> GetVanillaOptionsNamingPatternAsync();
        /// <summary>
        /// Returns the Vanilla Options <![CDATA[Naming Pattern]]> from the cache
        /// The first time the method is called. Each following call will return
        /// the cached value
        /// </summary>
        Task<IList<string>> GetVanillaOptionsNamingPatternAsync(System.Threading.CancellationToken token);
    }
}
