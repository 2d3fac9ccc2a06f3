/*
 * Sets IsLatestVersion to false when the latest version reported by WebInfoManager is newer than
 * the running version. The check is started from the constructor by an async void method and is
 * not awaited. The property therefore starts true and may flip later, raising a change
 * notification when it does.
 */
using Stylet;
using System;
using NorroRa.Models.Http;

namespace NorroRa.Models {
    public class LatestVersionChecker : PropertyChangedBase {
        private VersionInfoManager _versionInfoManager;

        private WebInfoManager _webInfoManger;

        private bool _isLatestVersion = true;
        public bool IsLatestVersion {
            get { return _isLatestVersion; }
            set {
                SetAndNotify(ref _isLatestVersion, value);
            }
        }

        public LatestVersionChecker(VersionInfoManager versionInfoManager) {
            _versionInfoManager = versionInfoManager;
            Initialize();
        }

        private async void Initialize() {
            _webInfoManger = await WebInfoManager.GetWebInfoManagerAsync();
            CheckIfLatestVersion();
        }

        private void CheckIfLatestVersion() {
            Version currentVersion = _versionInfoManager.CurrentVersion;

            // Only ever moves the flag to false; nothing here sets it back to true.
            if (_webInfoManger.LatestWebInfo.LatestVersion.IsNewerThan(currentVersion)) {
                IsLatestVersion = false;
            }
        }

    }
}
