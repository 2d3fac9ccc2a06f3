/*
 * Lets the user pick a sound file from a list and set its volume, rebuilding or re-voluming a
 * cached sound and raising SettingChanged on each change. InitializeSoundSetting has to run first,
 * because the initialized flag stops the setters from touching the sound manager while values
 * load. Volume is held twice, as a 0..1 float and a 0..100 string, and each one updates the other.
 * Text edits flow back only while the text box has focus, which stops the two from looping.
 */
using GongSolutions.Wpf.DragDrop;
using Stylet;
using System;
using System.Collections.Generic;
using NorroRa.Audio;
using NorroRa.Events;

namespace NorroRa.Pages
{
	public class SoundSettingViewModel : Screen
	{
		public event Action SettingChanged;

		private float originalVolume { get; set; }
		private string originalFileName { get; set; } = "";

		private IWindowManager windowManager;
		private IEventAggregator eventAggregator;
		private SoundManager soundManager;

		private bool initialized;
		public SoundManager.SoundType soundType;

		private string _soundName = "";
		public string SoundName {
			get {
				return _soundName;
			}
			set {
				SetAndNotify(ref _soundName, value);
			}
		}


		public BindableCollection<string> SoundFileNames { get; set; } = new BindableCollection<string>();

		private string _selectedSoundFileName = "";
		public string SelectedSoundFileName {
			get {
				return _selectedSoundFileName;
			}
			set {
				if (SetAndNotify(ref _selectedSoundFileName, value)) {
					OnSelectedFileSoundNameChanged();
				}
			}
		}


		private float _soundVolumeValue = 1;
		public float SoundVolumeValue {
			get {
				return _soundVolumeValue;
			}
			set {
				// Keeps two decimals: 0.456 becomes Math.Round(45.6) = 46, then 0.46. A write that
				// rounds to the current value changes nothing.
				value = (float)Math.Round(value * 100) / 100;

				if (SetAndNotify(ref _soundVolumeValue, value)) {
					OnSoundVolumeValueChanged();
				}
			}
		}

		private string _soundVolumeInputValue = "100";
		public string SoundVolumeInputValue {
			get {
				return _soundVolumeInputValue;
			}
			set {
				// Text that is not an integer is dropped and the old text stays. Numbers are
				// clamped to 0..100, so "150" is stored as "100" and 100 is passed on.
				if (int.TryParse(value, out int number)) {
					if (number < 0) {
						number = 0;
						value = "0";
					}

					if (number > 100) {
						number = 100;
						value = "100";
					}

					if (SetAndNotify(ref _soundVolumeInputValue, value)) {
						OnSoundVolumeValueInputChanged(number);
					}
				}
			}
		}

		private bool volumeInputHasFocus;

		public CachedSound Sound { get; set; }

		public SoundSettingViewModel() {
		}

		public SoundSettingViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, SoundManager soundManager) {
			this.windowManager = windowManager;
			this.eventAggregator = eventAggregator;
			this.soundManager = soundManager;
		}

		public void InitializeSoundSetting(List<string> availableFileNames, SoundManager.SoundType soundType, string soundName, string fileName, float volume) {
			// Cleared first so the setters below only store values. The explicit call at the end
			// then builds the sound once.
			initialized = false;

			SoundFileNames = new BindableCollection<string>(availableFileNames);
			this.soundType = soundType;

			SoundName = soundName;
			SelectedSoundFileName = fileName;
			SoundVolumeValue = volume;
			SetCurrentSettingsAsOriginalSettings();

			initialized = true;
			OnSelectedFileSoundNameChanged();
		}

		public void SetCurrentSettingsAsOriginalSettings() {
			originalFileName = SelectedSoundFileName;
			originalVolume = SoundVolumeValue;
		}

		private void OnSelectedFileSoundNameChanged() {
			if (initialized) {
				Sound = soundManager.CreateCachedSoundFromFileName(SelectedSoundFileName, SoundVolumeValue);
				SettingChanged?.Invoke();
			}
		}

		public void OnSoundVolumeValueChanged() {
			// The cast truncates, so 0.46 gives "46". This write reaches
			// OnSoundVolumeValueInputChanged, which ignores it unless the text box has focus.
			SoundVolumeInputValue = ((int)(SoundVolumeValue * 100)).ToString();

			if (initialized) {
				Sound?.SetVolume(SoundVolumeValue);
				SettingChanged?.Invoke();
			}
		}

		private void OnSoundVolumeValueInputChanged(int newValue) {
			if (!volumeInputHasFocus) {
				return;
			}

			SoundVolumeValue = newValue / 100f;
		}

		public void PlaySound() {
			if (Sound != null) {
				soundManager.PlayCachedSound(Sound);
			}
		}

		public void StopSound() {
			soundManager.Stop();
		}

		public void VolumeInputGotFocus() {
			volumeInputHasFocus = true;
		}

		public void VolumeInputLostFocus() {
			volumeInputHasFocus = false;
		}

		/// <summary>
		/// Compares the current choice with the sound the manager holds for soundType, not with the
		/// stored originals. If there is no sound for that type, the result is false.
		/// </summary>
		public bool CheckMatchesOriginalSettings() {
			bool matches = false;
			CachedSound soundChoice = soundManager.GetSound(soundType);

			if (soundChoice != null) {
				matches = SoundVolumeValue == soundChoice.Volume && SelectedSoundFileName == soundManager.GetSoundFileName(soundChoice);
			}

			return matches;
		}
	}
}
