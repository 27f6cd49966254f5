using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// Button affected image script.
    /// 
    /// Adjusts the image according  to the state of the button (interactable or not).
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ButtonAwareImage : MonoBehaviour
    {
        /// <summary>
        /// The button.
        /// </summary>
        public Button Button;

        /// <summary>
        /// Enabled picture.
        /// </summary>
        public Sprite Enabled;

        /// <summary>
        /// Disabled picture.
        /// </summary>
        public Sprite Disabled;

        private Image image;
        private bool state;

        /// <summary>
        /// Awake the instance.
        /// 
        /// Sets the initial state of things.
        /// </summary>
        private void Awake()
        {
            // RequireComponent ensures the Image exists. Button must be assigned in the inspector,
            // or the access below throws.
            image = GetComponent<Image>();
            
            if(Button.interactable)
            {
                image.sprite = Enabled;
            }
            else
            {
                image.sprite = Disabled;
            }

            // Recording the state here lets updateImage swap the sprite only when interactable
            // actually changes.
            state = Button.interactable; 
        }

        /// <summary>
        /// Start this instance.
        /// 
        /// Sets the image according to the state of the button.
        /// </summary>
        private void Start()
        {
            // This catches any change to interactable made between Awake and Start.
            updateImage();
        }

        /// <summary>
        /// Swaps the sprite when the button's interactable state has changed.
        /// </summary>
        private void updateImage()
        {
            // The sprite is reassigned only on a change, not on every frame.
            if(Button.interactable != state)
            {
                if(Button.interactable)
                {
                    image.sprite = Enabled;
                }
                else
                {
                    image.sprite = Disabled;
                }
                
                state = Button.interactable; 
            }
        }

        /// <summary>
        /// Do this per frame.
        /// </summary>
        private void Update()
        {
            // Interactable is polled every frame, so a change shows up within one frame.
            updateImage();
        }
    }
}
