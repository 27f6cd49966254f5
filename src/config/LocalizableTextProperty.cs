/*
 * Stores one string per language in Texts, indexed by the integer value of SupportedLanguages.
 * LocalizedText reads the slot for ClientInfoManager's current language.
 */
using System;
using UnityEngine;

namespace aldetor.config
{
    [Serializable]
    public class LocalizableTextProperty
    {
        public string[] Texts;
        public int DataVersion;

        /////////////////////////////////////////////////
        // Methods

        public void AddText(SupportedLanguages _language, string _text)
        {
            int index = (int)_language;

            if (Texts == null)
            {
                // A fresh array leaves the slots below index null. Only the growth branch below
                // fills gaps with empty strings.
                Texts = new string[index + 1];
            }
            if (Texts.Length <= index)
            {
                // Example: with a length of 2 and an index of 4, the new array has length 5, slots
                // 0–1 are copied, slots 2–3 are empty, and slot 4 is then written.
                string[] newTexts = new string[index + 1];
                for (int i = 0; i <= index; ++i)
                {
                    if (i < Texts.Length)
                    {
                        newTexts[i] = Texts[i];
                    }
                    else
                    {
                        newTexts[i] = string.Empty;
                    }
                }
                Texts = newTexts;
            }

            Texts[index] = _text;
        }

        public string GetText(SupportedLanguages _language)
        {
            int index = (int)_language;

            // A language beyond the array gives string.Empty instead of an exception.
            if (Texts != null && index < Texts.Length)
            {
                return Texts[index];
            }

            return string.Empty;
        }

        /////////////////////////////////////////////////
        // Properties

        public string LocalizedText
        {
            get { return GetText(ClientInfoManager.Instance.Language); }
        }
    }
}
