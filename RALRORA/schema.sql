-- Clinic tables read by PayMentBLL (columns its queries use).
CREATE TABLE sf_main (id int PRIMARY KEY, blh int, issf varchar(2), sf_fs varchar(20), inputdate datetime,
  doctor int, nurse int, gjss decimal(18,2), income decimal(18,2), arrearage decimal(18,2), payable decimal(18,2));
CREATE TABLE hz_invalid (blh int PRIMARY KEY, name varchar(50), sex varchar(4), age int, birth datetime,
  tel varchar(30), tel2 varchar(30), address varchar(200), idcard varchar(30), edu varchar(20), occup varchar(50),
  inputdate datetime, doctorid int, nation varchar(30), folk varchar(30), email varchar(100), hzsource varchar(50),
  vip varchar(20), vipnumb varchar(30));
CREATE TABLE sf_submx (mxid int PRIMARY KEY, sfid int, sfitemid int, price decimal(18,2), sl decimal(18,2),
  gsum decimal(18,2), bz varchar(200), v1 varchar(50), dz decimal(18,2), maxlb int, mid int, sfname varchar(100),
  price_bz decimal(18,2), zkbl int, kfypnameid int, v3 varchar(50), v4 varchar(50));
CREATE TABLE wh_item (id int PRIMARY KEY, name varchar(50));
CREATE TABLE sf_items (sfitemid int PRIMARY KEY, dw varchar(20));
CREATE TABLE wh_employee (id int PRIMARY KEY, name varchar(50));
CREATE TABLE hz_log (mid int PRIMARY KEY, blh int, seeno int, seedate datetime, czfz varchar(10), doctor int,
  nurse int, operator int, inputdate datetime, office varchar(50), position varchar(50), operlock int,
  advice varchar(500), bespeak varchar(200), narrate varchar(500), history varchar(500), ext1 varchar(500));
CREATE TABLE hz_check (numb int, wtype int, wcheck varchar(500), mid int, blh int, seeno int,
  p1 varchar(20), p2 varchar(20), p3 varchar(20), p4 varchar(20));
CREATE TABLE hz_diagnose (mid int, blh int, seeno int, diagnose varchar(500), wtype int, numb int,
  p1 varchar(20), p2 varchar(20), p3 varchar(20), p4 varchar(20));
CREATE TABLE hz_cure (mid int, blh int, seeno int, cure varchar(500), wtype int, numb int,
  p1 varchar(20), p2 varchar(20), p3 varchar(20), p4 varchar(20));
CREATE TABLE hz_other (blh int, seeno int, desc1 varchar(500), p1 varchar(20), p2 varchar(20), p3 varchar(20), p4 varchar(20));
CREATE TABLE hz_plan (blh int, seeno int, hzplan varchar(500), p1 varchar(20), p2 varchar(20), p3 varchar(20), p4 varchar(20));
