namespace Cylaza.Sysatro.CAS.Domain
{
    /// <summary>
    /// The visit lock of one consultation row, as UpdateVisitCompletion writes it.
    /// </summary>
    public class OPBillDto
    {
        public string opc_visitcompletion { get; set; }
        public string OPC_MACHINE { get; set; }
        public string OPC_OSUSER { get; set; }
        public string CLOSED_US_CODE { get; set; }
        public string opn_orasid { get; set; }
        public string opn_oraSERIAL { get; set; }
        public string DO_CODE { get; set; }
        public string VSC_SLNOUNIQ { get; set; }
        public string Cur_Machine { get; set; }
        public string Vsc_Websessionid { get; set; }
    }
}
