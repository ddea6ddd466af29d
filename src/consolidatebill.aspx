<%@ Page Language="C#" Inherits="OP_ConsolidateBill" %>
<!DOCTYPE html>
<html>
<head>
    <title>OP Consolidate Bill</title>
    <style>
        .VDateDiv { display: inline-block; border: 1px solid #999; padding: 4px; margin: 2px; text-align: center; cursor: pointer; }
        .VDateActive { background: #cde; }
        .DateCss, .DayCss, .YearCss { display: block; }
        .Msg { color: #b00; }
        td { padding: 2px 8px; }
    </style>
</head>
<body>
    <h2>OP Consolidate Bill</h2>
    <input type="hidden" id="hocode" value="<%= HttpUtility.HtmlAttributeEncode(Convert.ToString(Session["HoCode"])) %>" />
    Patient No <input id="txtptno" /> <button type="button" id="btnLoad">Load</button>
    <div id="PMsg" class="Msg"></div>
    <div id="msg" class="Msg"></div>
    <div id="IP" class="Msg"></div>
    <div id="INVALID" class="Msg"></div>
    <img id="photo" src="../img/nophoto.png" alt="Photo" width="80" height="80" />
    <table>
        <tr><td>Name</td><td id="name"></td><td>Gender</td><td id="gender"></td><td>Age</td><td id="age"></td></tr>
        <tr><td>Mobile</td><td id="mobile"></td><td>Email</td><td id="email"></td><td>MLC</td><td id="mlc"></td></tr>
        <tr><td>Insurer</td><td id="insurname"></td><td>Policy</td><td id="policname"></td><td>Policy No</td><td id="policno"></td></tr>
        <tr><td>Scheme</td><td id="schmname"></td><td>Patient Type</td><td id="pattype"></td><td>Visit Date</td><td id="vd"></td></tr>
        <tr><td>Credit Limit</td><td id="crlimit"></td><td>Currency</td><td id="curnot"></td><td>Top-up Customer</td><td id="topupcust"></td></tr>
        <tr><td>Employee</td><td id="Empid"></td><td id="Empname" colspan="4"></td></tr>
    </table>
    <input type="hidden" id="vscslno" /><input type="hidden" id="hidvd" /><input type="hidden" id="insslno" />
    <input type="hidden" id="incode" /><input type="hidden" id="cucode" /><input type="hidden" id="sccode" />
    <input type="hidden" id="basedon" /><input type="hidden" id="orgcopayment" /><input type="hidden" id="Taxreq" />
    <input type="hidden" id="topupinsslno" /><input type="hidden" id="topupcustcode" /><input type="hidden" id="lastvscslno" />
    <input type="hidden" id="ptcoptr" />
    <div id="Vdlist"></div>
    <div id="doclist"></div>
    <div id="pendlist"></div>
    <script>
        var shown = ['name', 'gender', 'age', 'mobile', 'email', 'mlc', 'insurname', 'policname', 'policno', 'schmname', 'pattype', 'vd', 'crlimit', 'curnot', 'topupcust', 'Empid', 'Empname'];
        var kept = ['vscslno', 'hidvd', 'insslno', 'incode', 'cucode', 'sccode', 'basedon', 'orgcopayment', 'Taxreq', 'topupinsslno', 'topupcustcode', 'lastvscslno', 'ptcoptr'];
        var query = new URLSearchParams(location.search);
        function el(id) { return document.getElementById(id); }

        function show(d, message) {
            d = d || {};
            shown.forEach(function (k) { el(k).textContent = d[k] || ''; });
            kept.forEach(function (k) { el(k).value = d[k] || ''; });
            ['Vdlist', 'doclist', 'pendlist'].forEach(function (k) { el(k).innerHTML = d[k] || ''; });
            el('photo').src = d.photo || '../img/nophoto.png';
            el('PMsg').textContent = d.PMsg || '';
            el('msg').textContent = message || (d.OPC_VISITCOMPLETION == 'Y' ? 'Visit held by another user. ' : '') + (d.msg || '');
            el('IP').textContent = d.IP == 'Y' ? 'Patient is admitted (IP).' : '';
            el('INVALID').textContent = d.INVALID == 'False' ? 'Insurance dates are not valid today.' : '';
        }

        function load(visitslno) {
            var doctors = Array.prototype.map.call(document.querySelectorAll('#doclist input:checked'), function (c) { return c.value; });
            var xhr = new XMLHttpRequest();
            xhr.open('POST', 'consolidatebill.aspx/GetPatient');
            xhr.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
            xhr.onload = function () {
                var d = xhr.status == 200 ? JSON.parse(xhr.responseText).d : null;
                if (!d) show(null, 'The patient could not be loaded.');
                else if (d.ptno == '0') show(null, d.msg || d.PMsg);
                else show(d);
            };
            xhr.send(JSON.stringify({ paramData: {
                ptno: el('txtptno').value, hocode: el('hocode').value, visitslno: visitslno,
                callfrom: query.get('callfrom') || '', docode: query.get('docode') || '', SelDoctors: doctors.join(',')
            } }));
        }

        el('btnLoad').onclick = function () { load(''); };
        el('Vdlist').onclick = function (e) {
            var date = e.target.closest('.VDateDiv[data-visitno]');
            if (date) load(date.getAttribute('data-visitno'));
        };
        el('pendlist').onclick = function (e) {
            if (e.target.closest('#Closedivaprvl')) el('pendlist').innerHTML = '';
        };
        if (query.get('ptno')) {
            el('txtptno').value = query.get('ptno');
            load(query.get('visitslno') || '');
        }
    </script>
</body>
</html>
