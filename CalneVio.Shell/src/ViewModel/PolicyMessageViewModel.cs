/*
 * Information dialog that shows an IT policy message under a fixed policy title, with a single OK
 * button. The caller's text becomes the explanation. CloseView lets code dismiss the dialog by
 * clearing IsValid and raising CloseNow when it has a handler.
 */
using System;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    class PolicyMessageViewModel : DesktopDialogViewModel
    {
        #region Constructor

        public PolicyMessageViewModel(String messageText)
        {
            Buttons.Add(new DialogButton(Language.Ok, PromptResult.Ok));

            Image = @"/CalneVio;Component/Resources/info.png";

            Title = Resources.Language.ProductName;
            MessageText = Resources.Language.ITPolicyTitle;
            ExplanationText = messageText;
        }
        #endregion


        public void CloseView()
        {
            IsValid = false;

            if (CloseNow != null)
            {
                CloseNow(this, null);
            }
        }
    }
};
