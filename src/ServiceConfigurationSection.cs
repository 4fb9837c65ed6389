/*
 * Configuration section whose only property is the default collection of service entries, so the
 * entries sit directly under the section element. GetSection reads the section registered as
 * "services". Although it is an instance method, it ignores this instance and returns the copy
 * loaded by ConfigurationManager, or null when that section is missing or of another type.
 */
using System.Configuration;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public sealed class ServiceConfigurationSection : ConfigurationSection
    {
        public ServiceConfigurationSection GetSection()
        {
            return ConfigurationManager.GetSection("services") as ServiceConfigurationSection;
        }

        public ServiceConfigurationCollection GetServices()
        {
            return GetSection().Services;
        }

        private readonly ConfigurationProperty _services = new ConfigurationProperty(null,
                typeof(ServiceConfigurationCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);

        private readonly ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        /// <summary>
        /// Properties returns this collection, so the unnamed default-collection property is the
        /// only thing the section reads.
        /// </summary>
        public ServiceConfigurationSection()
        {
            _properties.Add(_services);
        }

        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ServiceConfigurationCollection Services
        {
            get { return (ServiceConfigurationCollection)base[_services]; }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
    }
}
#endregion
