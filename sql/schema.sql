-- Tables read and written by the consolidated OP bill page. The rest of the hospital
-- application fills them; this file only creates them.
create table if not exists hospital_settings (web_image_path text, currency_notation text);
create table if not exists users (us_code text primary key, usc_name text);
create table if not exists patients (
    ptc_ptno text primary key, ptc_name text, ptc_sex text, ptc_dob date, ptc_mobile text,
    ptc_email text, ptc_mlc text, ptc_photo text, ptc_optr text, ptc_desc text,
    ptc_empid text, ptc_empname text, ptc_copayded_insslno text);
create table if not exists customers (cu_code text, ho_code text, cuc_name text, primary key (cu_code, ho_code));
create table if not exists insurances (
    ins_slno text primary key, ptc_ptno text, incode text, inc_desc text, ins_policyno text,
    poc_name text, cu_code text, ind_fromdate date, ind_todate date, ind_copfromdate date,
    ind_coptodate date, ins_limit numeric, taxreq text);
create table if not exists copays (ins_slno text primary key, op_coperbasedon text, op_maxceiling numeric);
create table if not exists schemes (sc_code text primary key, sc_name text);
create table if not exists visits (
    vsc_slno text primary key, ptc_ptno text, ho_code text, vsd_date date, ins_slno text, sc_code text);
create table if not exists doctors (do_code text primary key, doc_name text);
create table if not exists consultations (
    vsc_slno text, do_code text, opc_visitcompletion text default 'N', opc_machine text default '',
    opc_osuser text, closed_us_code text, opn_orasid text, opn_oraserial text, vsc_websessionid text,
    primary key (vsc_slno, do_code));
create table if not exists approvals (
    ptc_ptno text, vsc_slno text, do_code text, ins_date timestamp, pdc_desc text, appstatus text);
create table if not exists blocks (ptc_ptno text primary key, ptc_stop text, msg text);
create table if not exists deaths (ptc_ptno text);
create table if not exists admissions (ptc_ptno text, dis_date date);
