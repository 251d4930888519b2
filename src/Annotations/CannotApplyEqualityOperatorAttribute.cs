/*
 * Declares a member-less marker attribute for classes, structs and interfaces.
 */
using System;

namespace CALRIRIX.Business.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }
}
