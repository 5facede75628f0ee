/*
 * Points the shared HelpBase help path at the compiled help file in the application's Help folder.
 */
#region Using Directives
using System.Windows.Forms;
using HIPAABase;
#endregion

namespace IxreNix.CoreServerAdmin.Models
{
    class HelpRTS : HelpBase
    {
        public static void SetHelp()
        {
            HelpBase._helpPath = Application.StartupPath + @"\Help\IxreNixRealTimeServer.chm";
        }
    }
}
