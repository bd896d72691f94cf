/*
 * Tests share static settings, manifest files and the application's open forms, so the assembly
 * attribute below turns off parallel test runs. Dialogs polls the open forms on a Windows Forms
 * timer, answers the newest modal one once, and records its message text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Answers each message box that the code shows on this thread and keeps its text.
    sealed class Dialogs : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks only while this thread pumps messages, such as inside a
        /// modal dialog's loop or a DoEvents call.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 100 };

        public Dialogs(DialogResult answer)
        {
            Form answered = null;
            timer.Tick += (sender, e) =>
            {
                if (Application.OpenForms.Count == 0) return;
                Form form = Application.OpenForms[Application.OpenForms.Count - 1];
                // Remembering the last answered form stops a dialog that is still closing from
                // being recorded twice.
                if (!form.Modal || form == answered) return;
                answered = form;
                // Reads the non-public msgbox_text field when the form's type has one, and falls
                // back to the form's title otherwise.
                Texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text);
                // Setting DialogResult on a modal form closes it, and ShowDialog returns this
                // answer to the code under test.
                form.DialogResult = answer;
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
