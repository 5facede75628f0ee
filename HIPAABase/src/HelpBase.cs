using System.Windows.Forms;

namespace HIPAABase
{
    /// <summary>
    /// Opens topics of the program's help file.
    /// </summary>
    public class HelpBase
    {
        protected static string _helpPath;

        public static void ShowHelp(Control control, string topic)
        {
            Help.ShowHelp(control, _helpPath, HelpNavigator.Topic, topic);
        }
    }
}
