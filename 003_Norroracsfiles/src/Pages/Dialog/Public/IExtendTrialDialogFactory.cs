/*
 * Factory contract whose single method returns an ExtendTrialDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IExtendTrialDialogFactory
    {
        ExtendTrialDialogViewModel CreateExtendTrialDialog();
    }
}
