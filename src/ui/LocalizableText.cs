using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// A Text whose localized template gets values filled in: ##1## takes the first argument,
    /// ##2## the second, and so on. Without a template the first argument is shown as it is.
    /// </summary>
    public class LocalizableText : MonoBehaviour
    {
        public Text Text;
        public LocalizableTextProperty Template;

        public void SetText(params object[] _args)
        {
            string text = Template.LocalizedText;
            if (string.IsNullOrEmpty(text))
            {
                text = "##1##";
            }
            for (int i = 0; i < _args.Length; i++)
            {
                text = text.Replace("##" + (i + 1) + "##", _args[i] != null ? _args[i].ToString() : string.Empty);
            }
            Text.text = text;
        }
    }
}
