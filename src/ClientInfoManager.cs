/*
 * Lazily created singleton that exposes build and client settings read from the first
 * ClientInfoConfig asset found under Resources/Config.
 */
using aldetor.config;
using UnityEngine;

namespace aldetor {
    public class ClientInfoManager {
        private static ClientInfoManager instance;
        public static ClientInfoManager Instance {
            get {
                if (instance == null) {
                    instance = new ClientInfoManager();
                }
                return instance;
            }
        }

        private ClientInfoConfig clientConfig;

        private ClientInfoManager() {
            // Only the first asset found is used; clientConfig stays null when none is found.
            ClientInfoConfig[] clientConfigs = Resources.LoadAll<ClientInfoConfig>("Config");
            if (clientConfigs.Length > 0) {
                clientConfig = clientConfigs[0];
            }
        }

        public bool ShowDebugUI {
            get {
                // Always false, whatever the config holds.
                return false;
            }
        }

        public string BuildHash {
            get {
                // Each property reads the loaded config on every access.
                return clientConfig.BuildHash;
            }
        }

        public bool DontSave {
            get {
                return clientConfig.DontSave;
            }
        }

        public SupportedLanguages Language {
            get {
                return clientConfig.Language;
            }
        }
    }
}
