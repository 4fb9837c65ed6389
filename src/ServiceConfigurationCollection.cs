/*
 * Typed collection of ServiceElement entries for the services configuration section, keyed by each
 * element's name. It exposes the protected ConfigurationElementCollection operations as public
 * add, remove, lookup and indexer members, and it tells the configuration system to create
 * ServiceElement instances while reading the file.
 */
using System;
using System.Configuration;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    [ConfigurationCollection(typeof(ServiceElement))]
    public class ServiceConfigurationCollection : ConfigurationElementCollection
    {
        public void Add(ServiceElement element)
        {
            BaseAdd(element);
        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ServiceElement();
        }

        /// <summary>
        /// The key is the element's Name, so lookups and removals by string match the name
        /// attribute in the file.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return ((ServiceElement)element).Key;
        }

        public int IndexOf(ServiceElement element)
        {
            return BaseIndexOf(element);
        }

        public void Remove(ServiceElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            BaseRemove(element.Key);
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        /// <summary>
        /// Assigning through the name indexer removes any existing entry with that key. The new
        /// element is then added under its own Name, which need not match the indexer argument.
        /// </summary>
        public new ServiceElement this[string name]
        {
            get { return (ServiceElement)BaseGet(name); }
            set
            {
                if (BaseGet(name) != null)
                {
                    BaseRemove(name);
                }

                BaseAdd(value);
            }
        }

        /// <summary>
        /// Assigning by position removes the element at that index first, then inserts the new one
        /// at the same index, so the order is kept.
        /// </summary>
        public ServiceElement this[int index]
        {
            get { return (ServiceElement)BaseGet(index); }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }
    }
}
#endregion
