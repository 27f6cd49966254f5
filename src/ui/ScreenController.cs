/*
 * Manages a stack of UI screens and a separate stack of overlays, under up to four controllers,
 * one per ScreenType, each reachable through its static property. Public push, pop and clear calls
 * only enqueue a CommandBlob. processQueue runs one at a time, and each command's completion
 * callback clears isProcessing and starts the next, so transitions never overlap. A push saves the
 * outgoing screen's state into its stack entry, pools or destroys it, then builds the new screen
 * from its prefab. A pop rebuilds the entry below from its prefab, config and saved state. Push
 * and pop block clicks through ClickBlocker while they run and fire ScreenChanged at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace aldetor.ui
{
    [DisallowMultipleComponent]
    public class ScreenController : MonoBehaviour
    {
        /// <summary>
        /// Selects which of the four static instance slots this controller claims in Awake.
        /// </summary>
        public enum ScreenType
        {
            Tutorial = 0,
            UI_FX = 1,
            Menu = 2,
            UI_FX_Overlay = 3
        }

        /// <summary>
        /// Kind of queued operation; processQueue dispatches on it to the matching _int method.
        /// </summary>
        public enum CommandType
        {
            Pop = 0,
            Push = 1,
            Clear = 2,
            PopOverlay = 3,
            PushOverlay = 4,
        }

        /// <summary>
        /// One queued request; Prefab and Data are used only by the two push kinds and stay null
        /// for pops and clear.
        /// </summary>
        public class CommandBlob
        {
            public CommandType Type;
            public IScreen Prefab;
            public System.Object Data;
        }

        /// <summary>
        /// Set in the inspector before Awake runs, since it decides which static slot is claimed
        /// and whether this object destroys itself as a duplicate.
        /// </summary>
        public ScreenType Type;

        /// <summary>
        /// Optional object switched on to swallow input during transitions; when it is null,
        /// BlockClicks and AllowClicks do nothing.
        /// </summary>
        public GameObject ClickBlocker;

        CanvasGroup mainCanvasGroup;
        /// <summary>
        /// The live instance for the top screen entry, or null when nothing is shown; the stack
        /// entries hold prefabs, not instances.
        /// </summary>
        IScreen currentScreen;
        /// <summary>
        /// Same as currentScreen, for the top overlay entry.
        /// </summary>
        IScreen currentOverlay;

        static ScreenController tutorialInstance;
        static ScreenController uiFxInstance;
        static ScreenController uiFxOverlayInstance;
        static ScreenController menuInstance;

        /// <summary>
        /// Set before a command starts and cleared only in its completion callback, so commands
        /// issued in the meantime wait in queuedCommands.
        /// </summary>
        bool isProcessing = false;
        readonly Queue<CommandBlob> queuedCommands = new Queue<CommandBlob>();

        /// <summary>
        /// Counts only the main screen stack; overlays are not included.
        /// </summary>
        public int ScreenCount { get { return screenStack.Count; } }

        public event Action ScreenChanged;

        /// <summary>
        /// Entries for pushed screens, top last. Each holds the prefab, the data given at push time
        /// and the state saved when a later push covered that screen.
        /// </summary>
        List<ScreenStackEntry> screenStack = new List<ScreenStackEntry>();

        List<ScreenStackEntry> overlayStack = new List<ScreenStackEntry>();

        /// <summary>
        /// DoBackButton calls only the most recently added listener and ignores the rest.
        /// </summary>
        List<Action> backButtonListeners = new List<Action>();

        public void AddBackButtonListener(Action _action)
        {
            backButtonListeners.Add(_action);
        }

        public void RemoveBackButtonListener(Action _action)
        {
            // List.Remove drops only the first matching delegate, so an action added twice must be
            // removed twice.
            backButtonListeners.Remove(_action);
        }

        void NotifyScreenChanged()
        {
            if (ScreenChanged != null)
            {
                ScreenChanged();
            }
        }

        public static ScreenController TutorialInstance { get { return tutorialInstance; } }
        public static ScreenController UiFxInstance { get { return uiFxInstance; } }
        public static ScreenController UiFxOverlayInstance { get { return uiFxOverlayInstance; } }
        public static ScreenController MenuInstance { get { return menuInstance; } }

        /// <summary>
        /// Claims the static slot for Type. If another controller already holds that slot, this one
        /// destroys its own GameObject and returns. The Type checks are separate ifs, but only one
        /// can match.
        /// </summary>
        void Awake()
        {
            if (Type == ScreenType.Tutorial)
            {
                if (tutorialInstance != null && tutorialInstance != this)
                {
                    Destroy(gameObject);
                    return;
                }

                tutorialInstance = this;
            }

            if (Type == ScreenType.UI_FX)
            {
                if (uiFxInstance != null && uiFxInstance != this)
                {
                    Destroy(gameObject);
                    return;
                }

                uiFxInstance = this;
            }

            if (Type == ScreenType.UI_FX_Overlay)
            {
                if (uiFxOverlayInstance != null && uiFxOverlayInstance != this)
                {
                    Destroy(gameObject);
                    return;
                }

                uiFxOverlayInstance = this;
            }

            if (Type == ScreenType.Menu)
            {
                if (menuInstance != null && menuInstance != this)
                {
                    Destroy(gameObject);
                    return;
                }

                menuInstance = this;
            }
        }

        /// <summary>
        /// A slot is freed only when this object holds it, so a duplicate destroyed in Awake leaves
        /// the first controller registered.
        /// </summary>
        void OnDestroy()
        {
            if (Type == ScreenType.Tutorial && tutorialInstance != null && tutorialInstance == this)
            {
                tutorialInstance = null;
            }

            if (Type == ScreenType.UI_FX && uiFxInstance != null && uiFxInstance == this)
            {
                uiFxInstance = null;
            }

            if (Type == ScreenType.UI_FX_Overlay && uiFxOverlayInstance != null && uiFxOverlayInstance == this)
            {
                uiFxOverlayInstance = null;
            }

            if (Type == ScreenType.Menu && menuInstance != null && menuInstance == this)
            {
                menuInstance = null;
            }
        }

        /// <summary>
        /// Starts with an empty stack and with clicks allowed, so input is not left blocked if
        /// ClickBlocker was saved active.
        /// </summary>
        void Start()
        {
            screenStack.Clear();
            AllowClicks();
        }

        public void BlockClicks()
        {
            if (ClickBlocker != null)
            {
                ClickBlocker.SetActive(true);
            }
        }

        public void AllowClicks()
        {
            if (ClickBlocker != null)
            {
                ClickBlocker.SetActive(false);
            }
        }

        /// <summary>
        /// Runs _cb after the screen's fade-out. With no screen, _cb runs at once, so callers
        /// follow the same path on an empty stack.
        /// </summary>
        void FadeOutScreen(IScreen _screen, Action _cb)
        {
            if (_screen != null)
            {
                _screen.FadeOut(_cb);
            }
            else
            {
                _cb();
            }
        }

        /// <summary>
        /// Runs _cb after the screen's fade-in, or at once when there is no screen.
        /// </summary>
        void FadeInScreen(IScreen _screen, Action _cb)
        {
            if (_screen != null)
            {
                _screen.FadeIn(_cb);
            }
            else
            {
                _cb();
            }
        }

        /// <summary>
        /// Every FadeIn and FadeOut must call its callback. If one never does, isProcessing stays
        /// true and all later commands wait. When callbacks run synchronously, the next command
        /// starts inside the previous one's callback, nesting the calls.
        /// </summary>
        void processQueue()
        {
            if (isProcessing)
                return;

            if (queuedCommands.Count > 0)
            {
                isProcessing = true;

                // Example: PushScreen(A) and PopScreen() in the same frame queue two commands. The
                // pop is dequeued only after A's fade-in callback has run.
                CommandBlob cmd = queuedCommands.Dequeue();

                if (cmd.Type == CommandType.Push)
                {
                    PushScreen_int(cmd.Prefab, cmd.Data, () =>
                    {
                        isProcessing = false;
                        processQueue();
                    });
                }

                if (cmd.Type == CommandType.PushOverlay)
                {
                    PushOverlay_int(cmd.Prefab, cmd.Data, () =>
                    {
                        isProcessing = false;
                        processQueue();
                    });
                }

                if (cmd.Type == CommandType.Pop)
                {
                    PopScreen_int(() =>
                    {
                        isProcessing = false;
                        processQueue();
                    });
                }

                if (cmd.Type == CommandType.PopOverlay)
                {
                    PopOverlay_int(() =>
                    {
                        isProcessing = false;
                        processQueue();
                    });
                }

                if (cmd.Type == CommandType.Clear)
                {
                    ClearScreens_int(() =>
                    {
                        isProcessing = false;
                        processQueue();
                    });
                }
            }
        }

        public void ClearScreens()
        {
            CommandBlob blob = new CommandBlob
            {
                Type = CommandType.Clear,
            };
            queuedCommands.Enqueue(blob);
            processQueue();
        }

        /// <summary>
        /// Fades out and removes the current screen, then empties the screen stack, discarding
        /// every saved state. The overlay stack is left untouched and ScreenChanged is not fired.
        /// </summary>
        void ClearScreens_int(Action _next)
        {
            // clear the current screen
            FadeOutScreen(currentScreen, () =>
            {
                if (currentScreen != null)
                {
                    // Screens with a Prefetchable component go back to PooledObjectManager for
                    // reuse, and all others are destroyed; every removal of a screen makes the
                    // same choice.
                    if (currentScreen.gameObject.GetComponent<Prefetchable>())
                    {
                        PooledObjectManager.Instance.ReleaseObject(currentScreen.gameObject);
                    }
                    else
                    {
                        Destroy(currentScreen.gameObject);
                    }

                    currentScreen = null;
                }

                screenStack.Clear();

                _next();
            });
        }

        /// <summary>
        /// The screen appears only after earlier queued commands and the current screen's fade-out
        /// finish. _data becomes the entry's config and is passed to Init again whenever a pop
        /// rebuilds this screen.
        /// </summary>
        public void PushScreen(IScreen _screenPrefab, System.Object _data = null)
        {
            CommandBlob blob = new CommandBlob
            {
                Type = CommandType.Push,
                Prefab = _screenPrefab,
                Data = _data,
            };
            queuedCommands.Enqueue(blob);
            processQueue();
        }

        public void PushOverlay(IScreen _screenPrefab, System.Object _data = null)
        {
            CommandBlob blob = new CommandBlob
            {
                Type = CommandType.PushOverlay,
                Prefab = _screenPrefab,
                Data = _data,
            };
            queuedCommands.Enqueue(blob);
            processQueue();
        }

        void PushScreen_int(IScreen _screenPrefab, System.Object _data, Action _next)
        {
            BlockClicks();
            // fade out the current screen
            FadeOutScreen(currentScreen, () =>
            {
                if (currentScreen != null)
                {
                    // The top entry belongs to the outgoing screen, so its state is stored there
                    // for Deserialize on a later pop. This relies on screenStack having an entry
                    // whenever currentScreen is set.
                    SerializableData data = currentScreen.Serialize();
                    screenStack[screenStack.Count - 1].serializedData = data;

                    // destroy the current screen
                    currentScreen.OnHide(false);
                    if (currentScreen.gameObject.GetComponent<Prefetchable>())
                    {
                        PooledObjectManager.Instance.ReleaseObject(currentScreen.gameObject);
                    }
                    else
                    {
                        Destroy(currentScreen.gameObject);
                    }
                    currentScreen = null;
                }

                // instantiate the next screen
                GameObject go = null;
                // Pooled instances are first detached to the root and then reparented under this
                // controller. A prefab without Prefetchable logs an error but is still
                // instantiated.
                if (_screenPrefab.gameObject.GetComponent<Prefetchable>())
                {
                    go = PooledObjectManager.Instance.GetObject(_screenPrefab.gameObject.GetComponent<Prefetchable>());
                    go.transform.SetParent(null, false);
                }
                else
                {
                    Debug.LogError("Screen without prefetchable " + _screenPrefab.gameObject.name, _screenPrefab.gameObject);
                    go = GameObject.Instantiate(_screenPrefab.gameObject, Vector3.zero, Quaternion.identity);
                }
                // Parenting with worldPositionStays false keeps the prefab's local layout, and the
                // next line then zeroes the local position.
                go.transform.SetParent(transform, false);
                go.transform.localPosition = Vector3.zero;
                IScreen screenObj = go.GetComponent<IScreen>();
                // Init gets this controller and the push data before Show and the fade-in run.
                screenObj.Init(this, _data);
                currentScreen = screenObj;

                // The entry stores the prefab rather than the instance, because a pop always
                // builds a new instance.
                ScreenStackEntry se = new ScreenStackEntry
                {
                    screen = _screenPrefab,
                    serializedData = null,
                    config = _data,
                };
                // DoBackButton runs this callback for the top entry, which queues a pop.
                se.backButtonCallback = () =>
                {
                    PopScreen();
                };
                screenStack.Add(se);

                // Show gets true for a fresh push and false in PopScreen_int, where a covered
                // screen is restored.
                currentScreen.Show( true );

                // AllowClicks, ScreenChanged and the next queued command all wait for the fade-in
                // to complete.
                FadeInScreen(currentScreen, () =>
                {
                    AllowClicks();
                    NotifyScreenChanged();
                    _next();
                });
            });
        }

        /// <summary>
        /// Same sequence as PushScreen_int, applied to currentOverlay and overlayStack, so overlays
        /// are saved and rebuilt separately from the main screens.
        /// </summary>
        void PushOverlay_int(IScreen _screenPrefab, System.Object _data, Action _next)
        {
            BlockClicks();

            // fade out the current screen
            FadeOutScreen(currentOverlay, () =>
            {
                if (currentOverlay != null)
                {
                    SerializableData data = currentOverlay.Serialize();
                    overlayStack[overlayStack.Count - 1].serializedData = data;

                    // destroy the current screen
                    currentOverlay.OnHide( false );
                    if ( currentOverlay.gameObject.GetComponent<Prefetchable>() ) {
                        PooledObjectManager.Instance.ReleaseObject(currentOverlay.gameObject);
                    } else {
                        Destroy(currentOverlay.gameObject);
                    }
                    currentOverlay = null;
                }
                
                // instantiate the next screen
                GameObject go = null;
                if ( _screenPrefab.gameObject.GetComponent<Prefetchable>()) {
                    go = PooledObjectManager.Instance.GetObject(_screenPrefab.gameObject.GetComponent<Prefetchable>());
                    go.transform.SetParent(null, false);
                } else {
                    Debug.LogError("Overlay without prefetchable " + _screenPrefab.gameObject.name, _screenPrefab.gameObject);
                    go = GameObject.Instantiate(_screenPrefab.gameObject, Vector3.zero, Quaternion.identity);
                }
                go.transform.SetParent(transform, false);
                go.transform.localPosition = Vector3.zero;
                IScreen screenObj = go.GetComponent<IScreen>();
                screenObj.Init(this, _data);
                currentOverlay = screenObj;

                ScreenStackEntry se = new ScreenStackEntry
                {
                    screen = _screenPrefab,
                    serializedData = null,
                    config = _data,
                };
                se.backButtonCallback = () =>
                {
                    PopScreen();
                };
                overlayStack.Add(se);
                
                currentOverlay.Show( true );

                FadeInScreen(currentOverlay, () =>
                {
                    AllowClicks();
                    NotifyScreenChanged();
                    _next();
                });
            });
        }

        /// <summary>
        /// A pop on an empty stack still runs: nothing fades, currentScreen stays null, and
        /// ScreenChanged fires.
        /// </summary>
        public void PopScreen()
        {
            CommandBlob blob = new CommandBlob
            {
                Type = CommandType.Pop,
                Prefab = null,
                Data = null,
            };
            queuedCommands.Enqueue(blob);
            processQueue();
        }

        public void PopOverlay()
        {
            CommandBlob blob = new CommandBlob
            {
                Type = CommandType.PopOverlay,
                Prefab = null,
                Data = null,
            };
            queuedCommands.Enqueue(blob);
            processQueue();
        }

        /// <summary>
        /// Removes the top entry and rebuilds the entry below it from its prefab, calling Init with
        /// its original config and then Deserialize with the state saved when it was covered.
        /// Example: with stack [A, B] and B shown, B is hidden and released, the list becomes [A],
        /// and a new A is built and restored.
        /// </summary>
        void PopScreen_int(Action _next)
        {
            BlockClicks();

            // fade out the current screen
            FadeOutScreen(currentScreen, () =>
            {
                // destroy the current screen
                if (currentScreen != null)
                {
                    currentScreen.OnHide(true);
                    if (currentScreen.gameObject.GetComponent<Prefetchable>())
                    {
                        PooledObjectManager.Instance.ReleaseObject(currentScreen.gameObject);
                    }
                    else
                    {
                        Destroy(currentScreen.gameObject);
                    }
                    currentScreen = null;
                }

                // The guard keeps RemoveAt from throwing when the stack is already empty.
                if (screenStack.Count > 0)
                {
                    // remove the last screen from the stack
                    screenStack.RemoveAt(screenStack.Count - 1);
                }

                // instantiate the next screen
                if (screenStack.Count > 0)
                {
                    IScreen screenPrefab = screenStack[screenStack.Count - 1].screen;

                    GameObject go = null;
                    if (screenPrefab.gameObject.GetComponent<Prefetchable>())
                    {
                        go = PooledObjectManager.Instance.GetObject(screenPrefab.gameObject.GetComponent<Prefetchable>());
                        go.transform.SetParent(null, false);
                    }
                    else
                    {
                        Debug.LogError("Screen without prefetchable " + screenPrefab.gameObject.name, screenPrefab.gameObject);
                        // This path places the copy at the prefab's own transform, but the local
                        // position is zeroed right after reparenting.
                        go = GameObject.Instantiate(screenPrefab.gameObject, screenPrefab.transform.position, screenPrefab.transform.rotation);
                    }
                    go.transform.SetParent(transform, false);
                    go.transform.localPosition = Vector3.zero;
                    IScreen screenObj = go.GetComponent<IScreen>();
                    screenObj.Init(this, screenStack[screenStack.Count - 1].config);
                    screenObj.Deserialize(screenStack[screenStack.Count - 1].serializedData);
                    
                    currentScreen = screenObj;

                    currentScreen.Show( false );
                }

                // If the stack became empty, currentScreen is null here and the callback runs at
                // once.
                FadeInScreen(currentScreen, () =>
                {
                    AllowClicks();
                    NotifyScreenChanged();
                    _next();
                });
            });
        }

        /// <summary>
        /// Mirror of PopScreen_int for the overlay stack; once the last overlay is popped,
        /// currentOverlay stays null.
        /// </summary>
        void PopOverlay_int(Action _next)
        {
            BlockClicks();

            // fade out the current screen
            FadeOutScreen(currentOverlay, () =>
            {
                // destroy the current screen
                if (currentOverlay != null)
                {
                    currentOverlay.OnHide( true );
                    if (currentOverlay.gameObject.GetComponent<Prefetchable>())
                    {
                        PooledObjectManager.Instance.ReleaseObject(currentOverlay.gameObject);
                    }
                    else
                    {
                        Destroy(currentOverlay.gameObject);
                    }
                    currentOverlay = null;
                }

                if (overlayStack.Count > 0)
                {
                    // remove the last screen from the stack
                    overlayStack.RemoveAt(overlayStack.Count - 1);
                }

                // instantiate the next screen
                if (overlayStack.Count > 0)
                {
                    IScreen screenPrefab = overlayStack[overlayStack.Count - 1].screen;

                    GameObject go = null;
                    if (screenPrefab.gameObject.GetComponent<Prefetchable>())
                    {
                        go = PooledObjectManager.Instance.GetObject(screenPrefab.gameObject.GetComponent<Prefetchable>());
                        go.transform.SetParent(null, false);
                    }
                    else
                    {
                        Debug.LogError("Overlay without prefetchable " + screenPrefab.gameObject.name, screenPrefab.gameObject);
                        go = GameObject.Instantiate(screenPrefab.gameObject, screenPrefab.transform.position, screenPrefab.transform.rotation);
                    }
                    go.transform.SetParent(transform, false);
                    go.transform.localPosition = Vector3.zero;
                    IScreen screenObj = go.GetComponent<IScreen>();
                    screenObj.Init(this, overlayStack[overlayStack.Count - 1].config);
                    screenObj.Deserialize(overlayStack[overlayStack.Count - 1].serializedData);

                    currentOverlay = screenObj;

                    currentOverlay.Show( false );
                }

                FadeInScreen(currentOverlay, () =>
                {
                    AllowClicks();
                    NotifyScreenChanged();
                    _next();
                });
            });
        }

        /// <summary>
        /// True only with at least two entries, so a pop leaves a screen to return to.
        /// </summary>
        public bool BackPossible
        {
            get
            {
                return screenStack.Count > 1;
            }
        }

        /// <summary>
        /// Back handling has three steps. The most recently added listener runs and stops the rest.
        /// Otherwise the top screen entry's callback runs. Otherwise a pop is queued, even on an
        /// empty stack.
        /// </summary>
        public void DoBackButton()
        {
            if (backButtonListeners.Count > 0)
            {
                backButtonListeners[backButtonListeners.Count - 1]();
                return;
            }

            if (screenStack.Count > 0 && screenStack[screenStack.Count - 1].backButtonCallback != null)
            {
                screenStack[screenStack.Count - 1].backButtonCallback();
                return;
            }

            PopScreen();
        }

        void Update()
        {
        }
    }
}
