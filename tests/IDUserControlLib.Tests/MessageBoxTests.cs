/*
 * Shows an AutoClose information box from BriveDorMessageBoxForm outside a WPF application, and
 * expects Show to return true.
 */
using IDUserControlLib.ViewModels.MessageBoxServices;
using Xunit;

namespace IDUserControlLib.Tests
{
    public class MessageBoxTests
    {
        [Fact]
        public void AutoCloseBoxShowsWithoutWpfAndClosesItselfAsConfirmed()
        {
            Assert.True(BriveDorMessageBoxForm.Show("Backup set saved.", PopupType.Information, WindowType.AutoClose));
        }
    }
}
