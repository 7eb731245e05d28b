using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// The add-in keeps its state in statics (the log, the config path, the exporter), as does the
// session of the Revit stand-in, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A Revit session with an open project document holding one basic wall, floor, ceiling and roof
/// type, as the host starts one.
/// </summary>
internal class Session
{
    internal readonly Autodesk.Revit.ApplicationServices.Application App = new Autodesk.Revit.ApplicationServices.Application();
    internal readonly Document Document;
    internal readonly UIApplication UIApp;

    internal Session()
    {
        Document = App.NewProjectDocument("Project.rte");
        new WallType(Document, "Basic Wall", WallKind.Basic);
        new FloorType(Document, "Generic Floor");
        new CeilingType(Document, "Generic Ceiling");
        new RoofType(Document, "Generic Roof");
        UIApp = new UIApplication(App);
    }

    internal List<T> All<T>(Document document = null) where T : Element
    {
        return new FilteredElementCollector(document ?? Document).OfClass(typeof(T)).OfType<T>().ToList();
    }

    internal static void InTransaction(Document document, Action action)
    {
        using (Transaction transaction = new Transaction(document, "test"))
        {
            transaction.Start();
            action();
            transaction.Commit();
        }
    }
}

/// <summary>
/// Closes every message box shown while it lives and keeps their texts, as a person would read
/// and dismiss them.
/// </summary>
internal class MessageBoxes : IDisposable
{
    internal readonly List<string> Texts = new List<string>();
    private readonly System.Threading.Timer timer;

    internal MessageBoxes()
    {
        timer = new System.Threading.Timer(_ =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
            {
                lock (Texts)
                    Texts.Add((string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form));
                form.BeginInvoke((Action)form.Close);
            }
        }, null, 200, 200);
    }

    public void Dispose() { timer.Dispose(); }
}

/// <summary>
/// A web server on this machine that answers each request with what the callback gives for its
/// path and query, or 404 when it gives null.
/// </summary>
internal class Listener : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    internal readonly string Address;
    internal readonly List<string> Requests = new List<string>();

    internal Listener(Func<string, string> answer)
    {
        int port = new Random().Next(20000, 40000);
        Address = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Address + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    string request = context.Request.Url.PathAndQuery;
                    lock (Requests)
                        Requests.Add(request);
                    string text = answer(request);
                    context.Response.StatusCode = text == null ? 404 : 200;
                    byte[] body = Encoding.UTF8.GetBytes(text ?? "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }) { IsBackground = true }.Start();
    }

    internal int Port { get { return new Uri(Address).Port; } }

    public void Dispose() { listener.Close(); }
}

/// <summary>
/// Mono's WinForms wants one thread with a message loop, so every test that shows a form runs it
/// on this one thread.
/// </summary>
internal static class Forms
{
    private static readonly Control ui = start();

    private static Control start()
    {
        Control control = null;
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread thread = new Thread(() =>
        {
            control = new Control();
            control.CreateControl();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.WaitOne();
        return control;
    }

    internal static void OnUiThread(Action action)
    {
        Exception failure = null;
        ui.Invoke((Action)(() =>
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        }));
        if (failure != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>
    /// Shows the form that make gives and waits until it is closed.
    /// </summary>
    internal static void RunUntilClosed(Func<Form> make, int timeoutSeconds = 60)
    {
        ManualResetEvent closed = new ManualResetEvent(false);
        OnUiThread(() =>
        {
            Form form = make();
            form.FormClosed += (sender, e) => closed.Set();
            form.Show();
        });
        Assert.True(closed.WaitOne(timeoutSeconds * 1000), "the form did not close");
    }
}
