using System;

namespace CALRIRIX.Business.Annotations
{
    /// <summary>
    /// Flags, so values combine bitwise; Default is Access, Assign and
    /// InstantiatedWithFixedConstructorSignature together, which is 1 | 2 | 4 = 7.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary> Only entity marked with attribute considered used. </summary>
        Access = 1,
        /// <summary> Indicates implicit assignment to a member. </summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary> Indicates implicit instantiation of a type. </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered used implicitly when marked with an implicit-use attribute.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself (1); WithMembers is Itself | Members, which is 3.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary> Members of entity marked with attribute are considered used. </summary>
        Members = 2,
        WithMembers = Itself | Members,
    }
}
