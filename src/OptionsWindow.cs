/*
 * An options screen. Enabling it loads the current volumes, version and device id into its
 * widgets. Slider callbacks push new volumes to AudioManager, and closing saves player data.
 */
using UnityEngine;

/// <summary>
/// Окно управления опций.
/// </summary>
public class OptionsWindow : Zenrivia.Window
{
    [SerializeField]
    private UISlider _sliderSfxVolume;

    [SerializeField]
    private UISlider _sliderMusicVolume;

    [SerializeField] 
    private UILabel _versionId;

    [SerializeField] 
    private UILabel _deviceId;

    public static string GetAppVersion()
    {
        // With bundle version 1.2 and build 45 this gives "1.2  #45", with two spaces; a null or
        // empty bundle version shows N/A instead.
        return string.Format("{0}  #{1}",
            !string.IsNullOrEmpty(DRARITEC.BuildUtils.BuildInfo.BundleVersion)
            ? DRARITEC.BuildUtils.BuildInfo.BundleVersion
            : "N/A",
            DRARITEC.BuildUtils.BuildInfo.BuildNumber);
    }

    void OnEnable()
    {
        _sliderSfxVolume.value = AudioManager.sfxVolume;
        _sliderMusicVolume.value = AudioManager.musicVolume;
        _versionId.text = GetAppVersion();
        _deviceId.text = WebManager.Id;
    }

    public void OnVolumeSfxChange()
    {
        AudioManager.SetSfxVolume(_sliderSfxVolume.value);
    }

    public void OnVolumeMusicChange()
    {
        AudioManager.SetMusicVolume(_sliderMusicVolume.value);
    }

    public override void Close()
    {
        base.Close();
        CoreData.Instance.SavePlayerData();
    }
}
