/*
 * Builds an installment application for one charge record and sends it as JSON to a remote HTTP
 * service, after a login to that service. Login posts the user name and a lowercase MD5 hex of the
 * password, and returns the parsed reply, whose AccessToken, UID, HospitalCode, WorkerCode and
 * WorkerName Ask then copies into its payload, so Login must succeed before Ask is called. Ask
 * reads the charge, the patient, the charge lines and some monthly figures through GetDataSet and
 * GetScalar, which pick the database path from the static IsAnywhere flag. getemr turns the
 * patient's visit records into the case list. All JSON is assembled with string.Format, with text
 * values escaped through obj2json, and posted by HttpPost, which returns null on any failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BRIVAVEX.RALRORA.PB.DB;
using System.Data.Odbc;

namespace RALRORA.PayMent.FQA
{
    public class PayMentBLL
    {
        /// <summary>
        /// Process-wide switch read on every GetDataSet and GetScalar call: false sends queries
        /// through MSqlCommand, true through the ODBC source in AnysqlDataSet, so changing it
        /// redirects all later queries.
        /// </summary>
        public static bool IsAnywhere = false; //THIS FOR IN THE ANYWHERE

        /// <summary>
        /// Shared root for both calls: Login appends /User/Login and Ask appends
        /// /RalroRiaOrder/Apply.
        /// </summary>
        public static string BaseUrl = "https://installment-api.example/api";
        /// <summary>
        /// Win32 INI reader used by ReadLocInfo; it writes at most nSize characters, including the
        /// terminating null, into the StringBuilder.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);
        /// <summary>
        /// 用户HR_USER验证
        /// </summary>
        /// <returns></returns>
        public static JObject Login(string username, string pwd)
        {
            // The user name goes through obj2json so quotes and backslashes stay inside the JSON
            // string; the password is hashed by GetMd5HashStr and lowercased before sending.
            string datalogin = string.Format("{{\"LoginUserName\":\"{0}\",\r\n\"Password\":\"{1}\",\r\n\"AppType\":3,\r\n\"DeviceType\":\"PC\",\r\n\"DeviceToken\":\"\",\r\n\"ResolutionSize\":\"\",\r\n\"IP\":\"\"}}",
                                                             obj2json(username), GetMd5HashStr(pwd).ToLower());
            // A null result covers every transport or HTTP error, because HttpPost swallows
            // exceptions, including those that GetResponse raises for non-success status codes.
            string ReTurn = HttpPost(string.Format("{0}/User/Login", BaseUrl), datalogin);
            if (ReTurn == null) { MessageBox.Show("请您检查网络是否畅通，或稍后再试！"); return null; }
            JObject Rtn = JObject.Parse(ReTurn);
            // A reply with no ErrorCode counts as success; only a present value other than "0" is
            // an error. In that case the message is shown and null is returned, so callers must
            // check for null before using the result with Ask.
            if (Rtn["ErrorCode"] != null && Rtn["ErrorCode"].ToString() != "0")
            {
                MessageBox.Show(Rtn["ErrorMessage"].ToString()); return null;
            }
            else
                return Rtn;
        }
        /// <summary>
        /// Hashes the ANSI code-page bytes of the input and keeps bytes 4 to 11 of the 16-byte
        /// digest; BitConverter gives "AB-CD-…" and removing the dashes leaves 16 uppercase hex
        /// characters.
        /// </summary>
        public static string GetMd5Str(string ConvertString)
        {
            string md5Str = string.Empty;
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            md5Str = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(ConvertString)), 4, 8);
            md5Str = md5Str.Replace("-", "");
            return md5Str;
        }
        /// <summary>
        /// Returns the full 32-character uppercase hex MD5 of the UTF-8 bytes; Login lowercases it
        /// before sending.
        /// </summary>
        public static string GetMd5HashStr(string str)
        {
            string md5Str = string.Empty;
            //实例化加密类的对象
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            //哈希运算返回字节数据
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(str));
            //遍历输出  
            for (int i = 0; i < data.Length; i++)
            {
                // ToString("X") gives a single digit for values below 16, for example 0x0A becomes
                // "A", so a "0" is prepended to keep every byte at two characters.
                string fan16 = data[i].ToString("X");
                if (fan16.Length == 1)
                    fan16 = "0" + fan16;
                md5Str += fan16;
            }
            return md5Str;
        }
        /// <summary>
        /// 牙位赋值
        /// </summary>
        /// <param name="j"></param>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string YWValue(int j, object o)
        {
            // Prefix table indexed by j, where getemr passes 1 to 4 for the columns p1 to p4;
            // index 0 is empty so j maps directly. If the value contains any of the numerals Ⅰ to
            // Ⅴ, the second table is used instead.
            string[] ywj = new string[] { "", "1", "2", "4", "3" };
            // A database null yields an empty string, which adds nothing when getemr joins the
            // four columns.
            if (o == DBNull.Value) return "";
            string yw = o.ToString().Trim();
            if (yw.Contains("Ⅰ") || yw.Contains("Ⅱ") || yw.Contains("Ⅲ") || yw.Contains("Ⅳ") || yw.Contains("Ⅴ"))
                ywj = new string[] { "", "5", "6", "8", "7" };
            string rls = "";
            for (int i = 0; i < yw.Length; i++)
            {
                // Removes later copies of the character at position i until only its first
                // occurrence remains, so "1231" becomes "123" and the original order is kept.
                while (yw.IndexOf(yw.Substring(i, 1)) != yw.LastIndexOf(yw.Substring(i, 1)))
                {
                    yw = yw.Remove(yw.LastIndexOf(yw.Substring(i, 1)), 1);//删除重复字符串 
                }
            }
            yw = yw.Replace("Ⅰ", "1").Replace("Ⅱ", "2").Replace("Ⅲ", "3").Replace("Ⅳ", "4").Replace("Ⅴ", "5");
            // Each remaining character becomes prefix + character + comma. For example, j=2 with
            // "36" gives "23,26,", and j=1 with "Ⅲ" uses prefix "5" and gives "53,". The trailing
            // comma is left for the caller to trim.
            for (int i = 0; i < yw.Length; i++)
            {
                rls += ywj[j] + yw[i] + ",";
            }
            return rls;
        }
        private static DataSet AnysqlDataSet(string sql)
        {
            // Each call opens its own ODBC connection to a fixed DSN; the finally block closes and
            // disposes it whether the fill succeeds or throws.
            string constr = "DSN=dentistmiu;UID=dba;PWD=YOUR_DB_PASSWORD;";
            OdbcConnection sqlCon = new OdbcConnection(constr);

            OdbcDataAdapter Adp_Exp = new OdbcDataAdapter(sql, sqlCon);
            DataSet ds = new DataSet();
            try
            {
                sqlCon.Open();
                Adp_Exp.Fill(ds);
                Adp_Exp.Dispose();
                sqlCon.Close();
                // An empty result set yields null instead of an empty DataSet.
                if (ds.Tables.Count < 1)
                {
                    return null;
                }
                else
                {
                    return ds;
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace; the finally block still runs, and
                // closing a connection that is already closed has no effect.
                throw;
            }
            finally
            {
                sqlCon.Close();
                sqlCon.Dispose();
            }
        }
        /// <summary>
        /// Single entry point for row queries; the path depends only on IsAnywhere at the time of
        /// the call.
        /// </summary>
        public static DataSet GetDataSet(string sql)
        {
            if (!IsAnywhere)
            {
                return MssqlDataSet(sql);
            }
            else
            {
                return AnysqlDataSet(sql);
            }
        }
        /// <summary>
        /// Returns the first column of the first row, or DBNull.Value when there are no rows. Ask's
        /// count, sum and name lookups depend on that DBNull result rather than on null.
        /// </summary>
        public static object GetScalar(string sql)
        {
            if (!IsAnywhere)
            {
                DataTable db = MssqlDataSet(sql).Tables[0];
                if (db.Rows.Count < 1) return DBNull.Value;
                return db.Rows[0][0];
            }
            else
            {
                DataTable db = AnysqlDataSet(sql).Tables[0];
                if (db.Rows.Count < 1) return DBNull.Value;
                return db.Rows[0][0];
            }
        }
        /// <summary>
        /// Runs the query through MSqlCommand.ExecuteDataSet with the table name "table1", then
        /// closes and disposes the command's connection in finally, whether or not the query threw.
        /// </summary>
        private static DataSet MssqlDataSet(string sql)
        {
            MSqlCommand msq = new MSqlCommand();
            try
            {
                return msq.ExecuteDataSet(sql, null, "table1");
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                msq.Connection.Close();
                msq.Connection.Dispose();
            }
        }
        /// <summary>
        /// Reads a key from the [dbserver] section of the given INI file, with an empty default;
        /// values longer than the 200-character buffer are cut short.
        /// </summary>
        public static string ReadLocInfo(string region, string inifile)
        {
            StringBuilder m_result = new System.Text.StringBuilder(200); GetPrivateProfileString("dbserver", region, "", m_result, 200, inifile); return m_result.ToString();
        }
        /// <summary>
        /// Combines four [dbserver] keys from db.ini in the application folder into an OLE DB SQL
        /// Server connection string.
        /// </summary>
        public static string GetConnString()
        {
            string conn = PayMentBLL.ReadLocInfo("ServerName", Application.StartupPath + @"\db.ini");
            string db = PayMentBLL.ReadLocInfo("Database", Application.StartupPath + @"\db.ini");
            string username = PayMentBLL.ReadLocInfo("LogId", Application.StartupPath + @"\db.ini");
            string pass = PayMentBLL.ReadLocInfo("LogPass", Application.StartupPath + @"\db.ini");
            return string.Format("Provider=SQLOLEDB;Data Source={0};Password={1};User ID={2};Initial Catalog={3}", conn, pass, username, db);

        }
        /// <summary>
        /// 取病历
        /// </summary>
        /// <param name="blh"></param>
        /// <returns></returns>
        public static string getemr(int blh, object docname, object nurname)
        {
            // Every hz_log row for the record number is one visit and becomes one element of the
            // returned array. With no rows, a message is shown and an empty string is returned,
            // which Ask treats as failure.
            string sql = "SELECT czfz,mid,blh,seeno,seedate,doctor,nurse,operator,inputdate,office,position,operlock,advice,bespeak,narrate,history,ext1,czfz FROM hz_log \r\nWHERE blh =" + blh.ToString();
            DataSet ds = GetDataSet(sql);
            if (ds.Tables[0].Rows.Count == 0) { MessageBox.Show("申请分期的患者必须要有病历且必须含有检查、诊断、治疗过程！"); return ""; }
            string CaseItemList = "[";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // The same record number and visit number then select items from five tables, each
                // tagged with a Type code: hz_check 0, hz_other 1, hz_diagnose 2, hz_plan 3,
                // hz_cure 4.
                int seeno = Convert.ToInt32(dr["seeno"]);
                string EmrItemList = "[";
                string s1 = string.Format("SELECT numb,   wtype,   wcheck,   mid,   blh,   seeno,   p1,   p2,   p3,   p4  FROM hz_check  WHERE ( blh = {0} ) AND  ( seeno = {1} ) ", blh, seeno);
                DataSet sdv = GetDataSet(s1);
                foreach (DataRow tdr in sdv.Tables[0].Rows)
                {
                    // ToothPlace joins YWValue for p1 to p4 and trims the outer commas. For
                    // example, p1="1", p2 null, p3="45" and p4 null give "11," + "" + "34,35," +
                    // "", which becomes "11,34,35".
                    EmrItemList += string.Format("{{\"Type\":\"0\",\r\n\"ToothPlace\":\"{0}\",\r\n\"TeethStyle\":\"\",\r\n\"Content\":\"{1}\",\r\n\"Images\":\"\"}},",
                     (YWValue(1, tdr["p1"]) + YWValue(2, tdr["p2"]) + YWValue(3, tdr["p3"]) + YWValue(4, tdr["p4"])).Trim(new char[] { ',' }), obj2json(tdr["wcheck"]));
                }
                sdv.Dispose();
                string s2 = string.Format("SELECT mid,   blh,   seeno,   diagnose,   wtype,   numb,   p1,   p2,   p3,   p4  FROM hz_diagnose WHERE ( blh = {0} ) AND  ( seeno = {1} ) ", blh, seeno);
                DataSet sdz = GetDataSet(s2);
                foreach (DataRow tdr in sdz.Tables[0].Rows)
                {
                    EmrItemList += string.Format("{{\"Type\":\"2\",\r\n\"ToothPlace\":\"{0}\",\r\n\"TeethStyle\":\"\",\r\n\"Content\":\"{1}\",\r\n\"Images\":\"\"}},",
                     (YWValue(1, tdr["p1"]) + YWValue(2, tdr["p2"]) + YWValue(3, tdr["p3"]) + YWValue(4, tdr["p4"])).Trim(new char[] { ',' }), obj2json(tdr["diagnose"]));
                }
                sdz.Dispose();
                string s3 = string.Format("SELECT mid, blh, seeno, cure, wtype, numb, p1, p2, p3, p4  FROM hz_cure WHERE ( blh = {0} ) AND  ( seeno = {1} ) ", blh, seeno);
                DataSet sdzhi = GetDataSet(s3);
                foreach (DataRow tdr in sdzhi.Tables[0].Rows)
                {
                    EmrItemList += string.Format("{{\"Type\":\"4\",\r\n\"ToothPlace\":\"{0}\",\r\n\"TeethStyle\":\"\",\r\n\"Content\":\"{1}\",\r\n\"Images\":\"\"}},",
                     (YWValue(1, tdr["p1"]) + YWValue(2, tdr["p2"]) + YWValue(3, tdr["p3"]) + YWValue(4, tdr["p4"])).Trim(new char[] { ',' }), obj2json(tdr["cure"]));
                }
                string s4 = string.Format("select p1,p2,p3,p4,desc1 from hz_other  WHERE ( blh = {0} ) AND  ( seeno = {1} ) ", blh, seeno);
                DataSet sdda = GetDataSet(s4);
                foreach (DataRow tdr in sdda.Tables[0].Rows)
                {
                    EmrItemList += string.Format("{{\"Type\":\"1\",\r\n\"ToothPlace\":\"{0}\",\r\n\"TeethStyle\":\"\",\r\n\"Content\":\"{1}\",\r\n\"Images\":\"\"}},",
                     (YWValue(1, tdr["p1"]) + YWValue(2, tdr["p2"]) + YWValue(3, tdr["p3"]) + YWValue(4, tdr["p4"])).Trim(new char[] { ',' }), obj2json(tdr["desc1"]));
                }
                sdda.Dispose();
                string s5 = string.Format("select p1,p2,p3,p4,hzplan from hz_plan  WHERE ( blh = {0} ) AND  ( seeno = {1} ) ", blh, seeno);
                DataSet sda = GetDataSet(s5);
                foreach (DataRow tdr in sda.Tables[0].Rows)
                {
                    EmrItemList += string.Format("{{\"Type\":\"3\",\r\n\"ToothPlace\":\"{0}\",\r\n\"TeethStyle\":\"\",\r\n\"Content\":\"{1}\",\r\n\"Images\":\"\"}},",
                     (YWValue(1, tdr["p1"]) + YWValue(2, tdr["p2"]) + YWValue(3, tdr["p3"]) + YWValue(4, tdr["p4"])).Trim(new char[] { ',' }), obj2json(tdr["hzplan"]));
                }
                sda.Dispose();
                // This check runs per visit: if any single visit has no rows in all five tables,
                // the whole call stops and returns an empty string. A visit with only one row in
                // any table passes.
                if (EmrItemList == "[") { MessageBox.Show("申请分期的患者病历中必须要有检查、诊断、治疗过程！"); return ""; }
                else
                    EmrItemList = EmrItemList.TrimEnd(new char[] { ',' }) + "]";
                // CaseCode is recordnumber_visitnumber, and the doctor and nurse names are the
                // same caller-supplied values for every visit. CaseType is "初诊" when czfz is null
                // or equals "初诊", and "复诊" for any other value.
                CaseItemList += string.Format("{{\"CaseCode\":\"{0}\",\r\n\"VisitingTime\":\"{1}\",\r\n\"DoctorName\":\"{2}\",\r\n\"NurseName\":\"{3}\",\r\n\"Aim\":\"\",\r\n\"MainSuit\":\"{4}\",\r\n\"MedicalHistory\":\"{5}\",\r\n\"PastHistory\":\"{6}\",\r\n\"DoctorAdvice\":\"{7}\",\r\n\"CaseType\":\"{8}\",\r\n\"CaseItemList\":{9}}},", blh.ToString() + "_" + seeno.ToString(), Convert.ToDateTime(dr["seedate"]).ToString("yyyy-MM-dd HH:mm"), obj2json(docname), obj2json(nurname), obj2json(dr["narrate"]), obj2json(dr["history"]), obj2json(dr["ext1"]), obj2json(dr["advice"]), dr["czfz"] == DBNull.Value ? "初诊" : dr["czfz"].ToString() == "初诊" ? "初诊" : "复诊", EmrItemList);
            }
            // The earlier empty-result check means this array always holds at least one case here.
            CaseItemList = CaseItemList.TrimEnd(new char[] { ',' }) + "]";
            ds.Dispose();
            return CaseItemList;
        }
        /// <summary>
        /// Treats both a CLR null and a database null as missing, as obj2str, obj2dec and obj2int
        /// do.
        /// </summary>
        public static bool isnull(object obj)
        {
            if (obj == DBNull.Value) return true;
            else if (obj == null) return true;
            else return false;
        }
        public static string obj2str(object obj)
        {
            if (obj == DBNull.Value) return ""; else if (obj == null) return "";
            else return obj.ToString();
        }
        /// <summary>
        /// 转为JSON字符串内容（不含两端引号）
        /// </summary>
        public static string obj2json(object obj)
        {
            // JsonConvert.ToString returns a quoted, escaped JSON literal; dropping its first and
            // last characters leaves only the contents for a quoted placeholder. For example, a"b
            // becomes "a\"b" and then a\"b.
            string json = JsonConvert.ToString(obj2str(obj));
            return json.Substring(1, json.Length - 2);
        }
        /// <summary>
        /// Missing values become 0; any other value goes to Convert.ToDecimal, which throws if the
        /// value is not numeric.
        /// </summary>
        public static decimal obj2dec(object obj)
        {
            if (obj == DBNull.Value) return 0M; else if (obj == null) return 0M;
            else return Convert.ToDecimal(obj);
        }
        public static int obj2int(object obj)
        {
            if (obj == DBNull.Value) return 0; else if (obj == null) return 0;
            else return Convert.ToInt32(obj);
        }
        /// <summary>
        /// Has no null guard; every caller in this class checks isnull before calling it.
        /// </summary>
        private static DateTime obj2dt(object obj)
        {
            return Convert.ToDateTime(obj);
        }
        /// <summary>
        /// 发起分期申请。
        /// </summary>
        /// <param name="loginrls"></param>
        /// <param name="sfid"></param>
        /// <returns></returns>
        public static bool Ask(JObject loginrls, int sfid)
        {
            // Any exception in the steps below is caught, shown in full in a message box, and
            // turned into a false result.
            try
            {
                // Checks run in order, and each failure shows a message and returns false: the
                // charge exists, issf and sf_fs are both present, issf trims to "2", and sf_fs
                // trims to "牙分期".
                DataTable sfdt = GetDataSet(string.Format("select * from sf_main where id ={0} ", sfid)).Tables[0];
                if (sfdt.Rows.Count < 1) { MessageBox.Show("收费未查找到！"); return false; }
                DataRow sfdr = sfdt.Rows[0];
                if (isnull(sfdr["issf"]) || isnull(sfdr["sf_fs"])) { MessageBox.Show("当前收费方式与是否收费不明确！"); return false; }
                if (sfdr["issf"].ToString().Trim() != "2" || sfdr["sf_fs"].ToString().Trim() != "牙分期")
                { MessageBox.Show("当前必须为未收费，并且收费方式必须选择为牙分期！"); return false; }
                // The patient is looked up in hz_invalid by the charge's record number, and only
                // the first row is used.
                DataTable hzdt = GetDataSet(string.Format("select * from hz_invalid where blh ={0}", obj2int(sfdr["blh"]))).Tables[0];
                if (hzdt.Rows.Count < 1) { MessageBox.Show("患者未找到！"); return false; }
                DataRow hzdr = hzdt.Rows[0];
                // Left joins keep charge lines that have no category or unit row; the missing name
                // and dw values then become empty strings through obj2json.
                DataTable sfmxdt = GetDataSet(string.Format(@"SELECT   sf_submx.mxid, sf_submx.sfid, sf_submx.sfitemid, sf_submx.price, sf_submx.sl, sf_submx.gsum, sf_submx.bz, 
                sf_submx.v1, sf_submx.dz, sf_submx.maxlb, sf_submx.mid, sf_submx.sfname, sf_submx.price_bz, sf_submx.zkbl,
                sf_submx.kfypnameid, sf_submx.v3, sf_submx.v4, i.name, sf_items.dw
FROM      sf_submx LEFT OUTER JOIN
                wh_item AS i ON i.id = sf_submx.maxlb LEFT OUTER JOIN
                sf_items ON sf_items.sfitemid = sf_submx.sfitemid
WHERE(sf_submx.sfid = {0})", sfid)).Tables[0];
                if (sfmxdt.Rows.Count < 1) { MessageBox.Show("收费明细未找到！"); return false; }
                // The month key is yyyy-MM from the charge's inputdate, or the current month if
                // that is null. It is compared with CONVERT(varchar(7), inputdate, 23), which cuts
                // yyyy-mm-dd down to yyyy-mm, so this counts the patient's charges in that month.
                object Timesno = GetScalar(string.Format("select count(*) from sf_main where blh={0} and CONVERT(varchar(7),inputdate, 23) = '{1}' ", obj2int(hzdr["blh"]), (isnull(sfdr["inputdate"]) ? DateTime.Now.ToString("yyyy-MM") : obj2dt(sfdr["inputdate"]).ToString("yyyy-MM"))));
                // SUM over no matching rows gives NULL, and GetScalar gives DBNull when there are
                // no rows; both become 0 on the next line. The value is then formatted with two
                // decimals, so 1234.5 becomes "1234.50".
                object arrears = GetScalar(string.Format("select sum(gjss) from sf_main where blh={0} and issf='1' and CONVERT(varchar(7),inputdate, 23) = '{1}' ", obj2int(hzdr["blh"]), (isnull(sfdr["inputdate"]) ? DateTime.Now.ToString("yyyy-MM") : obj2dt(sfdr["inputdate"]).ToString("yyyy-MM"))));
                if (arrears == null || arrears == DBNull.Value) arrears = 0;
                string curarrears = decimal.Parse(arrears.ToString()).ToString("0.00");
                string ItemName = "";
                string PayServiceList = "[";
                foreach (DataRow dr in sfmxdt.Rows)
                {
                    if (!isnull(dr["sfname"]))
                        ItemName += obj2str(dr["sfname"]) + ",";
                    // Each line sends Price from price_bz, Number from sl and Discount from zkbl,
                    // with 100 when zkbl is null. Non-null sfname values are also joined with
                    // commas into ItemName.
                    PayServiceList += string.Format("{{\"Unit\":\"{0}\",\r\n\"ServiceName\":\"{1}\",\r\n\"Price\":\"{2}\",\r\n\"Number\":\"{3}\",\r\n\"Discount\":\"{4}\",\r\n\"DictDetailName\":\"{5}\"}},", obj2json(dr["dw"]), obj2json(dr["sfname"]), obj2dec(dr["price_bz"]), obj2dec(dr["sl"]), (isnull(dr["zkbl"]) ? 100 : obj2int(dr["zkbl"])), obj2json(dr["name"]));
                }
                PayServiceList = PayServiceList.TrimEnd(new char[] { ',' }) + "]";
                ItemName = ItemName.TrimEnd(new char[] { ',' });
                // The charge's doctor is used as DoctorName and in the case list, while the
                // patient's doctorid gives FirstDoctorName. A missing employee gives DBNull, which
                // obj2json turns into an empty string.
                object doctorname = GetScalar(string.Format("select name from wh_employee where id={0}", obj2int(sfdr["doctor"])));
                object doctorname1 = GetScalar(string.Format("select name from wh_employee where id={0}", obj2int(hzdr["doctorid"])));
                object nursename = GetScalar(string.Format("select name from wh_employee where id={0}", obj2int(sfdr["nurse"])));
                // An empty result means getemr has already shown the reason, so no further message
                // is needed.
                string CaseList = getemr(obj2int(sfdr["blh"]), doctorname, nursename);
                if (CaseList == "")
                {
                    return false;
                }
                // The token fields from the login reply are inserted as they are. TotalPrice is
                // arrearage + payable, Discount is that total minus income, and PrivilegePrice is
                // income; for example, 200 + 800 with an income of 900 gives 1000, 100 and 900.
                // CostCode is the charge id, and both VisitsRecordsMouth and VisitingTime carry
                // the yyyy-MM month.
                string postStr = string.Format("{{\"AccessToken\":\"{0}\",\r\n\"UID\":\"{1}\",\r\n\"HospitalCode\":\"{2}\",\r\n\"WorkerCode\":\"{3}\",\r\n\"WorkerName\":\"{4}\",\r\n\"PatientCode\":\"{5}\",\r\n\"PatientName\":\"{6}\",\r\n\"Sex\":\"{7}\",\r\n\"Age\":\"{8}\",\r\n\"BirthDate\":\"{9}\",\r\n\"Tel\":\"{10}\",\r\n\"Phone\":\"{11}\",\r\n\"Province\":\"\",\r\n\"City\":\"\",\r\n\"Area\":\"\",\r\n\"Address\":\"{12}\",\r\n\"IDNumber\":\"{13}\",\r\n\"CulturalDegree\":\"{14}\",\r\n\"Occupation\":\"{15}\",\r\n\"FirstDate\":\"{16}\",\r\n\"FirstDoctorName\":\"{17}\",\r\n\"Nationality\":\"{18}\",\r\n\"Nation\":\"{19}\",\r\n\"Mail\":\"{20}\",\r\n\"PatientsWith\":\"{21}\",\r\n\"MembershipType\":\"{22}\",\r\n\"MembershipCardNumber\":\"{23}\",\r\n\"VisitsRecordsMouth\":\"{24}\",\r\n\"VisitsRecordsNum\":\"{25}\",\r\n\"VisitsRecordsPayFee\":\"{26}\",\r\n\"VisitsRecordsDes\":\"{27}\",\r\n\"VisitsRecordsOweFee\":\"{28}\",\r\n\"CostCode\":\"{29}\",\r\n\"DoctorName\":\"{30}\",\r\n\"NurseName\":\"{31}\",\r\n\"VisitingTime\":\"{32}\",\r\n\"TotalPrice\":\"{33}\",\r\n\"Discount\":\"{34}\",\r\n\"PrivilegePrice\":\"{35}\",\r\n\"PayServiceList\":{36},\r\n\"CaseList\":{37}}}",
                    loginrls["AccessToken"], loginrls["UID"], loginrls["HospitalCode"], loginrls["WorkerCode"]
                    , loginrls["WorkerName"], sfdr["blh"], obj2json(hzdr["name"]), obj2json(hzdr["sex"]), obj2json(hzdr["age"]), isnull(hzdr["birth"]) ? "" : obj2dt(hzdr["birth"]).ToString("yyyy-MM-dd HH:mm"), obj2json(hzdr["tel2"]), obj2json(hzdr["tel"]), obj2json(hzdr["address"]), obj2json(hzdr["idcard"]), obj2json(hzdr["edu"]), obj2json(hzdr["occup"]), isnull(hzdr["inputdate"]) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm") : obj2dt(hzdr["inputdate"]).ToString("yyyy-MM-dd HH:mm"), obj2json(doctorname1), obj2json(hzdr["nation"]), obj2json(hzdr["folk"]), obj2json(hzdr["email"]), obj2json(hzdr["hzsource"]), obj2json(hzdr["vip"]), obj2json(hzdr["vipnumb"]), isnull(sfdr["inputdate"]) ? DateTime.Now.ToString("yyyy-MM") : obj2dt(sfdr["inputdate"]).ToString("yyyy-MM"), Timesno, curarrears, obj2json(ItemName), obj2dec(sfdr["income"]), sfdr["id"], obj2json(doctorname), obj2json(nursename), isnull(sfdr["inputdate"]) ? DateTime.Now.ToString("yyyy-MM") : obj2dt(sfdr["inputdate"]).ToString("yyyy-MM"), obj2dec(sfdr["arrearage"]) + obj2dec(sfdr["payable"])
                    , obj2dec(sfdr["arrearage"]) + obj2dec(sfdr["payable"]) - obj2dec(sfdr["income"]), obj2dec(sfdr["income"]), PayServiceList, CaseList);
                string ReTurn = HttpPost(string.Format("{0}/RalroRiaOrder/Apply", BaseUrl), postStr);
                if (ReTurn == null) { MessageBox.Show("请您检查网络是否畅通，或稍后再试！"); return false; }
                JObject Rtn = JObject.Parse(ReTurn);
                // Uses the same success rule as Login: only an ErrorCode that is present and not
                // "0" counts as an error.
                if (Rtn["ErrorCode"] != null && Rtn["ErrorCode"].ToString() != "0")
                {
                    MessageBox.Show(String.Format("申请出错： {0} -- {1}", Rtn["ErrorCode"], Rtn["ErrorMessage"])); return false;
                }
                else
                    MessageBox.Show("申请成功！");
                // True is reached only after the service reports success and the confirmation
                // message has been shown.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// http发送
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="postDataStr"></param>
        /// <returns></returns>
        public static string HttpPost(string Url, string postDataStr)
        {
            try
            {
                // Sends the string as the JSON body. Any exception, including non-success HTTP
                // status codes raised by GetResponse, returns null, which both callers report as a
                // network problem.
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/json";
                System.IO.Stream outstream = request.GetRequestStream();

                System.IO.StreamWriter sw = new System.IO.StreamWriter(outstream);
                sw.Write(postDataStr);
                // Closing the writer flushes the body and closes the request stream; this has to
                // happen before GetResponse sends the request.
                sw.Close();//POST订单数据
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                System.IO.Stream instream = response.GetResponseStream();
                // The reply is always decoded as UTF-8, whatever charset the response declares.
                System.IO.StreamReader sr = new System.IO.StreamReader(instream, Encoding.GetEncoding("utf-8"));
                string returnData = sr.ReadToEnd();
                sr.Close();
                instream.Close();
                return returnData;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
