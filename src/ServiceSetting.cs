/*
 * Entity for one key/value setting row that belongs to a service; Service.Settings turns these
 * rows into a dictionary.
 */
namespace Lannera.Afx.Services
{
    public class ServiceSetting
    {
        public int ServiceSettingID { get; set; }
        public int ServiceID { get; set; }

        public string SettingKey { get; set; }
        public string SettingValue { get; set; }

        public virtual Service Service { get; set; }
    }
}
