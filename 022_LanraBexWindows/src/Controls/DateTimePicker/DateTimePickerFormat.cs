/*
 * Four picker formats, numbered in order: Long is 0 and Custom is 3.
 */
namespace LanraBex.Windows.Controls.DateTimePicker
{
    public enum DateTimePickerFormat
    {
        Long,
        Short,
        Time,
        Custom
    }
}
