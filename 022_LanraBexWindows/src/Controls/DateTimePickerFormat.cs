/*
 * Names four date-time picker display formats: long, short, time and custom.
 */
namespace LanraBex.Windows.Controls
{
    public enum DateTimePickerFormat
    {
        Long,
        Short,
        Time,
        Custom
    }
}
