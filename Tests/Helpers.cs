using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    static class Helpers
    {
        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs a program's Main as the process would, through its entry point.</summary>
        public static int RunMain(Type programType, params string[] args)
        {
            return (int)programType.Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        /// <summary>Starts the stand-in server on a free loopback port over the data folder; returns its base url.</summary>
        public static string StartServer(string dataFolder)
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            new Thread(() => RunMain(typeof(StandInServer.Program), url, dataFolder)) { IsBackground = true }.Start();
            for (int i = 0; i < 100; i++)
            {
                try { new System.Net.WebClient().DownloadString(url + "up?access_token=x"); }
                catch (System.Net.WebException e) when (e.Response != null) { return url; }
                catch (System.Net.WebException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("the stand-in server did not start");
        }

        /// <summary>A private field of a form, such as one of its controls.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
        }

        /// <summary>The open form of that type, looked up from the form's own thread.</summary>
        public static T Open<T>() where T : Form
        {
            return Application.OpenForms.Cast<Form>().OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Runs a program (or a form) on this thread, while a timer on it takes the steps in turn: each step is tried
        /// every 100 ms until it returns true (a step that opens a dialog holds the next one back). Every open form
        /// is closed if the run has not ended after a minute.
        /// </summary>
        public static int Drive(Func<int> run, params Func<bool>[] steps)
        {
            int next = 0;
            bool busy = false;
            var started = DateTime.Now;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                if (DateTime.Now - started > TimeSpan.FromMinutes(1))
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToArray()) form.Close();
                    return;
                }
                if (busy || next == steps.Length) return;
                busy = true;
                try { if (steps[next]()) next++; }
                finally { busy = false; }
            };
            timer.Start();
            var result = run();
            timer.Dispose();
            Assert.True(DateTime.Now - started < TimeSpan.FromMinutes(1), "the program did not end by itself");
            Assert.Equal(steps.Length, next);
            return result;
        }

        /// <summary>
        /// Writes a workbook whose first sheet holds the rows; a null cell is left out of its row, and a string or a
        /// SharedStringItem goes into the shared string table.
        /// </summary>
        public static void WriteXlsx(string path, params object[][] rows)
        {
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook();
                var strings = wb.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable();
                var ws = wb.AddNewPart<WorksheetPart>();
                var data = new SheetData();
                for (int r = 0; r < rows.Length; r++)
                {
                    var row = new Row { RowIndex = (uint)(r + 1) };
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        var value = rows[r][c];
                        if (value == null) continue;
                        var cell = new Cell { CellReference = ((char)('A' + c)).ToString() + (r + 1) };
                        if (value is string || value is SharedStringItem)
                        {
                            strings.SharedStringTable.AppendChild(value as SharedStringItem ?? new SharedStringItem(new Text((string)value)));
                            cell.DataType = CellValues.SharedString;
                            cell.CellValue = new CellValue((strings.SharedStringTable.Count() - 1).ToString());
                        }
                        else
                        {
                            cell.CellValue = new CellValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        row.AppendChild(cell);
                    }
                    data.AppendChild(row);
                }
                ws.Worksheet = new Worksheet(data);
                var sheets = wb.Workbook.AppendChild(new Sheets());
                sheets.AppendChild(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Sheet1" });
            }
        }
    }

    /// <summary>
    /// Answers message boxes while it lives: a timer looks through Application.OpenForms and closes each
    /// message box with the answer that its text gets, and keeps the texts it saw.
    /// </summary>
    sealed class MessageBoxes : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        private readonly Func<string, DialogResult> answer;
        private readonly System.Threading.Timer timer;
        private static readonly FieldInfo TextField = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        public MessageBoxes(Func<string, DialogResult> answer = null)
        {
            this.answer = answer ?? (text => DialogResult.OK);
            timer = new System.Threading.Timer(Tick, null, 200, 200);
        }

        private void Tick(object state)
        {
            Form[] forms;
            try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { return; }
            foreach (var form in forms.Where(f => f.GetType().DeclaringType == typeof(MessageBox) && f.IsHandleCreated && f.Visible))
            {
                var text = (string)TextField.GetValue(form);
                lock (Seen)
                {
                    if (form.Tag != null) continue;
                    form.Tag = "answered";
                    Seen.Add(text);
                }
                var result = answer(text);
                form.BeginInvoke((Action)(() => form.DialogResult = result));
            }
        }

        public bool Saw(string text)
        {
            lock (Seen) return Seen.Any(s => s.Contains(text));
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
