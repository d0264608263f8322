namespace BriveDor.Views.UserControls.Custom_Controls.MultiSelectTextBox
{
    /// <summary>An entry of a multi-select text box: the text it shows and whether it is valid.</summary>
    public interface IMultiSelctTextBoxData
    {
        string DisplayText { get; }
        bool isValid { get; set; }
    }
}
