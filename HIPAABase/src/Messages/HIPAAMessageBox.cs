/*
 * Maps the program's own icon kinds onto the standard Windows message box icons and shows an
 * OK-only box, returning its DialogResult. ShowWarning and ShowError fix the icon and supply a
 * default caption.
 */
using System.Windows.Forms;

namespace HIPAABase.Messages
{
    /// <summary>
    /// The program's message boxes, shown through the system message box.
    /// </summary>
    public static class HIPAAMessageBox
    {
        public static DialogResult Show(string text, string caption, HIPAAMessageIcons icon)
        {
            MessageBoxIcon boxIcon;
            // Several kinds share one system icon: OK and Information give Information, RevokedKey
            // gives Error, and NoConnection gives Warning. Any other value shows no icon.
            switch (icon)
            {
                case HIPAAMessageIcons.OK:
                case HIPAAMessageIcons.Information:
                    boxIcon = MessageBoxIcon.Information;
                    break;
                case HIPAAMessageIcons.Error:
                case HIPAAMessageIcons.RevokedKey:
                    boxIcon = MessageBoxIcon.Error;
                    break;
                case HIPAAMessageIcons.NoConnection:
                case HIPAAMessageIcons.Warning:
                    boxIcon = MessageBoxIcon.Warning;
                    break;
                case HIPAAMessageIcons.Question:
                    boxIcon = MessageBoxIcon.Question;
                    break;
                default:
                    boxIcon = MessageBoxIcon.None;
                    break;
            }
            // Only an OK button is offered whatever the icon is, Question included.
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, boxIcon);
        }

        public static DialogResult ShowWarning(string text, string caption = "Warning")
        {
            return Show(text, caption, HIPAAMessageIcons.Warning);
        }

        public static DialogResult ShowError(string text, string caption = "Error")
        {
            return Show(text, caption, HIPAAMessageIcons.Error);
        }
    }
}
