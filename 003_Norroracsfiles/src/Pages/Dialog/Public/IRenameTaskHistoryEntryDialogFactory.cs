/*
 * Factory contract whose single method returns a RenameTaskHistoryEntryDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface IRenameTaskHistoryEntryDialogFactory
    {
        RenameTaskHistoryEntryDialogViewModel CreateRenameTaskHistoryEntryDialog();
    }
}
