/*
 * Each frame, shows the Active child while the sibling Button is interactable and the Deactive
 * child otherwise. Start applies the same rule once, so both children are correct before the first
 * Update.
 */
using UnityEngine;


namespace aldetor.ui {
  [RequireComponent(typeof(UnityEngine.UI.Button))]
  public class ButtonAwareTransform : MonoBehaviour {
    
    private UnityEngine.UI.Button button;


    public Transform Active;
    public Transform Deactive;

    
    private void Awake() {
      button = GetComponent<UnityEngine.UI.Button>();
    }
        
    private void Start(){
      Active.gameObject.SetActive(button.interactable);
      Deactive.gameObject.SetActive(!button.interactable);
    }    

    private void Update() {
      Active.gameObject.SetActive(button.interactable);
      Deactive.gameObject.SetActive(!button.interactable);
    }

  }
}
