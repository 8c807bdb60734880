// Shared by the test projects, which link this file: runs an action on a window's thread with a bounded wait,
// and ends a UI thread's message loops.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Comu
{
    public static class Fil
    {
        /// <summary>Runs accio on the thread of control and waits for it a bounded time; a window that blocks it is named.</summary>
        public static void AlFil(Control control, Action accio)
        {
            IAsyncResult resultat = control.BeginInvoke(accio);
            Assert.True(resultat.AsyncWaitHandle.WaitOne(60000), "The UI thread is blocked; open windows: "
                + string.Join(", ", Application.OpenForms.Cast<Form>().ToList().Where(f => f.Visible).Select(Descriure)));
            control.EndInvoke(resultat);
        }

        /// <summary>Ends the message loops of the UI thread fil (a modal window's loop ends at each quit, the thread's at the
        /// last), so that the unload of the tests' AppDomain does not have to abort it: that abort can hang the test host.</summary>
        public static void Acabar(Control control, Thread fil)
        {
            for (int i = 0; i < 10 && fil.IsAlive; i++)
            {
                control.BeginInvoke((MethodInvoker)Application.ExitThread);
                fil.Join(3000);
            }
        }

        private static string Descriure(Form finestra)
        {
            FieldInfo text = finestra.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return finestra.GetType().Name + " '" + finestra.Text + "'" + (text == null ? "" : " " + text.GetValue(finestra));
        }
    }
}
