/*
 * Factory contract whose single method returns a SoundSettingViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ISoundSettingFactory
    {
        SoundSettingViewModel CreateSoundSetting();
    }
}
