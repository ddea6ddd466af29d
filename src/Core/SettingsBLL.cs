/*
 * Reads web_image_path from the first hospital_settings row into a new HospitalSettingsDto, whose
 * WebImagePath stays null when the table is empty.
 */
using System.Data;
using Cylaza.Sysatro.CAS.Domain;

namespace Cylaza.Sysatro.CAS.Core
{
    public class SettingsBLL
    {
        public HospitalSettingsDto GetHospitalSettings()
        {
            HospitalSettingsDto dto = new HospitalSettingsDto();
            DataTable dt = new ClassDbFunctions().GetDataTable("select web_image_path from hospital_settings limit 1");
            if (dt.Rows.Count > 0)
            {
                // A NULL column becomes "" through DBNull.ToString.
                dto.WebImagePath = dt.Rows[0]["web_image_path"].ToString();
            }
            return dto;
        }
    }
}
