/*
 * Carries one named setting value and a flag marking it cancelled.
 */
namespace Lannera.Afx.Services
{
    public class Setting
    {
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public bool IsCancelled { get; set; }
    }
}
