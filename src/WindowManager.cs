/*
 * Manages windows as a stack: one active window, with the windows it displaced kept in a list and
 * restored last-in-first-out when the active one closes. Windows are requested by eWindow,
 * instantiated from Resources prefabs on first use and cached for reuse. The Opened and Closed
 * events report each change through the window's Window component. A lazily created singleton
 * holds this state, and a second instance destroys its own GameObject in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Zenrivia;

public class WindowManager : MonoBehaviour {
    private static WindowManager instance = null;

    /// <summary>
    /// Creates a fresh manager object whenever none is registered, including after OnDisable has
    /// cleared the reference.
    /// </summary>
    public static WindowManager Instance {
        get {
            if (instance == null) {
                instance = new GameObject("WindowManager").AddComponent<WindowManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Windows that were active when another one opened. They are not deactivated when pushed here.
    /// </summary>
    private List<GameObject> windowQueue = new List<GameObject>();

    public GameObject activeWindow { get; private set; }

    public event Action<Window> Opened;
    public event Action<Window> Closed;

    public enum eWindow {
        PARENT_CONTROL,
        INFO,
        BUY_ALL_STICKERS,
        UNLOCK_STICKER,
        UNLCOK_BLOCK_OF_MINGAMES,
        BUY_BLOCK_OF_MINIGAMES,
        OPTIONS,
        WIN_STICKER,
        LOADING
    };

    /// <summary>
    /// Entries are never removed, so closing only deactivates a window and a later OpenWindow
    /// reuses the same instance.
    /// </summary>
    private Dictionary<eWindow, GameObject> _openedWindows = new Dictionary<eWindow, GameObject>();

    void Awake() {
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    void OnDisable() {
        activeWindow = null;
        instance = null;
    }

    /// <summary>
    /// Reopening the current window just reactivates it without firing Opened. With closeActive,
    /// for example with queue [A] and active B, Open(C, true) first closes B, which pops A back to
    /// active; A is then pushed again, leaving queue [A] and active C.
    /// </summary>
    public void Open(GameObject go, bool closeActive = false) {
        if (activeWindow == go) {
            activeWindow.SetActive(true);
            return;
        }

        if (closeActive) {
            Close(activeWindow);
        }

        if (activeWindow != null) {
            windowQueue.Add(activeWindow);
        }

        activeWindow = go;
        activeWindow.SetActive(true);

        // If the object has no Window component, handlers receive null.
        FireOpened(Window(activeWindow));
    }

    public static GameObject OpenWindow(eWindow window, bool closeActive = false) {
        if (Instance._openedWindows.ContainsKey(window)) {
            GameObject go = Instance._openedWindows[window];

            Instance.Open(go, closeActive);

            return go;
        }

        // A cached window skips this call, so the statistics event in PrefabWindowName fires only
        // on the first load of that window.
        string path = PrefabWindowName(window);

        if (!string.IsNullOrEmpty(path)) {
            GameObject instance = GameObject.Instantiate(Resources.Load(path)) as GameObject;

            Instance._openedWindows[window] = instance;

            Instance.Open(instance, closeActive);

            return instance;
        } else {
            Debug.LogError("WindowManager.OpenWindow() trying to open unknown window!");
        }


        return null;
    }

    /// <summary>
    /// Returns the Resources path, or an empty string for any unmatched value, which OpenWindow
    /// reports as an unknown window.
    /// </summary>
    public static string PrefabWindowName(eWindow window) {
        string path = string.Empty;
        switch (window) {
            case eWindow.PARENT_CONTROL: {
                    path = "Window Parent Control";
                    break;
                }
            case eWindow.INFO: {
                    path = "Window Info Message";
                    break;
                }
            case eWindow.BUY_ALL_STICKERS: {
                    path = "Window Buy All Stickers";
                    GVStatistics.Instance.OpenWindowBuyAllStickersEvent();
                    break;
                }
            case eWindow.UNLOCK_STICKER: {
                    path = "Window Unlock Sticker";
                    break;
                }
            case eWindow.UNLCOK_BLOCK_OF_MINGAMES: {
                    path = "Window Unlock Minigames";
                    break;
                }
            case eWindow.BUY_BLOCK_OF_MINIGAMES: {
                    path = "Window Buy Block Of Minigames";
                    break;
                }
            case eWindow.OPTIONS: {
                    path = "Window Options";
                    break;
                }
            case eWindow.WIN_STICKER: {
                    path = "Window Win Sticker";
                    break;
                }
            case eWindow.LOADING: {
                    path = "Window Loading";
                    break;
                }
        }

        return path;
    }

    public void Close(GameObject go) {
        if (go == null) {
            return;
        }

        go.SetActive(false);

        // Closed fires only when the object has a Window component.
        if (Window(go)) {
            FireClosed(Window(go));
        }
        // Closing the active window restores the most recently pushed one and fires Opened for it.
        // Closing a queued window just drops it from the queue.
        if (go == activeWindow) {
            if (windowQueue.Count > 0) {
                activeWindow = windowQueue[windowQueue.Count - 1];
                windowQueue.RemoveAt(windowQueue.Count - 1);
                activeWindow.SetActive(true);

                FireOpened(Window(activeWindow));
            }
            else {
                activeWindow = null;
            }
        }
        else if (windowQueue.Contains(go)) {
            windowQueue.Remove(go);
        }
    }

    private Window Window(GameObject window) {
        return window.GetComponent<Window>();
    }

    protected virtual void FireOpened(Window window) {
        if (Opened != null) {
            Opened(window);
        }
    }
    protected virtual void FireClosed(Window window) {
        if (Closed != null) {
            Closed(window);
        }
    }
}
