/*
 * Checks the view-model helpers. RelayCommand consults its predicate on every CanExecute call, and
 * RelayCommand<bool> converts a string parameter before running its action. The localization
 * lookups fall back to the key when it is unknown, and BaseViewModel.SetProperty raises
 * PropertyChanged only when the value actually changes.
 */
using System.Collections.Generic;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;
using Xunit;

namespace IDUserControlLib.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void RelayCommandRunsItsActionOnlyWhenAllowed()
        {
            object received = null;
            bool allowed = false;
            // The predicate closes over the local allowed, so changing that local changes
            // CanExecute without rebuilding the command.
            var command = new RelayCommand(o => received = o, o => allowed);

            Assert.False(command.CanExecute("x"));
            allowed = true;
            Assert.True(command.CanExecute("x"));
            command.Execute("x");
            Assert.Equal("x", received);
        }

        [Fact]
        public void TypedRelayCommandConvertsTheXamlStringParameter()
        {
            bool? received = null;
            var command = new RelayCommand<bool>(b => received = b);
            // The parameter arrives as the string "True", as XAML would pass it, and the action
            // receives the bool true.
            command.Execute("True");
            Assert.True(received);
        }

        [Fact]
        public void LocalizationReturnsTheTextOrTheKeyWhenMissing()
        {
            Assert.Equal("{0} of {1} used", LocalizationUtility.GetLocalizationString("MSG_OF_USED"));
            // For an unknown key, GetLocalizedMessage returns the key itself.
            Assert.Equal("NO_SUCH_KEY", LocalizationUtility.GetLocalizedMessage("NO_SUCH_KEY"));
            // A key the service's shared strings hold reads the same text on both sides.
            Assert.Equal(IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_LOG_ACT_CANCELLED"),
                LocalizationUtility.GetLocalizationString("MSG_LOG_ACT_CANCELLED"));
            // This rules out both lookups above matching simply because each returned the key
            // unchanged.
            Assert.NotEqual("MSG_LOG_ACT_CANCELLED", LocalizationUtility.GetLocalizationString("MSG_LOG_ACT_CANCELLED"));
        }

        private class SampleViewModel : BaseViewModel
        {
            private string name;
            public string Name { get => name; set => SetProperty(ref name, value); }
        }

        [Fact]
        public void SettingAPropertyRaisesPropertyChangedOnce()
        {
            var vm = new SampleViewModel();
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            vm.Name = "a";
            // Setting the same value again raises nothing, so the list holds exactly one name.
            vm.Name = "a";
            Assert.Equal(new[] { "Name" }, raised);
        }
    }
}
