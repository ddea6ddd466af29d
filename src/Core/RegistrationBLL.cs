namespace Cylaza.Sysatro.CAS.Core
{
    public class RegistrationBLL
    {
        /// <summary>
        /// "0" when the patient has no death record, else the number of records.
        /// </summary>
        public string CheckDeathOfPatient(string ptno, int formId)
        {
            return new ClassDbFunctions().GetScalar("select count(*) from deaths where ptc_ptno = @p0", ptno);
        }

        /// <summary>
        /// "Y" while the patient has an admission without a discharge date, else "N".
        /// </summary>
        public string CheckPatientAdmittedStatus(string ptno)
        {
            return new ClassDbFunctions().GetScalar("select case when exists (select 1 from admissions where ptc_ptno = @p0 and dis_date is null) then 'Y' else 'N' end", ptno);
        }
    }
}
