-- Rows for the HTTP tests, laid anew before each run. Hospital H1; dates are relative to today.
truncate hospital_settings, users, patients, customers, insurances, copays, schemes, visits,
    doctors, consultations, approvals, blocks, deaths, admissions;
insert into hospital_settings values ('http://img.test', 'INR');
insert into users values ('U1', 'Asha'), ('U2', 'Bala');
insert into doctors values ('D1', 'Mehta'), ('D2', 'Rao'), ('D3', 'Iyer');
insert into schemes values ('S1', 'Staff Scheme'), ('S2', 'General Scheme');
insert into customers values ('C1', 'H1', 'Acme Corp');
insert into patients (ptc_ptno, ptc_name, ptc_sex, ptc_photo, ptc_copayded_insslno) values
    ('P1', 'Ravi Kumar', 'M', 'p1.jpg', null), ('P2', 'Uma Devi', 'F', null, null), ('P3', 'Dead', 'M', null, null),
    ('P4', 'Stopped', 'M', null, null), ('P5', 'Warned', 'F', null, null), ('P6', 'Elsewhere', 'M', null, null),
    ('P7', 'Expired', 'M', null, null), ('P8', 'Topup', 'F', null, 'I8T'), ('P9', 'Locked', 'M', null, null),
    ('P10', 'Nobody', 'M', null, null);
insert into insurances (ins_slno, ptc_ptno, incode, inc_desc, cu_code, ind_fromdate, ind_todate, ind_copfromdate, ind_coptodate) values
    ('I1', 'P1', 'IC1', 'Star Health', 'C1', current_date - 30, current_date + 30, null, null),
    ('I7', 'P7', 'IC1', 'Star Health', 'C1', current_date - 30, current_date - 1, null, null),
    ('I8', 'P8', 'IC1', 'Star Health', 'C1', current_date - 30, current_date + 30, current_date - 30, current_date - 1),
    ('I8T', 'P8', 'IC2', 'Top Up', 'C1', current_date - 30, current_date + 30, null, null);
insert into copays values ('I1', 'P', 1000);
insert into visits values ('V11', 'P1', 'H1', current_date - 1, 'I1', 'S2'), ('V12', 'P1', 'H1', current_date, 'I1', 'S1'),
    ('V21', 'P2', 'H1', current_date - 3, null, 'S1'), ('V22', 'P2', 'H1', current_date, null, 'S1'),
    ('V51', 'P5', 'H1', current_date, null, 'S1'), ('V61', 'P6', 'H2', current_date, null, 'S1'),
    ('V71', 'P7', 'H1', current_date, 'I7', 'S1'), ('V81', 'P8', 'H1', current_date, 'I8', 'S1'),
    ('V91', 'P9', 'H1', current_date, null, 'S1'), ('V101', 'P10', 'H1', current_date, null, 'S1');
insert into consultations (vsc_slno, do_code) values ('V11', 'D1'), ('V12', 'D1'), ('V12', 'D2'), ('V91', 'D3'), ('V101', 'D1');
insert into approvals values ('P1', 'V12', 'D1', now(), 'MRI Brain', 'Pending');
insert into deaths values ('P3');
insert into blocks values ('P4', 'Y', 'Unpaid dues'), ('P5', 'N', 'Check ID');
insert into admissions values ('P1', current_date - 10), ('P2', null);
