using System.Windows;
using BriveDor.ViewModels.LoginProcess;

namespace BriveDor.Views.Windows.Login
{
    /// <summary>Asks for the two-step verification code; _status tells whether the code was accepted.</summary>
    public partial class OTPVerifyWindow : Window
    {
        public bool _status;

        public OTPVerifyWindow(string mailId, string otpType)
        {
            InitializeComponent();
            OTPVerifyViewModel viewModel = new OTPVerifyViewModel(mailId, otpType);
            viewModel.OTPWindowCloseReceived += status =>
            {
                _status = status;
                Dispatcher.Invoke(Close);
            };
            DataContext = viewModel;
        }
    }
}
