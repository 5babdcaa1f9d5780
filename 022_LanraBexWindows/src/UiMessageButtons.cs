/*
 * Button sets for message boxes, valued 0, 2, 3, 4 and -1; the alias members map other spellings
 * onto those same values.
 */
namespace LanraBex.Windows
{
    public enum UiMessageButtons
    {
        OKButton = 0,
        OKAndCancelButton = 2,
        YesNO = 3,
        YesNOCancel = 4,
        Null = -1,
        // Other spellings callers use for the members above
        OKCancel = OKAndCancelButton,
        OKAndCancel = OKAndCancelButton,
        OKAndCanel = OKAndCancelButton,
        YesNo = YesNO,
        YesOrNo = YesNO,
        YESANDNO = YesNO,
        OK = OKButton,
    }
}
