/*
 * A button that registers itself with TutorialManager in Start and again on pool Reset, and
 * unregisters on pool release and on destruction. It re-registers around any change of TutorialId.
 * A click raises TutorialClick with the id and then Clicked with the button, but only when
 * TutorialManager allows that id.
 */
using aldetor.conditions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace aldetor.ui
{
    [RequireComponent( typeof( Button ) )]
    public class TutorialAwareButton : TutorialAwareUI
    {
        public event System.Action<TutorialAwareButton> Clicked;
        public event System.Action<string> TutorialClick;

        Button buttonComp;

        /// <summary>
        /// Looks up the Button lazily, so callers that read it before Awake still get it.
        /// </summary>
        public Button Button
        {
            get
            {
                if ( buttonComp == null )
                {
                    buttonComp = GetComponent<Button>();
                }
                return buttonComp;
            }
        }

        void Awake()
        {
            // The base Awake is not virtual, so it runs only because it is called here; the same
            // holds for Start and OnDestroy.
            base.Awake();

            buttonComp = GetComponent<Button>();
        }

        void Start()
        {
            base.Start();

            TutorialManager.Instance.RegisterButton( this );

            // The listener is added once, in Start. Pooled reuse through Reset registers again
            // with TutorialManager but does not add the listener again.
            buttonComp.onClick.AddListener( onButtonClicked );
        }

        public override void onObjectReleased( GameObject _releasedObject )
        {
            TutorialManager.Instance.UnregisterButton( this );

            base.onObjectReleased( _releasedObject );
        }

        public override void Reset()
        {
            base.Reset();

            TutorialManager.Instance.RegisterButton( this );
        }

        void OnDestroy()
        {
            TutorialManager.Instance.UnregisterButton( this );

            base.OnDestroy();
        }

        public void SetTutorialId( string _id )
        {
            // Unregisters before the id changes and registers after, so TutorialManager never
            // holds this button while its id is being changed.
            TutorialManager.Instance.UnregisterButton( this );
            base.SetTutorialId( _id );
            TutorialManager.Instance.RegisterButton( this );
        }

        void onButtonClicked()
        {
            // if the button is not allowed -> dont publish
            if ( !TutorialManager.Instance.IsButtonAllowed( TutorialId ) )
                return;

            string id = TutorialId;
            if ( TutorialClick != null )
            {
                TutorialClick( id );
            }
            if ( Clicked != null )
            {
                Clicked( this );
            }
        }
    }
}
