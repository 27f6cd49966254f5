/*
 * Per-client settings asset holding the debug UI flag, the language, the save switch and a build
 * hash, with a check that the asset is unique.
 */
using UnityEngine;
using aldetor.debug;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/ClientInfo")]
    public class ClientInfoConfig : ScriptableObject, ISanityCheck
    {
        public bool ShowDebugUI;
        public SupportedLanguages Language;
        public bool DontSave;
        public string BuildHash;

        public bool DoSanityCheck()
        {
            bool result = true;

            ClientInfoConfig[] configs = Resources.LoadAll<ClientInfoConfig>("");
            // Searches all of Resources. Finding no asset at all is not reported.
            if (configs.Length > 1)
            {
                Debug.LogWarning("Found multiple ClientInfo Configs!", this);
                result = false;
            }

            return result;
        }
    }
}
