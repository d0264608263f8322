using System;
using System.Windows;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    /// <summary>Moves the adopt-PC window to another step (the step view model's type).</summary>
    public delegate void ChangeViewEventHandler(Type viewModelType);

    /// <summary>Asks the adopt-PC window to close.</summary>
    public delegate void CloseWindowEventHandler(Window window);

    /// <summary>Asks for the private encryption key view after the computer was adopted.</summary>
    public delegate void ShowPvtKeyViewHandler();

    /// <summary>A step of the adopt-PC window; AdoptPCWindowViewModel follows its requests.</summary>
    public interface IAdoptViewModel
    {
        event ChangeViewEventHandler ChangeView;
        event CloseWindowEventHandler CloseWindow;
        event ShowPvtKeyViewHandler ShowPvtKeyViewFromAdopt;
    }
}
