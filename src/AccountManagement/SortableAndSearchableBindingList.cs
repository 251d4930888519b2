/*
 * Extends BindingList with in-place sorting by any property descriptor and with a search for the
 * first item whose property equals a key, so bound controls can sort and search the list directly.
 * Sorting goes through the nested comparer, which reads each item's property value and orders the
 * items ascending or descending. The sort flag, property and direction are kept in fields that the
 * overridden Core properties report back. Searching by name resolves the descriptor first and then
 * scans the items in order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace CALRIRIX.Business.AccountManagement
{
    public class SortableAndSearchableBindingList<T> : BindingList<T>
    {
        #region Member variables

        private bool _isSorted;
        private PropertyDescriptor _sortProperty;
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;

        #endregion

        #region Construction
        public SortableAndSearchableBindingList()
        {
        }

        public SortableAndSearchableBindingList(IList<T> list) : base(list)
        {
        }
        #endregion

        #region Sorting
        protected override PropertyDescriptor SortPropertyCore
        {
            get { return _sortProperty; }
        }
        protected override ListSortDirection SortDirectionCore
        {
            get { return _sortDirection; }
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        /// <summary>
        /// Sorting works only when the underlying Items is a List&lt;T&gt;, which the parameterless
        /// constructor provides; a list built over an array or another IList&lt;T&gt; stays
        /// unsorted and IsSorted becomes false, as it does for a null property.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            var itemsList = Items as List<T>;
            if (itemsList != null && property != null)
            {
                var comparer = new PropertyComparer<T>(property, direction);
                // List-changed events are switched off during the sort, so the reorder raises no
                // event per moved item; ResetBindings then raises a single reset so bound controls
                // redraw once.
                RaiseListChangedEvents = false;
                itemsList.Sort(comparer);
                RaiseListChangedEvents = true;
                _sortDirection = direction;
                _sortProperty = property;
                _isSorted = true;
                ResetBindings();
            }
            else
            {
                _isSorted = false;
            }
        }

        protected override bool IsSortedCore
        {
            get { return _isSorted; }
        }

        /// <summary>
        /// Only clears the flag; the items keep their last sorted order.
        /// </summary>
        protected override void RemoveSortCore()
        {
            _isSorted = false;
        }

        /// <summary>
        /// Returns the index of the first item whose property value equals the key, or -1.
        /// </summary>
        protected override int FindCore(PropertyDescriptor propertyDescriptor, object key)
        {
            // Reflection finds the property by the descriptor's name, and each value is matched
            // with Equals, so the key must have the same type: a key of long 5 does not match an
            // int property holding 5. A null key returns -1 without scanning.
            PropertyInfo property = typeof(T).GetProperty(propertyDescriptor.Name);
            if (key != null)
            {
                for (int i = 0; i < Count; i++)
                {
                    T item = this.Items[i];
                    object value = property.GetValue(item, null);
                    if (value != null && value.Equals(key))
                        return i;
                }
            }
            return -1;
        }
        #endregion

        #region Searching
        /// <summary>
        /// The name lookup ignores case, so "accountid" finds AccountId; an unknown name returns -1
        /// rather than throwing.
        /// </summary>
        public int Find(string property, object key)
        {
            PropertyDescriptorCollection collection = TypeDescriptor.GetProperties(typeof(T));
            PropertyDescriptor pDesc = collection.Find(property, true);
            if (pDesc == null)
                return -1;
            else
                return FindCore(pDesc, key);
        }
        protected override bool SupportsSearchingCore
        {
            get { return true; }
        }
        #endregion

        #region Property Comparer (helper class)
        private class PropertyComparer<TK> : IComparer<TK>
        {
            private readonly PropertyDescriptor _property;
            private readonly ListSortDirection _direction;

            public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
            {
                _property = property;
                _direction = direction;
            }
            //implementation of IComparer<t>
            public int Compare(TK xVal, TK yVal)
            {
                //Get property values
                object xValue = GetPropertyValue(xVal, _property);
                object yValue = GetPropertyValue(yVal, _property);
                if (_direction == ListSortDirection.Ascending)
                {
                    return CompareAscending(xValue, yValue);
                }
                return CompareDescending(xValue, yValue);
            }
            public bool Equals(TK xVal, TK yVal)
            {
                return xVal.Equals(yVal);
            }
            public int GetHashCode(TK obj)
            {
                return obj.GetHashCode();
            }

            #region IComparer<T> Members
            private static int CompareAscending(object xValue, object yValue)
            {
                // IComparable values compare directly; otherwise equal values give 0 and unequal
                // ones are ordered by their string form. Null values sort first.
                if (xValue == null)
                    return yValue == null ? 0 : -1;
                if (yValue == null)
                    return 1;
                int result = xValue is IComparable ? ((IComparable)xValue).CompareTo(yValue) : xValue.Equals(yValue) ? 0 : String.CompareOrdinal(xValue.ToString(), yValue.ToString());
                return result;
            }

            /// <summary>
            /// Negates the ascending result, so values "b", null, "a" sort as "b", "a", null: nulls
            /// move to the end and equal values still compare as 0.
            /// </summary>
            private static int CompareDescending(object xValue, object yValue)
            {
                return CompareAscending(xValue, yValue) * -1;
            }

            private static object GetPropertyValue(TK value, PropertyDescriptor property)
            {
                return property.GetValue(value);
            }
            #endregion
        }
        #endregion
    }
}
