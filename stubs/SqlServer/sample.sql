-- Sample clinic data for the SQL Server stand-in: charge 1 is an unpaid 牙分期 charge with its
-- patient, items and a medical record.
INSERT INTO wh_employee VALUES (1, '张医生'), (2, '李护士');
INSERT INTO wh_item VALUES (10, '正畸');
INSERT INTO sf_items VALUES (100, '颗');
INSERT INTO hz_invalid (blh, name, sex, age, birth, tel, tel2, address, idcard, inputdate, doctorid, nation, folk)
  VALUES (1001, '王小明', '男', 30, '1996-05-01 00:00:00', '13800000000', '010-12345678', '北京市', '110101199605010011', '2026-01-05 09:30:00', 1, '中国', '汉族');
INSERT INTO sf_main VALUES (1, 1001, '2', '牙分期', '2026-12-01 10:00:00', 1, 2, 0, 0, 0, 12000);
INSERT INTO sf_submx (mxid, sfid, sfitemid, price, sl, gsum, maxlb, sfname, price_bz, zkbl)
  VALUES (1, 1, 100, 6000, 2, 12000, 10, '隐形矫治', 6000, 100);
INSERT INTO hz_log (mid, blh, seeno, seedate, czfz, doctor, nurse, narrate, history, ext1, advice)
  VALUES (1, 1001, 1, '2026-12-01 09:00:00', '初诊', 1, 2, '牙齿不齐', '无', '无', '按时复诊');
INSERT INTO hz_check (numb, wtype, wcheck, mid, blh, seeno, p1, p2) VALUES (1, 0, '牙列拥挤', 1, 1001, 1, '12', '3');
INSERT INTO hz_diagnose (mid, blh, seeno, diagnose, p1) VALUES (1, 1001, 1, '错颌畸形', '1');
INSERT INTO hz_cure (mid, blh, seeno, cure, p4) VALUES (1, 1001, 1, '隐形矫治', '45');
INSERT INTO hz_plan (blh, seeno, hzplan) VALUES (1001, 1, '矫治两年');
