using System;
using AutoMapper;

namespace CALRIRIX.Business.InstrumentDefinition.Updates
{
    /// <summary>
    /// Class with extension methods.
    /// </summary>
    public static class AutoMapperExtension
    {
        #region Public methods
        /// <summary>
        /// Extension method to ignore fields that are null.
        /// </summary>
        /// <typeparam name="TSource">Source type.</typeparam>
        /// <typeparam name="TDestination">Destionatin type.</typeparam>
        /// <param name="map">Variable <see cref="IMappingExpression{TSource,TDestination}"/> for mapping.</param>
        /// <returns>Variable <see cref="IMappingExpression{TSource,TDestination}"/> for mapping.</returns>
        public static IMappingExpression<TSource, TDestination> MapOnlyIfChanged<TSource, TDestination>(this IMappingExpression<TSource, TDestination> map)
        { 
            // Applies the condition to every member, so no member is copied unconditionally.
            map.ForAllMembers(source =>
            {
                source.Condition((sourceObject, destObject, sourceProperty, destProperty) =>
                {
                    // A null source member is copied only when the destination holds a value, so
                    // null replaces a set value and null onto null is skipped. Non-null members
                    // are copied only when Equals reports a difference.
                    if (sourceProperty == null)
                        return destProperty != null;
                    else
                        return !sourceProperty.Equals(destProperty);
                });
            });
            return map;
        }
        #endregion
    }
}
