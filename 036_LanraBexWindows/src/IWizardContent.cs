/*
 * Defines a wizard page with a title and enter and exit hooks that return bool.
 */
namespace LanraBex.Windows
{
    public interface IWizardContent
    {
        string WizardContentTitle { get; set; }

        bool EnterPage(object initiator);
        bool ExitPage(object dataAccepter);
    }
}
