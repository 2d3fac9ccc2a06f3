/*
 * Factory contract whose single method returns a LicenseRegistrationEntryDialogViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ILicenseRegistrationEntryDialogFactory
    {
        LicenseRegistrationEntryDialogViewModel CreateLicenseRegistrationEntryDialog();
    }
}
