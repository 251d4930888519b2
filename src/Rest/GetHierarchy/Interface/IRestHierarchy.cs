using CALRIRIX.Protobuf.Models;
using RestSharp;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.GetHierarchy.Interface
{
    /// <summary>
    /// Hierarchy lookup with three ways to call it: a Task form, a blocking form, and a callback
    /// form. All three take the same path, depth and includeBetInput inputs.
    /// </summary>
    public interface IRestHierarchy
    {
        /// <returns>Returns a new object which is populated instantiated as a RestHierachy(1) object created.</returns>
        IRestHierarchy FactoryMethod();

        /// <summary>
        /// Asynchronous method utilised to Retrieve Hierarchy and populate an object of type <![CDATA[<T>]]>, containing the Asynchronous method to GetHierarchy
        /// This method uses the Hierarchy End Point (1) to Retrieve Hierarchy 
        /// </summary>
        /// <param name="path"> The path for which we request the instrument information (i.e l2/a/b/c/g/d/f/g/h)- a mandatory argument.</param>
        /// <param name="depth">Maximum level of deepest embedded object that should be in the tree from passed in path- a mandatory argument.</param>
        /// <param name="includeBetInput">Asynchronous argument which when set to “true” will return bet input values for hierarchy. This argument is optional and “false” unless stated otherwise.</param>
        /// <param name="token">Cancellation token utilized e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <returns>Returns a Task<![CDATA[HierarchyTree]]> of the proto Hierarchy message to handle callback.</returns>
        Task<HierarchyTree> GetHierarchyAsync(string path, int depth, bool includeBetInput, System.Threading.CancellationToken token);

        /// <summary>
        /// Synchronous method utilised to Retrieve Hierarchy and populate an object of type <![CDATA[<T>]]>, containing the Synchronous method to GetHierarchy
        /// This method uses the Hierarchy End Point (1) to Retrieve Hierarchy 
        /// </summary>
        /// <param name="path">The path for which we request the instrument information (i.e l2/a/b/c/g/d/f/g/h)- a mandatory argument.</param>
        /// <param name="depth">Maximum level of deepest embedded object that should be in the tree from passed in path- a mandatory argument.</param>
        /// <param name="includeBetInput">Asynchronous argument which when set to “true” will return bet input values for hierarchy. This argument is optional and “false” unless stated otherwise.</param>
        /// <returns>Returns a HierarchyTree of the proto Hierarchy message to handle callback.</returns>
        HierarchyTree GetHierarchy(string path, int depth, bool includeBetInput);

        /// <summary>
        /// Synchronous method utilised to Retrieve Hierarchy and populate an object of type <![CDATA[<T>]]>, containing the Synchronous method to GetHierarchy and passes callback as a parameter to the GetHierarhcy method.
        /// This method uses the Hierarchy End Point (1) to Retrieve Hierarchy 
        /// </summary>
        /// <param name="path">The path for which we request the instrument information (i.e l2/a/b/c/g/d/f/g/h)- a mandatory argument.</param>
        /// <param name="depth">Maximum level of deepest embedded object that should be in the tree from passed in path- a mandatory argument.</param>
        /// <param name="includeBetInput">Asynchronous argument which when set to “true” will return bet input values for hierarchy. This argument is optional and “false” unless stated otherwise.</param>
        /// <param name="populateEtdRoot">Callback receiving the HierarchyResponse.</param>
        void GetHierarchy(string path, int depth, bool includeBetInput, Action<HierarchyResponse> populateEtdRoot);
    }
}
