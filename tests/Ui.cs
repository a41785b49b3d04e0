/*
 * Plays the user's part for the tests. Run queues each body to one background STA thread and
 * rethrows its first error; Start, called inside a body, swaps standard input for a queue that
 * Scan feeds, shows MainForm and starts a 20 ms timer that answers visible message boxes with
 * Answer, records their text in Messages, and hands an open edit dialog once to OnEdit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alnotor.BS.Tests
{
    /// <summary>
    /// Drives the program as a user does: MainForm shown, scans typed on standard input,
    /// message boxes and the edit dialog answered while they are open.
    /// </summary>
    static class Ui
    {
        public static readonly List<string> Messages = new List<string>();
        public static DialogResult Answer;
        public static Action<EditDecoderForm> OnEdit;
        /// <summary>
        /// Start makes a new queue for each form, so a reader thread of an earlier form stays
        /// blocked on the old queue and sees no later scans.
        /// </summary>
        static BlockingCollection<string> scans;
        static Exception error;

        public static string PathOf(string file)
        {
            // CodeBase is a URI, so LocalPath turns it into a file path beside MainForm's
            // assembly.
            return Path.Combine(Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath), file);
        }

        // Mono posts every Windows Forms callback to the thread that first used Windows Forms:
        // all tests run on that one thread, as the program runs on its one UI thread.
        static readonly BlockingCollection<Action> bodies = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action body in bodies.GetConsumingEnumerable())
                    body();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Reset()
        {
            File.Delete(PathOf("barcodesettings.xml"));
            File.Delete(PathOf("barcodesettings.log"));
        }

        public static void WriteSettings(string encodings)
        {
            File.WriteAllText(PathOf("barcodesettings.xml"),
                "<BarcodeSettings xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><Encodings>" +
                encodings + "</Encodings></BarcodeSettings>");
        }

        public static string Field(string name, string type, string value)
        {
            // xsi:type fixes the runtime type of the object-typed Value: Field("MinimumLength",
            // "int", "150") reads back as the int 150, not as a string.
            return string.Format("<FieldValue><FieldName>{0}</FieldName><Value xsi:type='xsd:{1}'>{2}</Value></FieldValue>", name, type, value);
        }

        public static void Run(Action body)
        {
            error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            bodies.Add(() =>
            {
                try { body(); }
                catch (Exception ex) { error = error ?? ex; }
                done.Set();
            });
            // A modal window that nobody answers ends here as a timeout instead of hanging the
            // run.
            Assert.True(done.WaitOne(30000), "timed out");
            if (error != null)
                throw new Exception(error.Message, error);
        }

        public static MainForm Start()
        {
            scans = new BlockingCollection<string>();
            // Must come before new MainForm: the stub Reader hands Console.In to its thread in its
            // constructor.
            Console.SetIn(new ScanReader(scans));
            Messages.Clear();
            Answer = DialogResult.OK;
            OnEdit = null;
            // A Windows Forms timer ticks through this thread's message loop, which keeps running
            // inside modal dialogs and message boxes, so it can answer them while the body is
            // blocked in one.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 20;
            timer.Tick += delegate { AnswerOpenForms(); };
            timer.Start();
            MainForm form = new MainForm();
            form.FormClosed += delegate { timer.Dispose(); };
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static void Scan(string line)
        {
            scans.Add(line);
        }

        public static T Get<T>(Control parent, string name) where T : Control
        {
            // Find searches all descendants; an unknown name throws on [0] instead of giving null.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>The edit dialog's control of the decoder's property name.</summary>
        public static T Field<T>(Form edit, string property) where T : Control
        {
            foreach (Control c in Get<Panel>(edit, "editPanel").Controls)
                if (c.Tag is PropertyInfo && ((PropertyInfo)c.Tag).Name == property)
                    return (T)c;
            return null;
        }

        public static string Label(Form edit, Control field)
        {
            Control.ControlCollection controls = Get<Panel>(edit, "editPanel").Controls;
            // Takes the control just before the field, so each label must be added right before
            // its field.
            return controls[controls.IndexOf(field) - 1].Text;
        }

        public static Decoder Edit(MainForm form, int index, Action<EditDecoderForm> onEdit)
        {
            ListBox list = Get<ListBox>(form, "decodersList");
            list.SelectedIndex = index;
            OnEdit = onEdit;
            Get<Button>(form, "editButton").PerformClick();
            return (Decoder)list.Items[index];
        }

        /// <summary>Unchecks Enabled in the decoder's edit dialog and clicks "Ок".</summary>
        public static Decoder Disable(MainForm form, int index)
        {
            return Edit(form, index, edit =>
            {
                Field<CheckBox>(edit, "Enabled").CheckState = CheckState.Unchecked;
                Get<Button>(edit, "okButton").PerformClick();
            });
        }

        public static void WaitFor(Func<bool> done)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            // Returns quietly at the deadline; the caller's next assertion reports what did not
            // arrive.
            while (!done() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static void AnswerOpenForms()
        {
            // Copied first, because answering a form closes it and changes OpenForms during the
            // loop.
            Form[] open = new Form[Application.OpenForms.Count];
            ((System.Collections.ICollection)Application.OpenForms).CopyTo(open, 0);
            foreach (Form f in open)
            {
                if (!f.Visible || f.DialogResult != DialogResult.None)
                    continue;
                if (f.GetType().Name == "MessageBoxForm")
                {
                    // Mono's message box keeps its text in msgbox_text.
                    Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    // Setting DialogResult on a modal form closes it and returns that value to the
                    // blocked caller.
                    f.DialogResult = Answer;
                }
                else if (f is EditDecoderForm && OnEdit != null)
                {
                    Action<EditDecoderForm> act = OnEdit;
                    EditDecoderForm edit = (EditDecoderForm)f;
                    // Cleared before the callback runs, so later ticks do not hand the same dialog
                    // over again.
                    OnEdit = null;
                    // Not inside the timer's tick: the message boxes that act opens get answered.
                    edit.BeginInvoke((MethodInvoker)delegate
                    {
                        try
                        {
                            act(edit);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                            // Cancel closes the dialog so the body can go on and Run reports the
                            // error.
                            edit.DialogResult = DialogResult.Cancel;
                        }
                    });
                }
            }
        }

        class ScanReader : TextReader
        {
            private BlockingCollection<string> lines;
            public ScanReader(BlockingCollection<string> lines) { this.lines = lines; }
            /// <summary>
            /// Take blocks until Scan adds a line and never returns null, so the stub's read loop
            /// never ends on its own.
            /// </summary>
            public override string ReadLine() { return lines.Take(); }
        }
    }
}
