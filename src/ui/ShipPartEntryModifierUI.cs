/*
 * Shows one modifier tier line of a ship part entry: a filled star when the tier is unlocked, plus
 * its description text.
 */
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ShipPartEntryModifierUI : MonoBehaviour
    {
        public GameObject FilledStar;
        public Text Text;

        public void SetUnlocked(bool _val)
        {
            FilledStar.SetActive(_val);
        }

        public void SetText(string _text)
        {
            Text.text = _text;
        }
    }
}
