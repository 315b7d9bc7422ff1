/*
 * Builds the control from its markup at construction; no other logic.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    public partial class SendDeviceLog
    {
        public SendDeviceLog()
        {
            InitializeComponent();
        }
    }
}
