namespace Cylaza.Sysatro.CAS.Core
{
    public class PatientBLL
    {
        /// <summary>
        /// The patient number as it is stored: trimmed, upper case.
        /// </summary>
        public string PatientNumberConvert(string ptno)
        {
            return ptno.Trim().ToUpperInvariant();
        }
    }
}
