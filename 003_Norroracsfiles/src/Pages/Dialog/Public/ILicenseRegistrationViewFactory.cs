/*
 * Factory contract whose single method returns a LicenseRegistrationViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ILicenseRegistrationViewFactory
    {
        LicenseRegistrationViewModel CreateLicenseRegistrationViewModel();
    }
}
