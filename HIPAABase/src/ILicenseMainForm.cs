using System.Windows.Forms;

namespace HIPAABase
{
    /// <summary>
    /// This interface is used for Automated method only.
    /// </summary>
    public interface ILicenseMainForm
    {
        /// <summary>
        /// The form that the automated run shows, hides or closes through the members below.
        /// </summary>
        Form MainForm { get; }
        void Close();
        void Hide();
        void Show();
        void Activate();
        void SetVisibleElements();
    }
}
