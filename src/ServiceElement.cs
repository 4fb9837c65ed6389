/*
 * One service entry in the services configuration section, holding its unique name, the settings
 * section to read, the polling frequency, the poll time and the type to run. The properties are
 * declared in code and returned from Properties, so the configuration system reads the element's
 * attributes through this collection.
 */
using System;
using System.Configuration;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public sealed class ServiceElement : ConfigurationElement
    {
        private ConfigurationPropertyCollection _properties;
        private readonly ConfigurationProperty _type;
        private readonly ConfigurationProperty _pollFrequency;
        private readonly ConfigurationProperty _pollTime;
        private readonly ConfigurationProperty _sectionName;
        private readonly ConfigurationProperty _name;

        public ServiceElement()
        {
            // Because Properties returns the collection built here, these definitions control how
            // the element is read, not the attributes on the properties below. Their defaults are
            // null, and only name is the key. Changes to names, defaults or required flags
            // therefore belong here.
            _name = new ConfigurationProperty("name", typeof(string), null, ConfigurationPropertyOptions.IsKey);
            _sectionName = new ConfigurationProperty("sectionName", typeof(string), null, ConfigurationPropertyOptions.None);
            _pollFrequency = new ConfigurationProperty("pollFrequency", typeof(PollFrequencyEnum), null, ConfigurationPropertyOptions.IsRequired);
            _pollTime = new ConfigurationProperty("pollTime", typeof(TimeSpan), null, ConfigurationPropertyOptions.IsRequired);
            _type = new ConfigurationProperty("type", typeof(string), null, ConfigurationPropertyOptions.IsRequired);

            _properties = new ConfigurationPropertyCollection();
            _properties.Add(_name);
            _properties.Add(_sectionName);
            _properties.Add(_pollFrequency);
            _properties.Add(_pollTime);
            _properties.Add(_type);
        }

        /// <summary>
        /// Name is set only when the value differs from the name property's default, which is null,
        /// so passing null leaves Name unset.
        /// </summary>
        public ServiceElement(string name) : this()
        {
            if (name != (string)_name.DefaultValue)
            {
                Name = name;
            }
        }

        /// <summary>
        /// ServiceConfigurationCollection uses this as the element key for lookups and removals.
        /// </summary>
        internal string Key { get { return Name; } }

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this[_name]; }
            set { this[_name] = value; }
        }

        [ConfigurationProperty("sectionName", DefaultValue = "", IsRequired = false)]
        public string SectionName
        {
            get { return (string)this[_sectionName]; }
            set { this[_sectionName] = value; }
        }

        [ConfigurationProperty("pollFrequency", DefaultValue = PollFrequencyEnum.Minutes, IsRequired = true)]
        public PollFrequencyEnum PollFrequency
        {
            get { return (PollFrequencyEnum)this[_pollFrequency]; }
            set { this[_pollFrequency] = value; }
        }

        [ConfigurationProperty("pollTime", DefaultValue = "02:00", IsRequired = true)]
        [TimeSpanValidator(MinValueString = "00:00:00", MaxValueString = "365.23:59:59", ExcludeRange = false)]
        public TimeSpan PollTime
        {
            // ServiceSchedule uses only parts of this span. The day part sets the weekday or the
            // day of the month, hours and minutes set the time, and Seconds and Minutes
            // frequencies use just their own field. For example, 3.06:15 on a weekly service means
            // Wednesday at 06:15.
            get { return (TimeSpan)this[_pollTime]; }
            set { this[_pollTime] = value; }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return (string)this[_type]; }
            set { this[_type] = value; }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _properties; }
        }
    }
}
#endregion
