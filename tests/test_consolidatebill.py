"""HTTP tests of the consolidated OP bill page against the site that scripts/start.sh serves."""
import http.cookiejar
import json
import os
import subprocess
import unittest
import urllib.parse
import urllib.request

SITE = os.environ.get("SITE", "http://127.0.0.1:8080")
HERE = os.path.dirname(os.path.abspath(__file__))


def sql(*args):
    return subprocess.run(["psql", "-qtA", "-h", "127.0.0.1", "-U", "opbill", "opbill"] + list(args),
                          env=dict(os.environ, PGPASSWORD="opbill"), check=True, capture_output=True, text=True).stdout


def session(user=None):
    opener = urllib.request.build_opener(urllib.request.HTTPCookieProcessor(http.cookiejar.CookieJar()))
    if user:
        opener.open(SITE + "/stubs/signin.aspx", urllib.parse.urlencode({"UserCode": user, "HoCode": "H1"}).encode())
    return opener


def get_patient(opener, ptno, visitslno="", callfrom=""):
    body = {"paramData": {"ptno": ptno, "hocode": "H1", "visitslno": visitslno, "callfrom": callfrom, "SelDoctors": "", "docode": ""}}
    request = urllib.request.Request(SITE + "/src/consolidatebill.aspx/GetPatient", json.dumps(body).encode(),
                                     {"Content-Type": "application/json; charset=utf-8"})
    return json.load(opener.open(request))["d"]


class ConsolidateBillTest(unittest.TestCase):
    @classmethod
    def setUpClass(cls):
        sql("-f", os.path.join(HERE, "fixtures.sql"))
        # One signed-in user for every test but the lock's: another session would find the visits held.
        cls.user = session("U1")

    def test_latest_visit_loads_for_the_bill(self):
        d = get_patient(self.user, " p1 ")
        self.assertEqual(("P1", "Ravi Kumar", "V12", "Star Health", "Staff Scheme", "INR"),
                         (d["ptno"], d["name"], d["vscslno"], d["insurname"], d["schmname"], d["curnot"]))
        self.assertIn("VDateDiv VDateActive'>  <input type='hidden' value ='V12'", d["Vdlist"])
        self.assertIn("data-visitno='V11'", d["Vdlist"])
        self.assertIn("value='D1' />Mehta", d["doclist"])
        self.assertIn("value='D2' />Rao", d["doclist"])
        self.assertIn("MRI Brain", d["pendlist"])
        self.assertEqual(("", "N", "True", "V11"), (d["msg"], d["OPC_VISITCOMPLETION"], d["successpend"], d["lastvscslno"]))
        self.assertEqual("http://img.test/PatientPhoto/p1.jpg", d["photo"])
        self.assertEqual("Y|U1|127.0.0.1|t", sql("-c", "select opc_visitcompletion, closed_us_code, opc_machine, opn_oraserial not in ('', opn_orasid) from consultations where vsc_slno = 'V12' and do_code = 'D1'").strip())

    def test_page_carries_the_fields_that_the_script_fills(self):
        page = self.user.open(SITE + "/src/consolidatebill.aspx").read().decode()
        for element in ('id="txtptno"', 'id="hocode" value="H1"', 'id="name"', 'id="Vdlist"', 'id="doclist"', 'id="pendlist"', 'id="vscslno"'):
            self.assertIn(element, page)

    def test_chosen_visit_and_previous_day_rule(self):
        d = get_patient(self.user, "P1", "V11", "PLIST")
        self.assertEqual(("V11", "General Scheme", "V11"), (d["vscslno"], d["schmname"], d["lastvscslno"]))
        self.assertIn("VDateDiv VDateActive' data-visitno='V11'", d["Vdlist"])
        self.assertIn("VDateDiv' data-visitno='V12'", d["Vdlist"])
        self.assertIn("Mehta", d["doclist"])
        self.assertNotIn("Rao", d["doclist"])
        self.assertEqual("False", d["successpend"])
        self.assertEqual("t", sql("-c", "select opn_oraserial not in ('', opn_orasid) from consultations where vsc_slno = 'V11'").strip())
        self.assertEqual("", get_patient(self.user, "P1", "V11", "OTHER")["lastvscslno"])
        # P2's visits are three days apart.
        self.assertEqual("", get_patient(self.user, "P2", "V21", "PLIST")["lastvscslno"])
        self.assertEqual("", get_patient(self.user, "P2")["lastvscslno"])

    def test_refusals(self):
        self.assertEqual({"ptno": "0", "PMsg": "Patient already declared dead."}, get_patient(self.user, "P3"))
        self.assertEqual({"ptno": "0", "PMsg": "Patient Blocked. Unpaid dues"}, get_patient(self.user, "P4"))
        warned = get_patient(self.user, "P5")
        self.assertEqual(("P5", "Check ID"), (warned["ptno"], warned["PMsg"]))
        for ptno, visitslno in (("P6", ""), ("P1", "V21"), ("", "")):
            d = get_patient(self.user, ptno, visitslno)
            self.assertEqual(("0", "No Visit for this patient"), (d["ptno"], d["msg"]), ptno + visitslno)

    def test_insurance_validity_and_inpatient_flags(self):
        p1, p2 = get_patient(self.user, "P1"), get_patient(self.user, "P2")
        self.assertEqual(("True", "P", "N"), (p1["INVALID"], p1["basedon"], p1["IP"]))
        self.assertNotIn("INVALID", p2)
        self.assertEqual(("A", "Y", "../img/nophoto.png"), (p2["basedon"], p2["IP"], p2["photo"]))
        self.assertEqual("False", get_patient(self.user, "P7")["INVALID"])
        p8 = get_patient(self.user, "P8")
        self.assertEqual(("False", "Acme Corp"), (p8["INVALID"], p8["topupcust"]))

    def test_visit_lock_between_two_sessions(self):
        a, b = session("U1"), session("U2")
        self.assertEqual(("", "N"), (lambda d: (d["msg"], d["OPC_VISITCOMPLETION"]))(get_patient(a, "P9")))
        d = get_patient(b, "P9")
        self.assertEqual("Y", d["OPC_VISITCOMPLETION"])
        self.assertEqual("Cannot generate.User Asha started preparation of OP Consolidate bill.Machine : 127.0.0.1", d["msg"])
        self.assertEqual("N", get_patient(a, "P9")["OPC_VISITCOMPLETION"])
        self.assertEqual("Y|U1", sql("-c", "select opc_visitcompletion, closed_us_code from consultations where vsc_slno = 'V91'").strip())

    def test_failure_answers_null_and_is_logged(self):
        log = os.path.join(HERE, "..", "App_Data", "ErrorLog.txt")
        before = os.path.getsize(log) if os.path.exists(log) else 0
        self.assertIsNone(get_patient(session(), "P10"))
        with open(log) as f:
            f.seek(before)
            entry = f.read()
        self.assertIn("Method : GetPatient , Exception: ", entry)
        self.assertIn("/src/consolidatebill.aspx/GetPatient", entry)


if __name__ == "__main__":
    unittest.main()
