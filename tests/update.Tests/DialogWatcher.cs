/*
 * A background timer polls Application.OpenForms every 300 ms. Each visible form with a handle
 * whose type name has an answer is closed on its own thread with that result. _Answered ensures
 * each form is answered and counted once across ticks. Texts come from the private msgbox_text
 * field by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace update.Tests
{
    /// <summary>
    /// Answers the dialogs that a job opens while a test runs it: forms of the named types are
    /// closed with the given result, message boxes with OK, and the message boxes' texts are kept.
    /// </summary>
    sealed class DialogWatcher : IDisposable
    {
        readonly System.Threading.Timer _Timer;
        readonly Dictionary<string, DialogResult> _Answers = new Dictionary<string, DialogResult>();
        readonly HashSet<Form> _Answered = new HashSet<Form>();
        public readonly List<string> Messages = new List<string>();
        public int Answered;

        public DialogWatcher(params object[] formAndResult)
        {
            // Arguments come in pairs of type name and result; an odd count throws on
            // formAndResult[i + 1].
            for (int i = 0; i < formAndResult.Length; i += 2)
                _Answers[(string)formAndResult[i]] = (DialogResult)formAndResult[i + 1];
            _Answers["MessageBoxForm"] = DialogResult.OK;
            _Timer = new System.Threading.Timer(Tick, null, 300, 300);
        }

        void Tick(object state)
        {
            Form[] forms;
            // The collection can change while another thread enumerates it; a failed snapshot just
            // skips this tick.
            try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
            catch { return; }

            foreach (Form form in forms)
            {
                DialogResult result;
                if (!_Answers.TryGetValue(form.GetType().Name, out result) || !form.IsHandleCreated || !form.Visible)
                    continue;
                // Timer callbacks can overlap, so the set, the counter and the message list are
                // only touched under this lock.
                lock (_Answered)
                {
                    if (!_Answered.Add(form))
                        continue;
                    Answered++;
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null)
                        Messages.Add((string)text.GetValue(form));
                }
                // Closing has to run on the form's thread; if the form is already gone, the
                // failure is ignored.
                try { form.BeginInvoke((MethodInvoker)(() => { form.DialogResult = result; form.Close(); })); }
                catch { }
            }
        }

        public void Dispose()
        {
            _Timer.Dispose();
        }
    }
}
