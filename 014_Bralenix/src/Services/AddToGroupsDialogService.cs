/*
 * Closes the window it was given, setting its dialog result to true for OK or false for Cancel, so
 * the code that showed it can tell which button ended it.
 */
using System.Windows;

namespace Bralenix.Services
{
    public class AddToGroupsDialogService
    {
        private readonly Window _ownerWindow;

        public AddToGroupsDialogService(Window ownerWindow)
        {
            _ownerWindow = ownerWindow;
        }

        public void OnButtonOk()
        {
            _ownerWindow.DialogResult = true;
            _ownerWindow.Close();
        }

        public void OnButtonCancel()
        {
            _ownerWindow.DialogResult = false;
            _ownerWindow.Close();
        }
    }
}
