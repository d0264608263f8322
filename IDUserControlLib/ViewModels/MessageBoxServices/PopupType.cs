/*
 * Names the kind of message box. There are only five distinct values, 0 to 4, and every other name
 * is an alias of one of them, so aliases compare equal. A switch may list only one name per value,
 * and ToString on an alias may return any of the names that share its value.
 */
namespace IDUserControlLib.ViewModels.MessageBoxServices
{
    /// <summary>
    /// Kind of message box. The callers name the same kind in several ways; those names share one value.
    /// </summary>
    public enum PopupType
    {
        Information = 0,
        INFORMATION = Information,
        information = Information,
        Info = Information,
        INFO = Information,
        InfoPopup = Information,
        InformationPopup = Information,
        INFORMATION_MESSAGE = Information,
        MsgInformation = Information,
        InformationWindow = Information,
        InformationType = Information,
        Ok = Information,
        OK = Information,
        OkButton = Information,
        /// <summary>
        /// Because RestoreSummary is Information, a summary box gets the "Information" caption.
        /// </summary>
        RestoreSummary = Information,

        Warning = 1,
        Alert = Warning,
        AlertMessage = Warning,

        Error = 2,
        ERROR = Error,
        ErrorType = Error,
        ErrorMessageBox = Error,
        ERROR_ALERT = Error,
        Failure = Error,
        Danger = Error,

        Question = 3,
        QUESTION = Question,
        question = Question,
        QuestionWindow = Question,
        QuestionType = Question,
        QUESTION_MESSAGE = Question,
        YESNO = Question,
        INFOYESNO = Question,
        /// <summary>
        /// WarningYesNo is a Question, not a Warning, so it gets the "Confirm" caption and Yes/No
        /// buttons.
        /// </summary>
        WarningYesNo = Question,
        CONFIRMATION = Question,
        CONFIRMATION_YESNO = Question,
        TwoButton = Question,

        /// <summary>Yes / No / Cancel.</summary>
        ThreeButton = 4
    }
}
