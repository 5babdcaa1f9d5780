/*
 * Wizard page contract: a title plus enter and exit hooks that return bool.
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
