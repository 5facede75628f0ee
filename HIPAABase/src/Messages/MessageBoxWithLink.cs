/*
 * Builds a small modal form in code with the message, a clickable link and an OK button, and
 * returns what ShowDialog returns. The using block disposes the form and its controls once it
 * closes.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace HIPAABase.Messages
{
    /// <summary>
    /// A message box whose link opens in the default browser.
    /// </summary>
    public static class MessageBoxWithLink
    {
        public static DialogResult ShowDialog(string text, string caption, string link)
        {
            using (Form form = new Form { Text = caption, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.CenterScreen })
            {
                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
                LinkLabel linkLabel = new LinkLabel { Text = link, AutoSize = true };
                linkLabel.LinkClicked += (sender, e) => Process.Start(new ProcessStartInfo("http://" + link) { UseShellExecute = true });
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                panel.Controls.AddRange(new Control[] { new Label { Text = text, AutoSize = true, MaximumSize = new System.Drawing.Size(400, 0) }, linkLabel, ok });
                form.Controls.Add(panel);
                form.AcceptButton = ok;
                // Returns OK when the OK button or Enter closes the form, and Cancel when the
                // close box does.
                return form.ShowDialog();
            }
        }
    }
}
