/*
 * Maps IDs to static methods and creates objects by invoking the method registered for an ID, with
 * registering and creating both holding the same lock. Subclasses must register with AddEntry
 * first, since an unknown ID yields null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Generic Class Factory.
    /// </summary>
    public abstract class GenericClassFactory<IDType>
    {
        private readonly Dictionary<IDType, MethodInfo> _Dictionary = new Dictionary<IDType, MethodInfo>();
        private readonly object _syncRoot = new object();

        protected GenericClassFactory()
        {
        }

        private IDictionary<IDType, MethodInfo> FactoryMap
        {
            get
            {
                return _Dictionary;
            }
        }

        protected object internalCreateInstance(IDType idType, object[] obj)
        {
            lock (_syncRoot)
            {
                foreach (KeyValuePair<IDType, MethodInfo> kp in FactoryMap)
                {
                    if (kp.Key.Equals(idType))
                    {
                        // The null target requires a static method, and wrapping obj in a new
                        // array passes it as one object[] argument instead of spreading its items.
                        return kp.Value.Invoke(null, new object[] { obj });

                    }
                }
            }
            return null;
        }

        protected void AddEntry(IDType type, MethodInfo info)
        {
            lock (_syncRoot)
            {
                if (_Dictionary.ContainsKey(type))
                {
                    // Registering an ID again replaces the earlier method.
                    _Dictionary[type] = info;
                }
                else
                {
                    _Dictionary.Add(type, info);
                }
            }
        }
    }
}
