using CALRIRIX.Protobuf.Models;
using RestSharp;
using System;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.GetHierarchyProjection
{
    /// <summary>
    /// Hierarchy projection lookup. Here limit caps the number of children at each level, whereas
    /// depth in IRestHierarchy caps how deep the tree goes. Despite the shared method names, the
    /// two contracts return different result types.
    /// </summary>
    public interface IRestHierarchyProjection
    {
        /// <returns>Returns a new object which is populated instantiated as a RestHierachyProjection(1) object created.</returns>
        IRestHierarchyProjection FactoryMethod();
        /// <summary>
        /// Asynchronous method utilised to Retrieve Hierarchy Projection and populate an object of type <![CDATA[<T>]]>, containing the Asynchronous method to GetHierarchyProjection
        /// This method uses the HierarchyProjection End Point (1) to Retrieve Hierarchy Projection 
        /// </summary>
        /// <param name="path"> The path for which we request the instrument information (i.e l2/a/b/c/g/d/f/g/h)- a mandatory argument.</param>
        /// <param name="limit">Maximum number of children (for each level) that should be in the tree (default=10)- a mandatory argument.</param>
        /// <param name="token">Cancellation token utilized e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <returns>Returns a Task<![CDATA[HierarchyProjections]]> of the proto HierarchyProjection message to handle callback.</returns>
        Task<HierarchyProjections> GetHierarchyAsync(string path, int limit, System.Threading.CancellationToken token);

        /// <summary>
        /// Synchronous method utilised to Retrieve Hierarchy Project and populate an object of type <![CDATA[<T>]]>, containing the Synchronous method to GetHierarchyProjection
        /// This method uses the HierarchyProjection End Point (1) to Retrieve Hierarchy Projection 
        /// </summary>
        /// <param name="path">The path for which we request the instrument information (i.e l2/a/b/c/g/d/f/g/h)- a mandatory argument.</param>
        /// <param name="limit">Maximum number of children (for each level) that should be in the tree (default=10)- a mandatory argument.</param>
        /// <returns>Returns a HierarchyProjections of the proto HierarchyProjection message to handle callback.</returns>
        HierarchyProjections GetHierarchy(string path, int limit);

        /// <summary>
        /// Synchronous method utilised to Retrieve Hierarchy Projection and populate an object of type <![CDATA[<T>]]>, containing the Synchronous method to GetHierarchyProjection and passes callback as a parameter to the GetHierarhcy method.
        /// This method uses the HierarchyProjection End Point (1) to Retrieve Hierarchy Projection 
        /// </summary>
        /// <param name="path">The path for which we request the instrument information (i.e l2/a/b/c/g/d/f/g/h)- a mandatory argument.</param>
        /// <param name="limit">Maximum number of children (for each level) that should be in the tree (default=10)- a mandatory argument.</param>
        /// <param name="getHierarchyCallback">Callback receiving the HierarchyProjectionResponse.</param>
        void GetHierarchy(string path, int limit, Action<HierarchyProjectionResponse> getHierarchyCallback);
    }
}
