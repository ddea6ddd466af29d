/*
 * Holds the web image path that SettingsBLL.GetHospitalSettings fills.
 */
namespace Cylaza.Sysatro.CAS.Domain
{
    public class HospitalSettingsDto
    {
        public string WebImagePath { get; set; }
    }
}
