/*
 * Declares four annotation attributes; only BaseTypeRequiredAttribute stores data, and it marks
 * itself as requiring an Attribute base type.
 */
using System;

namespace CALRIRIX.Business.Annotations
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Wraps the single given type in a one-element array, so BaseTypes holds exactly one entry
        /// after construction.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType) => this.BaseTypes = new Type[1]
        {
      baseType
        };

        [NotNull]
        public Type[] BaseTypes { get; private set; }
    }

    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        {
        }

        /// <summary>
        /// The comment argument is accepted but not stored.
        /// </summary>
        public PublicAPIAttribute([NotNull] string comment)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute { }
}
