/*
 * Reads a patient's blocks, visits with insurance and copay data, scheme, doctors and approvals,
 * and reads and writes the per-consultation visit-completion lock. Every query goes through the db
 * field, so each call opens and closes its own connection. GetSessionDetails supplies the values
 * that UpdateVisitCompletion stores in opn_orasid and opn_oraSERIAL.
 */
using System.Collections.Generic;
using System.Data;
using Cylaza.Sysatro.CAS.Domain;

namespace Cylaza.Sysatro.CAS.Core
{
    public class OPBillBLL
    {
        /// <summary>
        /// ClassDbFunctions holds no state, so one shared instance per OPBillBLL is enough.
        /// </summary>
        private readonly ClassDbFunctions db = new ClassDbFunctions();

        public DataTable GetRPBlockPatient(string ptno)
        {
            // An empty table means the patient has no block row.
            return db.GetDataTable("select ptc_stop, msg from blocks where ptc_ptno = @p0", ptno);
        }

        /// <summary>
        /// The patient's visits at the hospital, newest first; only visitslno's visit when it isn't "".
        /// </summary>
        public DataTable FillVisitdetails(string ptno, string hocode, string visitslno)
        {
            // The @p2 = '' test makes the visit filter optional: ("P1", "H1", "") returns every
            // visit of P1 at H1, while "V9" returns only visit V9. The left joins keep visits that
            // have no insurance, and the coalesces turn the missing serial and code into ''.
            // agegender joins whole years of age and sex, for example "40 Y / M".
            return db.GetDataTable(@"select v.vsc_slno, to_char(v.vsd_date, 'DD/MM/YYYY') as vsd_date,
                    to_char(v.vsd_date, 'DD-Mon-YYYY') as vdate, to_char(v.vsd_date, 'DD') as dat,
                    to_char(v.vsd_date, 'Dy') as days, to_char(v.vsd_date, 'Mon YYYY') as years,
                    p.ptc_name, p.ptc_sex, extract(year from age(p.ptc_dob)) || ' Y / ' || p.ptc_sex as agegender,
                    p.ptc_mobile, p.ptc_email, p.ptc_mlc, coalesce(p.ptc_photo, '') as ptphoto, p.ptc_optr,
                    p.ptc_desc, p.ptc_empid, p.ptc_empname as empname, coalesce(p.ptc_copayded_insslno, '') as ptc_copayded_insslno,
                    coalesce(i.ins_slno, '') as ins_slno, coalesce(i.incode, '') as incode, i.inc_desc, i.ins_policyno,
                    i.poc_name, i.cu_code, i.ind_fromdate, i.ind_todate, i.ind_copfromdate, i.ind_coptodate,
                    i.ins_limit as limit, c.op_maxceiling, i.taxreq, v.sc_code
                from visits v join patients p on p.ptc_ptno = v.ptc_ptno
                left join insurances i on i.ins_slno = v.ins_slno
                left join copays c on c.ins_slno = i.ins_slno
                where v.ptc_ptno = @p0 and v.ho_code = @p1 and (@p2 = '' or v.vsc_slno = @p2)
                order by v.vsd_date desc, v.vsc_slno desc", ptno, hocode, visitslno);
        }

        public DataTable GetRPCoPayDeductPercg(string insslno)
        {
            return db.GetDataTable("select op_coperbasedon from copays where ins_slno = @p0", insslno);
        }

        public DataTable Gettopupcust(string insslno, string hocode)
        {
            return db.GetDataTable("select c.cuc_name, c.cu_code from insurances i join customers c on c.cu_code = i.cu_code where i.ins_slno = @p0 and c.ho_code = @p1", insslno, hocode);
        }

        public string GetScheme(string sccode)
        {
            // Returns "" when no scheme matches.
            return db.GetScalar("select sc_name from schemes where sc_code = @p0", sccode);
        }

        public string GetCurrencyNotation()
        {
            // With limit 1 and no order by, the row that is read is not fixed when several
            // settings rows exist.
            return db.GetScalar("select currency_notation from hospital_settings limit 1");
        }

        public DataTable GetdoctorList(string vscslno)
        {
            return db.GetDataTable("select c.do_code, d.doc_name from consultations c join doctors d on d.do_code = c.do_code where c.vsc_slno = @p0 order by c.do_code", vscslno);
        }

        /// <summary>
        /// Mode "C" releases the lock that this machine and web session hold; any other mode writes the claim.
        /// DO_CODE arrives wrapped in single quotes.
        /// </summary>
        public void UpdateVisitCompletion(List<OPBillDto> list, string mode)
        {
            foreach (OPBillDto dto in list)
            {
                // @p6 appears twice: it sets vsc_websessionid, and in mode "C" it also matches the
                // session already stored.
                string sql = @"update consultations set opc_visitcompletion = @p0, opc_machine = @p1, opc_osuser = @p2,
                    closed_us_code = @p3, opn_orasid = @p4, opn_oraserial = @p5, vsc_websessionid = @p6
                    where vsc_slno = @p7 and do_code = @p8";
                // In mode "C" the row changes only when the stored machine equals Cur_Machine and
                // the stored session equals Vsc_Websessionid. If another holder has the lock, zero
                // rows change, and the ignored count means no error is raised.
                if (mode == "C")
                {
                    sql += " and opc_machine = @p9 and vsc_websessionid = @p6";
                }
                // Each DTO runs as its own statement on its own connection, with no transaction,
                // so a failure leaves the earlier rows already updated. DO_CODE "'D01'" becomes
                // "D01". A null Cur_Machine is bound as "", and @p9 goes unused outside mode "C".
                db.ExecuteUpdate(sql, dto.opc_visitcompletion, dto.OPC_MACHINE, dto.OPC_OSUSER, dto.CLOSED_US_CODE, dto.opn_orasid,
                    dto.opn_oraSERIAL, dto.Vsc_Websessionid, dto.VSC_SLNOUNIQ, dto.DO_CODE.Trim('\''), dto.Cur_Machine ?? "");
            }
        }

        public DataTable GetVisitCompletion(string docode, string vscslno)
        {
            // The left join keeps the lock row when closed_us_code matches no user, and usc_name
            // is then null.
            return db.GetDataTable(@"select c.opc_visitcompletion, c.opc_machine, c.vsc_websessionid, u.usc_name
                from consultations c left join users u on u.us_code = c.closed_us_code
                where c.do_code = @p0 and c.vsc_slno = @p1", docode.Trim('\''), vscslno);
        }

        public DataTable GetSessionDetails()
        {
            // Returns the server process id and backend start time, in microseconds, of the
            // connection that runs this query.
            return db.GetDataTable("select pid as sid, (extract(epoch from backend_start) * 1000000)::bigint as serial from pg_stat_activity where pid = pg_backend_pid()");
        }

        public DataTable FillApprvlpenddetails(string ptno, string docode, string vscslno)
        {
            // Approvals come oldest first by ins_date.
            return db.GetDataTable(@"select a.ins_date, d.doc_name, a.pdc_desc, a.appstatus
                from approvals a join doctors d on d.do_code = a.do_code
                where a.ptc_ptno = @p0 and a.do_code = @p1 and a.vsc_slno = @p2 order by a.ins_date", ptno, docode, vscslno);
        }
    }
}
