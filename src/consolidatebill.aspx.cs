/*
 * Serves the consolidated outpatient bill page through a static page method. Given a patient
 * number, a hospital code and optionally a visit, it returns a string dictionary that the client
 * script reads to fill the bill header. GetPatient stops early on a death or block record.
 * Otherwise it loads the patient's visits, checks the insurance and copay date ranges, and fills
 * patient, insurer, scheme and top-up customer values from either the first visit row or the row
 * matching the requested visit. It also returns HTML fragments for the visit-date strip, the
 * doctor checkboxes built by BindDoctor and a table of pending approvals. Along the way it writes
 * a per-visit completion claim tied to the client address and web session, and reports another
 * user's claim instead when one is held elsewhere with completion "Y".
 */
#region  NameSpaces

using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Data.SqlClient;
using System.Globalization;
using System.Web.Services;
using System.Reflection;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Cylaza.Sysatro.CAS.Domain;
using Cylaza.Sysatro.CAS.Core;

#endregion
public partial class OP_ConsolidateBill : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// ASP.NET exposes this static page method to client script and serializes the returned
    /// dictionary as JSON. Each key that a branch reads must be present in paramData when that
    /// branch is reached, because the indexer throws on a missing key. Keys are added with Add, so
    /// each reply key can be written only once per call.
    /// </summary>
    [WebMethod]
    public static Dictionary<string, string> GetPatient(Dictionary<string, string> paramData)
    {
        // obj_opbill is the one data access object used for every visit, block, claim and approval
        // query below.
        OPBillBLL obj_opbill = new OPBillBLL();
        PatientBLL objPatientBLL = new PatientBLL();
        DataTable dtBlock = new DataTable();
        DataTable dt1 = new DataTable();
        DataTable dt_visdisc = new DataTable();
        StringBuilder sb_Visit = new StringBuilder();
        StringBuilder sb_PendApproval = new StringBuilder();
        ClassDbFunctions obj_ClassDbFunc = new ClassDbFunctions();
        Dictionary<string, string> diclist = new Dictionary<string, string>();
        List<OPBillDto> objarr = new List<OPBillDto>();
        List<OPBillDto> objClosearr = new List<OPBillDto>();
        // _visCompletion and _visMesg stay empty unless another machine or session holds the
        // visit's completion record; only then are they filled from that holder's row.
        string _visCompletion = "";
        string _visMesg = "";
        GenFunction GenFunc = new GenFunction();
        DataRow dr;
        DataTable dt_bill = new DataTable();
        string strbasedon = null;
        string strvisitbasedon = null;
        SettingsBLL _BLLhospital = new SettingsBLL();
        HospitalSettingsDto hospitalSettingsDto = new HospitalSettingsDto();
        // These are parsed bounds of the insurance period and the copay policy period.
        // ConvertToDate fills them through ref, and they are then compared against today's date.
        DateTime dtfinincolfrom = new DateTime();
        DateTime dtfinincoltodate = new DateTime();
        DateTime dtPolfrom = new DateTime();
        DateTime dtPolTo = new DateTime();
        // dtFrom and dtTo hold the dates of two neighbouring visit rows while the day gap between
        // them is measured.
        DateTime dtFrom = new DateTime();
        DateTime dtTo = new DateTime();
        RegistrationBLL objRegBLL = new RegistrationBLL();
        #region For Currency
        string strNotation;
        #endregion
        #region for TopUp customers
        // The top-up customer values start empty and are sent empty unless the copay insurer
        // lookup below finds a customer.
        string strtopupcust = "";
        string strtopupcustcode = "";
        string strtopupinsslno = "";
        #endregion
        // Settings and visitslno are read before the try block. A failure here, including a
        // missing "visitslno" key, therefore reaches the caller instead of being logged and
        // answered with null.
        hospitalSettingsDto = _BLLhospital.GetHospitalSettings();
        String visitslno = paramData["visitslno"];
        try
        {
            #region For Block Patient
            // Every later query uses the converted number pd, not the raw "ptno" text.
            string pd = objPatientBLL.PatientNumberConvert(paramData["ptno"]);
            string strDeath = "0";
            // Any result other than "0" ends the call with ptno "0" and a message, before the
            // block check or any visit is loaded.
            string sqlDeath = objRegBLL.CheckDeathOfPatient(pd, 24);
            if (sqlDeath != strDeath)
            {
                diclist.Add("ptno", "0");
                diclist.Add("PMsg", "Patient already declared dead.");
                return diclist;
            }
            dtBlock = obj_opbill.GetRPBlockPatient(pd);
            // A block row with Ptc_Stop "Y" rejects the patient with "Patient Blocked." plus the
            // stored message. Any other value only passes the message through as PMsg, so the
            // client can warn without stopping. With no block row, PMsg is empty.
            if (dtBlock.Rows.Count > 0)
            {
                if (dtBlock.Rows[0]["Ptc_Stop"].ToString() == "Y")
                {
                    diclist.Add("ptno", "0");
                    diclist.Add("PMsg", "Patient Blocked. " + (dtBlock.Rows[0]["msg"].ToString()));
                    return diclist;
                }
                else
                {
                    diclist.Add("PMsg", dtBlock.Rows[0]["msg"].ToString());
                }
            }
            else
            {
                diclist.Add("PMsg", "");
            }
            #endregion
            #region Getting Patient Details In Patien In indent Out
            // Any admission status other than "N", including an empty one, is reported as IP "Y".
            string PAdm = new RegistrationBLL().CheckPatientAdmittedStatus(pd);
            if (PAdm != "N")
            {
                diclist.Add("IP", "Y");
            }
            else
            {
                diclist.Add("IP", "N");
            }
            #endregion
            // dt_bill holds one row per visit. Patient, insurer and policy values are read from
            // row 0 (or from the selected visit's row), while every row feeds the visit-date
            // strip.
            dt_bill = obj_opbill.FillVisitdetails(pd, paramData["hocode"], "");
            if (dt_bill.Rows.Count > 0)
            {
                // The validity check runs only for patients with an insurance code, so an
                // uninsured patient's reply carries no "INVALID" key.
                if (dt_bill.Rows[0]["INCODE"].ToString().Trim().Length > 0)
                {
                    #region State fin/Incol dates Invalid check
                    // The insurance dates go through a dd/MM/yyyy string and back, so only the
                    // date part takes part in the comparisons against today.
                    string strincoldate = Conversions.ToDate(dt_bill.Rows[0]["IND_FROMDATE"]).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    string strincoldatetodate = Conversions.ToDate(dt_bill.Rows[0]["IND_TODATE"]).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    GenFunc.ConvertToDate(strincoldate, ref dtfinincolfrom, "dd/MM/yyyy");
                    GenFunc.ConvertToDate(strincoldatetodate, ref dtfinincoltodate, "dd/MM/yyyy");
                    // An empty copay date is replaced by the current time, so a missing copay
                    // bound passes the today checks below.
                    string strPolfrom = Conversions.ToDate(dt_bill.Rows[0]["IND_COPFROMDATE"].ToString() == "" ? (object)DateTime.Now : dt_bill.Rows[0]["IND_COPFROMDATE"]).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    string strPolTo = Conversions.ToDate(dt_bill.Rows[0]["IND_COPTODATE"].ToString() == "" ? (object)DateTime.Now : dt_bill.Rows[0]["IND_COPTODATE"]).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    GenFunc.ConvertToDate((strPolfrom != "" ? strPolfrom : System.DateTime.Now.Date.ToString()), ref dtPolfrom, "dd/MM/yyyy");
                    GenFunc.ConvertToDate((strPolTo != "" ? strPolTo : System.DateTime.Now.Date.ToString()), ref dtPolTo, "dd/MM/yyyy");
                    // INVALID is "False" when the insurance period is reversed, ended before today
                    // or starts after today. It is also "False" when a copay insurer is set and
                    // its policy period fails the same tests; otherwise it is "True". For example,
                    // a period from the 10th to the 5th of a month gives "False".
                    if (dtfinincolfrom > dtfinincoltodate || dtfinincoltodate < System.DateTime.Now.Date || dtfinincolfrom > System.DateTime.Now.Date || (dt_bill.Rows[0]["PTC_COPAYDED_INSSLNO"].ToString().Trim().Length > 0 && (dtPolfrom > dtPolTo || dtPolTo < System.DateTime.Now.Date || dtPolfrom > System.DateTime.Now.Date)))
                    {
                        diclist.Add("INVALID", "False");
                    }
                    else
                    {
                        diclist.Add("INVALID", "True");
                    }
                    #endregion

                }
                // With an empty visitslno, the patient's first visit row supplies the values and
                // row 0 is the active date in the strip. The else branch instead filters to the
                // requested visit.
                if (paramData["visitslno"] == "")
                {
                    diclist.Add("ptno", pd);
                    // The photo URL joins the configured web image path with the stored file name;
                    // a patient without a photo gets a placeholder image path.
                    if (dt_bill.Rows[0]["PtPhoto"].ToString() != "")
                    {
                        diclist.Add("photo", hospitalSettingsDto.WebImagePath + "/PatientPhoto/" + dt_bill.Rows[0]["PtPhoto"].ToString());
                    }
                    else
                    {
                        diclist.Add("photo", "../img/nophoto.png");
                    }
                    diclist.Add("name", dt_bill.Rows[0]["PTC_NAME"].ToString());
                    diclist.Add("gender", dt_bill.Rows[0]["PTC_SEX"].ToString());
                    diclist.Add("age", dt_bill.Rows[0]["AgeGender"].ToString());
                    diclist.Add("insurname", dt_bill.Rows[0]["INC_DESC"].ToString());
                    diclist.Add("insslno", dt_bill.Rows[0]["INS_SLNO"].ToString());
                    diclist.Add("mobile", dt_bill.Rows[0]["PTC_MOBILE"].ToString());
                    diclist.Add("email", dt_bill.Rows[0]["PTC_EMAIL"].ToString());
                    diclist.Add("mlc", dt_bill.Rows[0]["ptc_mlc"].ToString());

                    // Without an insurance serial, the basis defaults to "A". With one, it comes
                    // from the first copay row, or stays null when the copay lookup returns no
                    // row.
                    if (dt_bill.Rows[0]["INS_SLNO"].ToString() != "")
                    {
                        DataTable dtcopay = obj_opbill.GetRPCoPayDeductPercg(dt_bill.Rows[0]["INS_SLNO"].ToString());
                        if (dtcopay.Rows.Count > 0)
                        {
                            strbasedon = dtcopay.Rows[0]["Op_Coperbasedon"].ToString();
                        }
                        diclist.Add("basedon", strbasedon);
                    }
                    else
                    {
                        diclist.Add("basedon", "A");
                    }
                    // The top-up customer name, code and serial are set only when a copay
                    // insurance serial exists and the customer lookup for this hospital returns a
                    // row.
                    if (dt_bill.Rows[0]["PTC_COPAYDED_INSSLNO"].ToString() != "")
                    {
                        DataTable dtdata = obj_opbill.Gettopupcust(dt_bill.Rows[0]["PTC_COPAYDED_INSSLNO"].ToString(), paramData["hocode"]);
                        if (dtdata.Rows.Count > 0)
                        {
                            strtopupcust = dtdata.Rows[0]["CUC_NAME"].ToString();
                            strtopupcustcode = dtdata.Rows[0]["CU_CODE"].ToString();
                            strtopupinsslno = dt_bill.Rows[0]["PTC_COPAYDED_INSSLNO"].ToString();
                        }
                    }
                    diclist.Add("policname", dt_bill.Rows[0]["POC_NAME"].ToString());
                    diclist.Add("cucode", dt_bill.Rows[0]["CU_CODE"].ToString());
                    diclist.Add("policno", dt_bill.Rows[0]["INS_POLICYNO"].ToString());

                    diclist.Add("pattype", dt_bill.Rows[0]["PTC_DESC"].ToString());
                    diclist.Add("schmname", obj_opbill.GetScheme(dt_bill.Rows[0]["SC_CODE"].ToString()));
                    diclist.Add("sccode", dt_bill.Rows[0]["SC_CODE"].ToString());
                    diclist.Add("vd", dt_bill.Rows[0]["vdate"].ToString());
                    diclist.Add("hidvd", dt_bill.Rows[0]["Vsd_Date"].ToString());
                    diclist.Add("vscslno", dt_bill.Rows[0]["VSC_SLNO"].ToString());
                    diclist.Add("ptcoptr", dt_bill.Rows[0]["PTC_OPTR"].ToString());
                    diclist.Add("incode", dt_bill.Rows[0]["INCODE"].ToString());
                    #region For Currency
                    strNotation = obj_opbill.GetCurrencyNotation();

                    diclist.Add("curnot", strNotation);
                    #endregion
                    diclist.Add("crlimit", dt_bill.Rows[0]["Limit"].ToString());
                    diclist.Add("topupcust", strtopupcust);
                    diclist.Add("topupcustcode", strtopupcustcode);
                    diclist.Add("topupinsslno", strtopupinsslno);
                    // An empty ceiling is sent as "0" so the client always receives a number here.
                    diclist.Add("orgcopayment", (dt_bill.Rows[0]["OP_MAXCEILING"].ToString() == "" ? "0" : dt_bill.Rows[0]["OP_MAXCEILING"].ToString()));
                    diclist.Add("Taxreq", dt_bill.Rows[0]["Taxreq"].ToString());
                    diclist.Add("Empid", dt_bill.Rows[0]["Ptc_Empid"].ToString());
                    diclist.Add("Empname", dt_bill.Rows[0]["Empname"].ToString());
                    #region Bind Visit Dates
                    // The strip opens with a VD link and a content div. Each visit then adds a
                    // block holding hidden inputs for its serial and date plus spans built from
                    // the dat, days and years columns.
                    sb_Visit.AppendLine("<div id='VDLink' title='Visit Dates'> VD</div><div id='divcontent' >");
                    for (int i = 0; i <= dt_bill.Rows.Count - 1; i++)
                    {
                        // With a single visit there is no neighbour to compare, so "lastvscslno"
                        // is set empty on the only pass.
                        if (dt_bill.Rows.Count == 1)
                        {
                            diclist.Add("lastvscslno", "");
                        }
                        // Rows without a visit serial are skipped and get no block in the strip.
                        if (!Information.IsDBNull(dt_bill.Rows[i]["VSC_SLNO"]))
                        {
                            // Row 0 is the active visit. Its block carries VDateActive and, unlike
                            // the later blocks, no data-visitno attribute.
                            if (i == 0)
                            {
                                sb_Visit.AppendLine(" <div class='VDateDiv VDateActive'>  <input type='hidden' value ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' id ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' /><input type='hidden' value ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' id ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' /><span class='DateCss'>");
                                sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["dat"].ToString()) + "</span><span class='DayCss'>");
                                sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["days"].ToString()) + "</span> <span class='YearCss'>" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["years"].ToString()) + "</span> </div>");
                            }
                            else
                            {
                                // DateDiff counts the days from row i's date to row i-1's date, so
                                // a result of 1 means the preceding row falls exactly one day
                                // later. For example, row 0 on the 15th and row 1 on the 14th give
                                // 1, and row 1's serial is sent as "lastvscslno"; a two-day gap
                                // sends an empty value.
                                GenFunc.ConvertToDate(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"]), ref dtFrom, "dd/MM/yyyy");
                                GenFunc.ConvertToDate(Convert.ToString(dt_bill.Rows[i - 1]["VSD_DATE"]), ref dtTo, "dd/MM/yyyy");
                                long daydiff = DateAndTime.DateDiff(DateInterval.Day, dtFrom, dtTo, Microsoft.VisualBasic.FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1);
                                // Only the second row decides "lastvscslno". Later rows still get
                                // a strip block, but their day gap is not used.
                                if (i == 1 && visitslno == "")
                                {
                                    if (daydiff == 1)
                                    {
                                        diclist.Add("lastvscslno", dt_bill.Rows[i]["VSC_SLNO"].ToString());
                                    }
                                    else
                                    {
                                        diclist.Add("lastvscslno", "");
                                    }
                                }
                                else if (i == (dt_bill.Rows.Count - 1) && visitslno != "")
                                {
                                    diclist.Add("lastvscslno", "");
                                }
                                // Non-active blocks carry data-visitno with the encoded serial,
                                // which lets the client tell which visit was picked.
                                sb_Visit.AppendLine(" <div class='VDateDiv' data-visitno='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' >  <input type='hidden' value ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' id ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' /><input type='hidden' value ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' id ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' /><span class='DateCss'>");
                                sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["dat"].ToString()) + "</span><span class='DayCss'>");
                                sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["days"].ToString()) + "</span> <span class='YearCss'>" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["years"].ToString()) + "</span> </div>");
                            }
                        }
                    }
                    sb_Visit.AppendLine("</div>");

                    diclist.Add("Vdlist", sb_Visit.ToString());
                    #endregion
                    #region Bind Doctor
                    string seldoctors = "";
                    // Information.IsNothing screens only a null value; the "SelDoctors" key itself
                    // must be present.
                    if (!Information.IsNothing(paramData["SelDoctors"]))
                    {
                        seldoctors = paramData["SelDoctors"];
                    }
                    // The doctor checkboxes come from the visit in row 0. The requested docode and
                    // the comma list of already chosen doctors are ticked.
                    if (!Information.IsNothing(paramData["docode"]))
                    {
                        diclist.Add("doclist", BindDoctor(dt_bill.Rows[0]["VSC_SLNO"].ToString(), pd, paramData["docode"], seldoctors).ToString());
                    }
                    else
                    {
                        diclist.Add("doclist", BindDoctor(dt_bill.Rows[0]["VSC_SLNO"].ToString(), pd, "", seldoctors).ToString());
                    }
                    #endregion
                    #region To check Completion Status and machine

                    DataTable dt_Vis = new DataTable();
                    DataTable dt_DocCodes = new DataTable();
                    DataTable dt_Mach = new DataTable();
                    // Claim check: the visit's distinct doctor codes are gathered, and only the
                    // first one, wrapped in single quotes, keys the completion record.
                    dt_Vis = obj_opbill.GetdoctorList(dt_bill.Rows[0]["VSC_SLNO"].ToString());
                    if (dt_Vis.Rows.Count > 0)
                    {
                        dt_DocCodes = new DataView(dt_Vis).ToTable(true, "do_code");

                        // The first update, in mode "C", sends completion "N" with empty machine,
                        // user, SID and serial fields, together with this client's address and web
                        // session id. The current holder is read back only after it.
                        OPBillDto objOPBill = new OPBillDto();
                        objOPBill.opc_visitcompletion = "N";
                        objOPBill.OPC_MACHINE = "";
                        objOPBill.OPC_OSUSER = "";
                        objOPBill.CLOSED_US_CODE = "";
                        objOPBill.opn_orasid = "";
                        objOPBill.opn_oraSERIAL = "";
                        objOPBill.DO_CODE = "'" + dt_DocCodes.Rows[0]["do_code"].ToString() + "'";
                        objOPBill.VSC_SLNOUNIQ = dt_bill.Rows[0]["VSC_SLNO"].ToString();
                        objOPBill.Cur_Machine = GenFunc.GetClientIPAddress();
                        // The web session id together with the client address identifies who holds
                        // the visit, so two tabs in different sessions on one machine count as
                        // different holders.
                        objOPBill.Vsc_Websessionid = HttpContext.Current.Session.SessionID;
                        objarr.Add(objOPBill);
                        obj_opbill.UpdateVisitCompletion(objarr, "C");

                        // The visit counts as held elsewhere only when a completion row exists,
                        // its machine is non-empty, and either its machine differs from this
                        // client's address or its web session differs from this one. A reload from
                        // the same session on the same machine is therefore not blocked.
                        dt_Mach = obj_opbill.GetVisitCompletion("'" + dt_DocCodes.Rows[0]["do_code"].ToString() + "'", dt_bill.Rows[0]["VSC_SLNO"].ToString());
                        if (dt_Mach.Rows.Count > 0 && (dt_Mach.Rows[0]["OPC_MACHINE"].ToString() != GenFunc.GetClientIPAddress() || dt_Mach.Rows[0]["Vsc_Websessionid"].ToString() != HttpContext.Current.Session.SessionID) && dt_Mach.Rows[0]["OPC_MACHINE"].ToString() != "")
                        {
                            _visCompletion = dt_Mach.Rows[0]["OPC_VISITCOMPLETION"].ToString();
                            _visMesg = "Cannot generate.User " + dt_Mach.Rows[0]["USC_NAME"].ToString() + " started preparation of OP Consolidate bill." + "Machine : " + dt_Mach.Rows[0]["OPC_MACHINE"].ToString();
                        }
                        // A holder elsewhere with completion "Y" blocks the caller with a message
                        // naming that user and machine, and no claim is written. In every other
                        // case, this caller takes the claim.
                        if (_visCompletion == "Y")
                        {
                            diclist.Add("msg", _visMesg);
                            diclist.Add("OPC_VISITCOMPLETION", "Y");
                        }
                        else
                        {
                            diclist.Add("msg", "");
                            diclist.Add("OPC_VISITCOMPLETION", "N");
                            // The claim records completion "Y", this client's address, the server
                            // process account from Environment.UserName, and the logged-in user
                            // code from session, for the same quoted doctor code and visit,
                            // written in mode "". Session["UserCode"] must be set; otherwise
                            // ToString throws and the whole call answers null.
                            DataTable dt_sess = obj_opbill.GetSessionDetails();
                            var objOPBillUpd = new OPBillDto();
                            objOPBillUpd.opc_visitcompletion = "Y";
                            objOPBillUpd.OPC_MACHINE = GenFunc.GetClientIPAddress();
                            objOPBillUpd.OPC_OSUSER = Environment.UserName;
                            objOPBillUpd.CLOSED_US_CODE = HttpContext.Current.Session["UserCode"].ToString();
                            // GetSessionDetails must return at least one row. The SID and serial are
                            // read from row 0.
                            objOPBillUpd.opn_orasid = dt_sess.Rows[0]["SID"].ToString();
                            objOPBillUpd.opn_oraSERIAL = dt_sess.Rows[0]["SERIAL"].ToString();
                            objOPBillUpd.DO_CODE = "'" + dt_DocCodes.Rows[0]["do_code"].ToString() + "'";
                            objOPBillUpd.VSC_SLNOUNIQ = dt_bill.Rows[0]["VSC_SLNO"].ToString();
                            objOPBillUpd.Vsc_Websessionid = HttpContext.Current.Session.SessionID;
                            objClosearr.Add(objOPBillUpd);
                            obj_opbill.UpdateVisitCompletion(objClosearr, "");
                        }
                        // Pending approvals are fetched for the same first doctor code, unquoted
                        // here, and rendered as a five-column table with a close button.
                        dt1 = obj_opbill.FillApprvlpenddetails(pd, dt_DocCodes.Rows[0]["do_code"].ToString(), dt_bill.Rows[0]["VSC_SLNO"].ToString());
                        sb_PendApproval.AppendLine("<div id='Closedivaprvl' style='cursor:pointer; float:right; color:black'><img src='../img/closeBtn.gif' alt='Close' /></div>  <table id='grdapprvlpend' border='0' cellspacing='0' cellpadding='4' class='CommonTable dataTable'  style = 'margin-left: 0px; width:100%;'><thead>");
                        sb_PendApproval.AppendLine("<tr role='row'> <th class='TAL W2'>Sl#</th><th class='TAL'>Date</th><th class='TAL'>Doctor</th><th class='TAL'>Procedure</th><th class='TAL'>Status</th>");
                        sb_PendApproval.AppendLine("</tr></thead><tbody> ");
                        if (dt1.Rows.Count > 0)
                        {
                            for (int i = 0; i <= dt1.Rows.Count - 1; i++)
                            {
                                // The serial column simply counts from 1 in the order the approval
                                // rows are returned.
                                sb_PendApproval.AppendLine("<tr><td class='TAL W2' style='max-width:30px'>" + (i + 1) + "</td>");
                                // The approval date is formatted as dd/MM/yyyy with a 12-hour
                                // time, and every cell value is HTML-encoded before insertion.
                                sb_PendApproval.AppendLine("<td class='TAL' style='max-width:40px'>" + HttpUtility.HtmlEncode(GenFunc.GetDateString(Conversions.ToDate(dt1.Rows[i]["INS_DATE"]), "dd/MM/yyyy hh:mm:ss tt")) + "</td>");
                                sb_PendApproval.AppendLine("<td class='TAL' style='white-space: pre-wrap; max-width:30px' title='Dr." + HttpUtility.HtmlEncode(dt1.Rows[i]["DOC_NAME"].ToString()) + "'>Dr." + HttpUtility.HtmlEncode(dt1.Rows[i]["DOC_NAME"].ToString()) + "</td>");
                                sb_PendApproval.AppendLine("<td class='TAL' style='max-width:30px' title='" + HttpUtility.HtmlEncode(dt1.Rows[i]["PDC_DESC"].ToString()) + "'>" + HttpUtility.HtmlEncode(dt1.Rows[i]["PDC_DESC"].ToString()) + "</td>");
                                sb_PendApproval.AppendLine("<td class='TAL'  style='white-space: pre-wrap; max-width:30px'>" + HttpUtility.HtmlEncode(dt1.Rows[i]["appstatus"].ToString()) + "</td></tr>");
                            }
                            // successpend tells the client whether any approval rows exist; the
                            // table, with its "List not Found" row when empty, is sent either way.
                            diclist.Add("successpend", "True");
                        }
                        else
                        {
                            sb_PendApproval.AppendLine("<tr><td class='TAL W2' colspan='7'>List not Found</td></tr>");
                            diclist.Add("successpend", "False");
                        }
                        sb_PendApproval.AppendLine("</tbody></table> ");
                        diclist.Add("pendlist", sb_PendApproval.ToString());
                    }
                    #endregion
                }
                else
                {
                    // Clone copies only the columns, so dt_visdisc starts empty and then receives
                    // copies of the rows whose serial equals the requested visit.
                    dt_visdisc = dt_bill.Clone();
                    #region for load Member
                    // Single quotes are doubled so the serial stays a literal inside the DataTable
                    // filter expression; a null serial filters on an empty string.
                    DataRow[] rows = dt_bill.Select("[VSC_SLNO]='" + (paramData["visitslno"] ?? "").Replace("'", "''") + "'");
                    for (int i = 0; i < rows.Length; i++)
                    {
                        dr = dt_visdisc.NewRow();
                        dr.ItemArray = rows[i].ItemArray;
                        dt_visdisc.Rows.Add(dr);
                    }
                    #endregion
                    // No matching row means the requested visit is not among this patient's
                    // visits. The reply is then ptno "0" with a message, and the call stops there.
                    if (dt_visdisc.Rows.Count > 0)
                    {
                        sb_Visit.AppendLine("<div id='VDLink' title='Visit Dates'> VD</div><div id='divcontent' >");
                        // As in the first branch, a lone visit gets an empty "lastvscslno" before
                        // the loop.
                        if (dt_bill.Rows.Count == 1)
                        {
                            diclist.Add("lastvscslno", "");
                        }
                        for (int i = 0; i <= dt_bill.Rows.Count - 1; i++)
                        {
                            if (!Information.IsDBNull(dt_bill.Rows[i]["VSC_SLNO"]))
                            {
                                // When called from "PLIST", row 1's day gap to row 0 decides
                                // "lastvscslno" exactly as in the first branch. From any other
                                // caller, a non-null second row sets it empty.
                                if (paramData["callfrom"] == "PLIST")
                                {
                                    if (i > 0)
                                    {
                                        GenFunc.ConvertToDate(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"]), ref dtFrom, "dd/MM/yyyy");
                                        GenFunc.ConvertToDate(Convert.ToString(dt_bill.Rows[i - 1]["VSD_DATE"]), ref dtTo, "dd/MM/yyyy");
                                        long daydiff = DateAndTime.DateDiff(DateInterval.Day, dtFrom, dtTo, Microsoft.VisualBasic.FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1);
                                        if (i == 1)
                                        {
                                            if (daydiff == 1)
                                            {
                                                diclist.Add("lastvscslno", dt_bill.Rows[i]["VSC_SLNO"].ToString());
                                            }
                                            else
                                            {
                                                diclist.Add("lastvscslno", "");
                                            }
                                        }
                                    }
                                }
                                else if (i == 1)
                                {
                                    diclist.Add("lastvscslno", "");
                                }
                                // The block for the requested visit gets VDateActive, so the
                                // highlighted date follows the selection rather than row 0.
                                if (dt_bill.Rows[i]["VSC_SLNO"].ToString() == paramData["visitslno"])
                                {
                                    sb_Visit.AppendLine(" <div class='VDateDiv VDateActive' data-visitno='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' >  <input type='hidden' value ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' id ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' /><input type='hidden' value ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' id ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' /><span class='DateCss'>");
                                    sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["dat"].ToString()) + "</span><span class='DayCss'>");
                                    sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["days"].ToString()) + "</span> <span class='YearCss'>" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["years"].ToString()) + "</span> </div>");
                                }
                                else
                                {
                                    sb_Visit.AppendLine(" <div class='VDateDiv' data-visitno='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' >  <input type='hidden' value ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' id ='" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["VSC_SLNO"].ToString()) + "' /><input type='hidden' value ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' id ='" + HttpUtility.HtmlEncode(Convert.ToString(dt_bill.Rows[i]["VSD_DATE"])) + "' /><span class='DateCss'>");
                                    sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["dat"].ToString()) + "</span><span class='DayCss'>");
                                    sb_Visit.AppendLine(HttpUtility.HtmlEncode(dt_bill.Rows[i]["days"].ToString()) + "</span> <span class='YearCss'>" + HttpUtility.HtmlEncode(dt_bill.Rows[i]["years"].ToString()) + "</span> </div>");
                                }
                            }
                        }
                        sb_Visit.AppendLine("</div>");
                        diclist.Add("Vdlist", sb_Visit.ToString());
                    }
                    else
                    {
                        diclist.Add("ptno", "0");
                        diclist.Add("msg", "No Visit for this patient");
                        return diclist;
                    }
                    // The photo is taken from row 0 of all visits, while the patient values below
                    // come from the selected visit's row.
                    if (dt_bill.Rows[0]["PtPhoto"].ToString() != "")
                    {
                        diclist.Add("photo", hospitalSettingsDto.WebImagePath + "/PatientPhoto/" + dt_bill.Rows[0]["PtPhoto"].ToString());
                    }
                    else
                    {
                        diclist.Add("photo", "../img/nophoto.png");
                    }
                    if (dt_visdisc.Rows[0]["PTC_COPAYDED_INSSLNO"].ToString() != "")
                    {
                        DataTable dtdata = obj_opbill.Gettopupcust(dt_visdisc.Rows[0]["PTC_COPAYDED_INSSLNO"].ToString(), paramData["hocode"]);
                        if (dtdata.Rows.Count > 0)
                        {
                            strtopupcust = dtdata.Rows[0]["CUC_NAME"].ToString();
                            strtopupcustcode = dtdata.Rows[0]["CU_CODE"].ToString();
                            strtopupinsslno = dt_visdisc.Rows[0]["PTC_COPAYDED_INSSLNO"].ToString();
                        }
                    }
                    // These keys mirror the first branch but read from dt_visdisc row 0, which is
                    // the requested visit.
                    diclist.Add("ptno", pd);
                    diclist.Add("name", dt_visdisc.Rows[0]["PTC_NAME"].ToString());
                    diclist.Add("gender", dt_visdisc.Rows[0]["PTC_SEX"].ToString());
                    diclist.Add("age", dt_visdisc.Rows[0]["AgeGender"].ToString());
                    diclist.Add("ptcoptr", dt_visdisc.Rows[0]["PTC_OPTR"].ToString());
                    diclist.Add("insurname", dt_visdisc.Rows[0]["INC_DESC"].ToString());
                    diclist.Add("insslno", dt_visdisc.Rows[0]["INS_SLNO"].ToString());
                    diclist.Add("mobile", dt_visdisc.Rows[0]["PTC_MOBILE"].ToString());
                    diclist.Add("email", dt_visdisc.Rows[0]["PTC_EMAIL"].ToString());
                    diclist.Add("mlc", dt_visdisc.Rows[0]["ptc_mlc"].ToString());
                    // The basis falls back the same way: "A" without an insurance serial, and null
                    // when the copay lookup finds no row.
                    if (dt_visdisc.Rows[0]["INS_SLNO"].ToString() != "")
                    {
                        DataTable dtcopay = obj_opbill.GetRPCoPayDeductPercg(dt_visdisc.Rows[0]["INS_SLNO"].ToString());
                        if (dtcopay.Rows.Count > 0)
                        {
                            strvisitbasedon = dtcopay.Rows[0]["Op_Coperbasedon"].ToString();
                        }
                        diclist.Add("basedon", strvisitbasedon);
                    }
                    else
                    {
                        diclist.Add("basedon", "A");
                    }
                    diclist.Add("policname", dt_visdisc.Rows[0]["POC_NAME"].ToString());
                    diclist.Add("cucode", dt_visdisc.Rows[0]["CU_CODE"].ToString());
                    diclist.Add("policno", dt_visdisc.Rows[0]["INS_POLICYNO"].ToString());

                    diclist.Add("pattype", dt_visdisc.Rows[0]["PTC_DESC"].ToString());
                    diclist.Add("schmname", obj_opbill.GetScheme(dt_visdisc.Rows[0]["SC_CODE"].ToString()));
                    diclist.Add("sccode", dt_visdisc.Rows[0]["SC_CODE"].ToString());
                    diclist.Add("vd", dt_visdisc.Rows[0]["vdate"].ToString());
                    diclist.Add("hidvd", dt_visdisc.Rows[0]["Vsd_Date"].ToString());
                    diclist.Add("vscslno", dt_visdisc.Rows[0]["VSC_SLNO"].ToString());
                    diclist.Add("incode", dt_visdisc.Rows[0]["INCODE"].ToString());
                    strNotation = obj_opbill.GetCurrencyNotation();

                    diclist.Add("curnot", strNotation);

                    diclist.Add("crlimit", dt_visdisc.Rows[0]["Limit"].ToString());
                    diclist.Add("topupcust", strtopupcust);
                    diclist.Add("topupcustcode", strtopupcustcode);
                    diclist.Add("topupinsslno", strtopupinsslno);
                    diclist.Add("orgcopayment", (dt_visdisc.Rows[0]["OP_MAXCEILING"].ToString() == "" ? "0" : dt_visdisc.Rows[0]["OP_MAXCEILING"].ToString()));
                    diclist.Add("Taxreq", dt_visdisc.Rows[0]["Taxreq"].ToString());
                    diclist.Add("Empid", dt_visdisc.Rows[0]["Ptc_Empid"].ToString());
                    diclist.Add("Empname", dt_visdisc.Rows[0]["Empname"].ToString());
                    #region Bind Doctor
                    string seldoctors = "";
                    if (!Information.IsNothing(paramData["SelDoctors"]))
                    {
                        seldoctors = paramData["SelDoctors"];
                    }
                    if (!Information.IsNothing(paramData["docode"]))
                    {
                        diclist.Add("doclist", BindDoctor(dt_visdisc.Rows[0]["VSC_SLNO"].ToString(), pd, paramData["docode"], seldoctors).ToString());
                    }
                    else
                    {
                        diclist.Add("doclist", BindDoctor(dt_visdisc.Rows[0]["VSC_SLNO"].ToString(), pd, "", seldoctors).ToString());
                    }
                    #endregion
                    #region To check Completion Status and machine
                    DataTable dt_Vis = new DataTable();
                    DataTable dt_DocCodes = new DataTable();
                    DataTable dt_Mach = new DataTable();
                    // The same claim check as in the first branch runs against the selected visit,
                    // so choosing another visit claims that visit's completion record.
                    dt_Vis = obj_opbill.GetdoctorList(dt_visdisc.Rows[0]["VSC_SLNO"].ToString());
                    if (dt_Vis.Rows.Count > 0)
                    {
                        dt_DocCodes = new DataView(dt_Vis).ToTable(true, "do_code");

                        OPBillDto objOPBill = new OPBillDto();
                        objOPBill.opc_visitcompletion = "N";
                        objOPBill.OPC_MACHINE = "";
                        objOPBill.OPC_OSUSER = "";
                        objOPBill.CLOSED_US_CODE = "";
                        objOPBill.opn_orasid = "";
                        objOPBill.opn_oraSERIAL = "";
                        objOPBill.DO_CODE = "'" + dt_DocCodes.Rows[0]["do_code"].ToString() + "'";
                        objOPBill.VSC_SLNOUNIQ = dt_visdisc.Rows[0]["VSC_SLNO"].ToString();
                        objOPBill.Cur_Machine = GenFunc.GetClientIPAddress();
                        objOPBill.Vsc_Websessionid = HttpContext.Current.Session.SessionID;
                        objarr.Add(objOPBill);
                        obj_opbill.UpdateVisitCompletion(objarr, "C");

                        dt_Mach = obj_opbill.GetVisitCompletion("'" + dt_DocCodes.Rows[0]["do_code"].ToString() + "'", dt_visdisc.Rows[0]["VSC_SLNO"].ToString());
                        if (dt_Mach.Rows.Count > 0 && (dt_Mach.Rows[0]["OPC_MACHINE"].ToString() != GenFunc.GetClientIPAddress() || dt_Mach.Rows[0]["Vsc_Websessionid"].ToString() != HttpContext.Current.Session.SessionID) && dt_Mach.Rows[0]["OPC_MACHINE"].ToString() != "")
                        {
                            _visCompletion = dt_Mach.Rows[0]["OPC_VISITCOMPLETION"].ToString();
                            _visMesg = "Cannot generate.User " + dt_Mach.Rows[0]["USC_NAME"].ToString() + " started preparation of OP Consolidate bill." + "Machine : " + dt_Mach.Rows[0]["OPC_MACHINE"].ToString();
                        }
                        if (_visCompletion == "Y")
                        {
                            diclist.Add("msg", _visMesg);
                            diclist.Add("OPC_VISITCOMPLETION", "Y");
                        }
                        else
                        {
                            diclist.Add("msg", "");
                            diclist.Add("OPC_VISITCOMPLETION", "N");
                            DataTable dt_sess = obj_opbill.GetSessionDetails();
                            var objOPBillUpd = new OPBillDto();
                            objOPBillUpd.opc_visitcompletion = "Y";
                            objOPBillUpd.OPC_MACHINE = GenFunc.GetClientIPAddress();
                            objOPBillUpd.OPC_OSUSER = Environment.UserName;
                            objOPBillUpd.CLOSED_US_CODE = HttpContext.Current.Session["UserCode"].ToString();
                            objOPBillUpd.opn_orasid = dt_sess.Rows[0]["SID"].ToString();
                            objOPBillUpd.opn_oraSERIAL = dt_sess.Rows[0]["SERIAL"].ToString();
                            objOPBillUpd.DO_CODE = "'" + dt_DocCodes.Rows[0]["do_code"].ToString() + "'";
                            objOPBillUpd.VSC_SLNOUNIQ = dt_visdisc.Rows[0]["VSC_SLNO"].ToString();
                            objOPBillUpd.Vsc_Websessionid = HttpContext.Current.Session.SessionID;
                            objClosearr.Add(objOPBillUpd);
                            obj_opbill.UpdateVisitCompletion(objClosearr, "");
                        }
                        dt1 = obj_opbill.FillApprvlpenddetails(pd, dt_DocCodes.Rows[0]["do_code"].ToString(), dt_visdisc.Rows[0]["VSC_SLNO"].ToString());
                        sb_PendApproval.AppendLine("<div id='Closedivaprvl' style='cursor:pointer; float:right; color:black'>Close</div>  <table id='grdapprvlpend' border='0' cellspacing='0' cellpadding='4' class='CommonTable dataTable'  style = 'margin-left: 0px; width:100%;'><thead>");
                        sb_PendApproval.AppendLine("<tr role='row'> <th class='TAL W2'>Sl#</th><th class='TAL'>Date</th><th class='TAL'>Doctor</th><th class='TAL'>Procedure</th><th class='TAL'>Status</th>");
                        sb_PendApproval.AppendLine("</tr></thead><tbody> ");
                        if (dt1.Rows.Count > 0)
                        {
                            for (int i = 0; i <= dt1.Rows.Count - 1; i++)
                            {
                                sb_PendApproval.AppendLine("<tr><td class='TAL W2' style='max-width:30px'>" + (i + 1) + "</td>");
                                // Here the approval date is shown through the value's default
                                // ToString, which follows the server culture.
                                sb_PendApproval.AppendLine("<td class='TAL' style='max-width:40px'>" + HttpUtility.HtmlEncode(dt1.Rows[i]["INS_DATE"].ToString()) + "</td>");
                                sb_PendApproval.AppendLine("<td class='TAL' style='white-space: pre-wrap; max-width:30px' title='Dr." + HttpUtility.HtmlEncode(dt1.Rows[i]["DOC_NAME"].ToString()) + "'>Dr." + HttpUtility.HtmlEncode(dt1.Rows[i]["DOC_NAME"].ToString()) + "</td>");
                                sb_PendApproval.AppendLine("<td class='TAL' style='max-width:30px' title='" + HttpUtility.HtmlEncode(dt1.Rows[i]["PDC_DESC"].ToString()) + "'>" + HttpUtility.HtmlEncode(dt1.Rows[i]["PDC_DESC"].ToString()) + "</td>");
                                sb_PendApproval.AppendLine("<td class='TAL'  style='white-space: pre-wrap; max-width:30px'>" + HttpUtility.HtmlEncode(dt1.Rows[i]["appstatus"].ToString()) + "</td></tr>");
                            }
                            diclist.Add("successpend", "True");
                        }
                        else
                        {
                            sb_PendApproval.AppendLine("<tr><td class='TAL W2' colspan='7'>List not Found</td></tr>");
                            diclist.Add("successpend", "False");
                        }
                        sb_PendApproval.AppendLine("</tbody></table> ");
                        diclist.Add("pendlist", sb_PendApproval.ToString());
                    }
                    #endregion
                }

            }
            else
            {
                // With no visit rows at all, the reply is ptno "0" and a message; none of the
                // patient, strip, doctor or claim keys are sent.
                diclist.Add("ptno", "0");
                diclist.Add("msg", "No Visit for this patient");
            }
            return diclist;
        }
        catch (Exception ex)
        {
            // Any exception inside the try, such as a missing key, a missing session value or an
            // empty session details table, is logged with the method name and request URL. The
            // client then gets null instead of a partial dictionary.
            GenFunc.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
            return null;
        }
    }

    /// <summary>
    /// The visit's doctors as HTML, one checkbox per distinct doctor whose value is the doctor's
    /// code, ticked when the code is docode or one of the comma-separated seldoctors.
    /// </summary>
    public static StringBuilder BindDoctor(string vscslno, string ptno, string docode, string seldoctors)
    {
        StringBuilder sb_Doctor = new StringBuilder();
        // ToTable(true, ...) keeps one row per distinct code and name pair, so a doctor listed
        // several times on the visit appears once.
        DataTable dt_Doc = new DataView(new OPBillBLL().GetdoctorList(vscslno)).ToTable(true, "do_code", "doc_name");
        // seldoctors must not be null. An empty string splits into a single empty entry, which
        // matches only a doctor with an empty code.
        List<string> lstSelected = new List<string>(seldoctors.Split(','));
        for (int i = 0; i <= dt_Doc.Rows.Count - 1; i++)
        {
            string strCode = dt_Doc.Rows[i]["do_code"].ToString();
            // Example: seldoctors "D1,D3" and docode "D2" tick D1, D2 and D3 but not D4. Matching
            // is exact, so a space after a comma keeps that code from matching.
            string strChecked = (strCode == docode || lstSelected.Contains(strCode)) ? " checked='checked'" : "";
            sb_Doctor.AppendLine("<label class='DocDiv'><input type='checkbox' class='DocChk' value='" + HttpUtility.HtmlEncode(strCode) + "'" + strChecked + " />" + HttpUtility.HtmlEncode(dt_Doc.Rows[i]["doc_name"].ToString()) + "</label>");
        }
        return sb_Doctor;
    }
}
