using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    /// <summary>
    /// Windows Forms (net48 under Mono, on the X display xvfb-run gives).
    /// </summary>
    public class DialogAndWindowPlacementTests
    {
        /// <summary>
        /// A form inside which a button sits is found from the button and moved to screen 1, out of
        /// its minimized state and back; a screen that does not exist is refused; the right third
        /// of the primary screen is taken. Then the yes/no dialog opens with its
        /// two buttons, and answering Yes returns true.
        /// </summary>
        [Test]
        public void PlacesWindowsAndAsksYesNo()
        {
            using (var form = new Form { Bounds = new Rectangle(10, 10, 200, 100) })
            {
                var panel = new Panel();
                var button = new Button();
                panel.Controls.Add(button);
                form.Controls.Add(panel);
                Assert.AreSame(form, WindowPositioning.GetWindow(button));

                Rectangle screen = Screen.AllScreens[0].Bounds;
                Assert.IsFalse(WindowPositioning.MoveToScreen(form, Screen.AllScreens.Length + 1));
                form.WindowState = FormWindowState.Minimized;
                Assert.IsTrue(WindowPositioning.MoveToScreen(form, 1));
                Assert.AreEqual(FormWindowState.Minimized, form.WindowState);
                form.WindowState = FormWindowState.Normal;
                Assert.AreEqual(screen, form.Bounds);

                Rectangle work = Screen.PrimaryScreen.WorkingArea;
                WindowPositioning.MoveToFirstScreenRight(form);
                Assert.AreEqual(new Rectangle(work.Right - work.Width / 3, work.Y, work.Width / 3, work.Height), form.Bounds);
            }

            bool? answer = null;
            var seen = new List<string>();
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                        foreach (Control control in open.Controls)
                            if (control is Button b)
                                seen.Add(b.Text);
                    foreach (Form open in Application.OpenForms)
                        foreach (Control control in open.Controls)
                            if (control is Button b && b.Text == "Yes")
                            {
                                timer.Stop();
                                b.PerformClick();
                                return;
                            }
                };
                timer.Start();
                answer = SimpleDialog.Ask("Delete the file report.txt?");
                timer.Dispose();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.IsTrue(thread.Join(TimeSpan.FromSeconds(30)), "the dialog was not answered");
            CollectionAssert.IsSupersetOf(seen, new[] { "Yes", "No" });
            Assert.AreEqual(true, answer);
        }
    }
}
