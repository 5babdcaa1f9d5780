/*
 * Three view choices; LargeIcon is 0, so it is the default value.
 */
namespace LanraBex.Windows.SystemDialogControl
{
    public enum FileInfoView
    {
        LargeIcon,
        SmallIcon,
        Detail

    }
}
