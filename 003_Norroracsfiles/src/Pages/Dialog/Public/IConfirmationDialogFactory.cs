/*
 * Factory contract whose single method returns a ConfirmationDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IConfirmationDialogFactory
    {
        ConfirmationDialogViewModel CreateConfirmationDialog();
    }
}
