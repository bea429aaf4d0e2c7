using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Runs the forms on one UI thread, as the programs do, and closes each message box it shows,
/// keeping its text.
/// </summary>
static class Ui
{
    static Form host;
    static readonly List<string> messages = new List<string>();

    static Ui()
    {
        ManualResetEvent ready = new ManualResetEvent(false);
        Form made = null;
        Thread thread = new Thread(() =>
        {
            made = new Form();
            IntPtr handle = made.Handle;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    lock (messages) messages.Add(Get<string>(f, "msgbox_text"));
                    f.Close();
                }
            };
            timer.Start();
            ready.Set();
            Application.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        ready.WaitOne();
        host = made;
    }

    public static T Do<T>(Func<T> f) { return (T)host.Invoke(f); }
    public static void Do(Action a) { host.Invoke(a); }

    /// <summary>The private field of a form, such as one of its controls.</summary>
    public static T Get<T>(object o, string name)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new MissingFieldException(name);
    }

    public static void Click(object form, string button) { Do(() => Get<Button>(form, button).PerformClick()); }

    /// <summary>Waits until the condition, checked on the UI thread, holds.</summary>
    public static bool WaitFor(Func<bool> condition, int ms = 10000)
    {
        for (int waited = 0; waited < ms; waited += 100)
        {
            if (Do(condition)) return true;
            Thread.Sleep(100);
        }
        return false;
    }

    /// <summary>The texts of the message boxes shown since the last call.</summary>
    public static List<string> Messages()
    {
        lock (messages)
        {
            List<string> shown = messages.ToList();
            messages.Clear();
            return shown;
        }
    }

    /// <summary>Closes every form the tests opened.</summary>
    public static void CloseAll() { Do(() => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != host).ToList()) f.Close(); }); }

    public static List<Form> OpenForms() { return Do(() => Application.OpenForms.Cast<Form>().ToList()); }
}
