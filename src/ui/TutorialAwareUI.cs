/*
 * Lets TutorialManager track a UI element, which registers in Start and on pool Reset and
 * unregisters on pool release and destruction, turning its highlight off at both. If the
 * Activation conditions fail at Start, the element is made invisible through its CanvasGroup and
 * any Button on it is disabled until ActivateUI restores both. The TutorialId set in the inspector
 * is saved in Awake, so pool release can restore it after SetTutorialId changes it at runtime.
 */
using aldetor.conditions;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    [RequireComponent( typeof( CanvasGroup ) )]
    public class TutorialAwareUI : MonoBehaviour, IPoolingAware
    {
        public string TutorialId;
        public Highlight HighlightObject;
        public GameConditionList Activation;

        string predefinedTutorialId;
        CanvasGroup canvasGroupComp;
        Button buttonUIComp;

        protected void Awake()
        {
            canvasGroupComp = GetComponent<CanvasGroup>();
            buttonUIComp = GetComponent<Button>();

            // The saved id is put back on pool release, so an id set at runtime does not carry
            // over into the next use.
            if ( TutorialId != null )
            {
                predefinedTutorialId = TutorialId;
            }
        }

        protected void Start()
        {
            TutorialManager.Instance.RegisterUI( this );
            // Evaluate is given null here; Activation must be assigned, or Start throws.
            if ( !Activation.Evaluate( null ) )
            {
                // ActivateUI undoes both changes.
                canvasGroupComp.alpha = 0f;

                if ( buttonUIComp != null )
                {
                    buttonUIComp.enabled = false;
                }
            }
        }

        public void SetTutorialId( string _id )
        {
            TutorialManager.Instance.UnregisteUI( this );
            TutorialId = _id;
            TutorialManager.Instance.RegisterUI( this );
        }

        public virtual void onObjectReleased( GameObject _releasedObject )
        {
            SetHighlight( false );
            TutorialManager.Instance.UnregisteUI( this );

            // Example: an inspector id "a" changed at runtime to "b" returns to "a" on release; if
            // no id was saved in Awake, it becomes empty.
            TutorialId = string.Empty;
            if ( predefinedTutorialId != null )
            {
                TutorialId = predefinedTutorialId;
            }
        }

        /// <summary>
        /// Called when a pooled object is reused, registering again with the id restored on
        /// release.
        /// </summary>
        public virtual void Reset()
        {
            TutorialManager.Instance.RegisterUI( this );
        }

        protected void OnDestroy()
        {
            SetHighlight( false );
            TutorialManager.Instance.UnregisteUI( this );
        }

        public void SetHighlight( bool _val )
        {
            if ( HighlightObject != null )
            {
                HighlightObject.SetHighlight( _val );
            }
        }

        public void ActivateUI()
        {
            canvasGroupComp.alpha = 1f;

            if ( buttonUIComp != null )
            {
                buttonUIComp.enabled = true;
            }
        }
    }
}
