/*
 * Deployment environment values; Production is the default (zero) value.
 */
namespace CALRIRIX.Business
{
    using System;

    using CALRIRIX.GeneralFunctionLibrary;

    /// <summary>
    /// Environment
    /// </summary>
    public enum L2Environment
    {
        Production,
        UAT,
        Dev,
        Demo,
        Test
    }
}
