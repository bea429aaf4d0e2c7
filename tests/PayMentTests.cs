/*
 * Tests the payment module against a local SQL server built from schema.sql and a local platform
 * HTTP service. The static constructor starts both once and writes db.ini beside the program to
 * point at them. Each test instance clears the clinic tables, reloads sample.sql, resets
 * PayMentBLL.BaseUrl and removes the applications folder, so the rows and posted applications a
 * test sees are its own. The tests cover MSqlCommand queries and transactions, login errors, the
 * Form1 application flow, refusals of incomplete charges and YWValue tooth positions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BRIVAVEX.RALRORA.PB.DB;
using Newtonsoft.Json.Linq;
using RALRORA.PayMent.FQA;
using Xunit;

public class PayMentTests
{
    static readonly string dir = Path.Combine(Path.GetTempPath(), "payment-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The platform writes each accepted application here as a JSON file named by the charge id,
    /// such as 1.json.
    /// </summary>
    static readonly string applications = Path.Combine(dir, "applications");
    /// <summary>
    /// Chosen once and shared by every test in the class.
    /// </summary>
    static readonly int platformPort = FreePort();

    /// <summary>The SQL Server and platform stand-ins, and db.ini beside the program pointing at them.</summary>
    static PayMentTests()
    {
        Directory.CreateDirectory(dir);
        string here = Application.StartupPath;
        // The port actually bound is read back later from sql.Port.
        SqlServerStub.TdsServer sql = SqlServerStub.Program.Start(0, Path.Combine(dir, "clinic.db"), Path.Combine(here, "schema.sql"), null);
        sql.RunInBackground();
        // One user whose name and password match Login below.
        File.WriteAllText(Path.Combine(dir, "users.txt"), "doctor|123456|H0001|W0001|张医生\n");
        new PlatformStub.Platform(platformPort, Path.Combine(dir, "users.txt"), applications).RunInBackground();
        // MSqlCommand takes its connection from this file, and Form1 takes the platform address
        // from its BaseUrl entry.
        File.WriteAllText(Path.Combine(here, "db.ini"), "[dbserver]\nServerName=127.0.0.1," + sql.Port
            + "\nDatabase=clinic\nLogId=sa\nLogPass=clinic\nBaseUrl=http://127.0.0.1:" + platformPort + "/api\n");
    }

    public PayMentTests()
    {
        // Reset because some tests point BaseUrl elsewhere or empty it.
        PayMentBLL.BaseUrl = "http://127.0.0.1:" + platformPort + "/api";
        // A single batch empties every table and then reloads sample.sql, so each test starts from
        // the same rows.
        new MSqlCommand().ExecuteNonQuery("delete from sf_main; delete from hz_invalid; delete from sf_submx; delete from wh_item; delete from sf_items; delete from wh_employee; "
            + "delete from hz_log; delete from hz_check; delete from hz_diagnose; delete from hz_cure; delete from hz_other; delete from hz_plan; "
            + File.ReadAllText(Path.Combine(Application.StartupPath, "sample.sql")));
        // Removed so that a test can assert that nothing was posted.
        if (Directory.Exists(applications)) Directory.Delete(applications, true);
        Ui.Messages();
    }

    /// <summary>
    /// Binds to port 0 to get a free port from the system, then releases it; later it serves as an
    /// address with no listener.
    /// </summary>
    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Runs on the UI thread because Login may show message boxes.
    /// </summary>
    static JObject Login() { return Ui.Do(() => PayMentBLL.Login("doctor", "123456")); }

    [Fact]
    public void SqlCommandRunsTextSqlThroughDbIni()
    {
        DataTable charge = new MSqlCommand().ExecuteDataSet("select * from sf_main where id =1 ", null, "table1").Tables["table1"];
        Assert.Equal("牙分期", charge.Rows[0]["sf_fs"]);
        Assert.Equal(12000.00m, charge.Rows[0]["payable"]);
        Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), charge.Rows[0]["inputdate"]);
        // A sum over no rows comes back as null, not DBNull.
        Assert.Null(new MSqlCommand().ExecuteScalar("select sum(gjss) from sf_main where issf='1'"));
        // count(*) comes back as a long.
        Assert.Equal(1L, new MSqlCommand().ExecuteScalar("select count(*) from sf_main where CONVERT(varchar(7),inputdate, 23) = '2026-12' "));
        new MSqlCommand().ExecuteNonQuery("update wh_employee set name='赵医生' where id=1");
        // ExecuteNonQuery returns the number of affected rows, here both employees.
        Assert.Equal(2, new MSqlCommand().ExecuteNonQuery("update wh_employee set name=name"));
        using (SqlDataReader r = (SqlDataReader)new MSqlCommand().ExecuteReader("select name from wh_employee order by id"))
        {
            Assert.True(r.Read());
            Assert.Equal("赵医生", r.GetString(0));
        }
        // SQL errors reach the caller as SqlException.
        Assert.Throws<SqlException>(() => new MSqlCommand().ExecuteScalar("select missing from sf_main"));
    }

    [Fact]
    public void CommandsInTheCallersTransactionKeepItsConnection()
    {
        MSqlCommand first = new MSqlCommand();
        // The connection is already open, since BeginTransaction needs an open connection.
        SqlTransaction trans = first.Connection.BeginTransaction();
        first.ExecuteNonQuery("update wh_employee set name='赵医生' where id=1", CommandType.Text, null, trans);
        first.ExecuteNonQuery("update wh_employee set name='钱护士' where id=2", CommandType.Text, null, trans);
        trans.Commit();
        first.Connection.Close();
        SqlConnection conn = new MSqlCommand().Connection;
        trans = conn.BeginTransaction();
        // A second MSqlCommand given conn and trans runs on the caller's connection, so the
        // rollback also undoes this delete.
        new MSqlCommand().ExecuteNonQuery("delete from wh_employee", CommandType.Text, null, trans, conn);
        trans.Rollback();
        conn.Close();
        DataTable names = new MSqlCommand().ExecuteDataSet("select name from wh_employee order by id", null, "table1").Tables[0];
        // Both committed renames remain, and the rolled-back delete left both rows in place.
        Assert.Equal("赵医生,钱护士", string.Join(",", names.Rows.Cast<DataRow>().Select(r => r[0])));
    }

    [Fact]
    public void LoginShowsThePlatformsErrorOrTheNetworkMessage()
    {
        Assert.Equal("doctor", (string)Login()["UID"]);
        Assert.Null(Ui.Do(() => PayMentBLL.Login("doctor", "wrong")));
        Assert.Equal(new[] { "用户名或密码错误" }, Ui.Messages());
        // Nothing listens on a fresh free port, which produces the network message instead of a
        // platform error.
        PayMentBLL.BaseUrl = "http://127.0.0.1:" + FreePort() + "/api";
        Assert.Null(Ui.Do(() => PayMentBLL.Login("doctor", "123456")));
        Assert.Equal(new[] { "请您检查网络是否畅通，或稍后再试！" }, Ui.Messages());
    }

    [Fact]
    public void FormLogsInAndAppliesForTheChargeItWasStartedWith()
    {
        // With BaseUrl emptied, the post still reaches the platform through the form.
        PayMentBLL.BaseUrl = "";
        // The embedded quotes check that they survive into the posted JSON unchanged.
        new MSqlCommand().ExecuteNonQuery("update hz_log set narrate = '牙齿\"不齐\"'");
        Form1 form = Ui.Do(() => { Form1 f = new Form1("1"); f.Show(); return f; });
        Ui.Do(() => { Ui.Get<TextBox>(form, "txtUser").Text = "doctor"; Ui.Get<TextBox>(form, "txtPass").Text = "123456"; });
        Ui.Click(form, "btnAsk");
        Assert.Equal(new[] { "申请成功！" }, Ui.Messages());
        // The form closes itself after a successful application.
        Assert.True(Ui.Do(() => form.IsDisposed));
        JObject sent = JObject.Parse(File.ReadAllText(Path.Combine(applications, "1.json")));
        Assert.Equal("王小明", (string)sent["PatientName"]);
        Assert.Equal("12000.00", (string)sent["TotalPrice"]);
        Assert.Equal("张医生", (string)sent["DoctorName"]);
        Assert.Equal("李护士", (string)sent["NurseName"]);
        JToken item = sent["PayServiceList"][0];
        Assert.Equal("颗|隐形矫治|6000.00|2.00|100|正畸", string.Join("|", item["Unit"], item["ServiceName"], item["Price"], item["Number"], item["Discount"], item["DictDetailName"]));
        JToken record = sent["CaseList"][0];
        Assert.Equal("1001_1|初诊|张医生|牙齿\"不齐\"", string.Join("|", record["CaseCode"], record["CaseType"], record["DoctorName"], record["MainSuit"]));
        Assert.Equal("0:11,12,23:牙列拥挤|2:11:错颌畸形|4:34,35:隐形矫治|3::矫治两年",
            string.Join("|", ((JArray)record["CaseItemList"]).Select(i => i["Type"] + ":" + i["ToothPlace"] + ":" + i["Content"])));
    }

    /// <summary>
    /// Each change breaks exactly one requirement: Ask then returns false, shows exactly that
    /// message and posts nothing.
    /// </summary>
    [Theory]
    [InlineData("delete from sf_main", "收费未查找到！")]
    [InlineData("update sf_main set sf_fs = null", "当前收费方式与是否收费不明确！")]
    [InlineData("update sf_main set issf = '1'", "当前必须为未收费，并且收费方式必须选择为牙分期！")]
    [InlineData("delete from hz_invalid", "患者未找到！")]
    [InlineData("delete from sf_submx", "收费明细未找到！")]
    [InlineData("delete from hz_log", "申请分期的患者必须要有病历且必须含有检查、诊断、治疗过程！")]
    [InlineData("delete from hz_check; delete from hz_diagnose; delete from hz_cure; delete from hz_plan", "申请分期的患者病历中必须要有检查、诊断、治疗过程！")]
    public void AskRefusesAnIncompleteChargeWithoutPosting(string change, string message)
    {
        JObject login = Login();
        new MSqlCommand().ExecuteNonQuery(change);
        Assert.False(Ui.Do(() => PayMentBLL.Ask(login, 1)));
        Assert.Equal(new[] { message }, Ui.Messages());
        Assert.False(Directory.Exists(applications));
    }

    [Fact]
    public void AskShowsThePlatformsRefusal()
    {
        JObject login = Login();
        // The platform's refusal code and text are both shown in the message.
        login["AccessToken"] = "expired";
        Assert.False(Ui.Do(() => PayMentBLL.Ask(login, 1)));
        Assert.Equal(new[] { "申请出错： 1002 -- AccessToken无效，请重新登录" }, Ui.Messages());
    }

    [Fact]
    public void ToothPositionsTakeTheQuadrantDropRepeatsAndMapDeciduousTeeth()
    {
        // The quadrant becomes the first digit and a repeated tooth is dropped, so "121" in
        // quadrant 1 gives "11,12,". Roman numerals in quadrant 4 map to 7x, and DBNull gives an
        // empty string.
        Assert.Equal("11,12,", PayMentBLL.YWValue(1, "121"));
        Assert.Equal("71,72,", PayMentBLL.YWValue(4, "ⅠⅡ"));
        Assert.Equal("", PayMentBLL.YWValue(2, DBNull.Value));
    }
}
