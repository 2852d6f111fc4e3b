// Opens, stacks and closes the game's pop-up windows and shows the lose, pre-win and win windows.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps a stack of shown windows, each with a close action. OnOpen fires when the first window
/// opens and OnClose when the last one closes, and CloseLast closes them newest first.
/// </summary>
internal class WindowsManager : StaticField<WindowsManager>
{
    public WindowText MessageWindow;
    public WindowText ConformWindow;
    public WindowCustom AdventureExitWindow;
    public WindowPassword PasswordWindow;
    public WINDOW_AGAIN AGAIN;
    public WINDOW_PREWIN PREWIN;
    public WINDOW_WIN WIN;

    internal WindowsManagerData currentData = new WindowsManagerData();
    internal Action OnOpen;
    internal Action OnClose;

    /// <summary>
    /// Holds the windows in the order they were shown, newest last. A window appears only once,
    /// because Show removes it before adding it again.
    /// </summary>
    private readonly List<GameObject> opened = new List<GameObject>();
    private readonly Dictionary<GameObject, Action> closers = new Dictionary<GameObject, Action>();

    internal bool IsOpen { get { return opened.Count != 0; } }

    private void AwakeManual()
    {
        // Opening or closing a session clears the lose, pre-win and win windows.
        EventsManager.get.OtherEvents.OnSessionOpen += OnSessionChange;
        EventsManager.get.OtherEvents.OnSessionClose += OnSessionChange;
        MessageWindow.gameObject.SetActive(false);
        ConformWindow.gameObject.SetActive(false);
        AdventureExitWindow.gameObject.SetActive(false);
        PasswordWindow.gameObject.SetActive(false);
        AGAIN.gameObject.SetActive(false);
        PREWIN.gameObject.SetActive(false);
        WIN.gameObject.SetActive(false);
    }

    private void OnSessionChange(object sender, EventArgs eventArgs)
    {
        // AGAIN goes through Hide because it is on the stack. PREWIN and WIN are only switched
        // off, because SHOW_PREWIN never puts them on the stack.
        Hide(AGAIN.gameObject);
        PREWIN.gameObject.SetActive(false);
        WIN.gameObject.SetActive(false);
    }

    private void Show(GameObject window, Action close)
    {
        // Read before the add, so OnOpen fires only when the count goes from none to one. Showing
        // a window that is already open moves it to the top and replaces its close action.
        bool wasOpen = IsOpen;
        opened.Remove(window);
        opened.Add(window);
        closers[window] = close;
        window.SetActive(true);
        if (!wasOpen && OnOpen != null)
            OnOpen();
    }

    private void Hide(GameObject window)
    {
        window.SetActive(false);
        // A window that is not on the stack is only deactivated, with no change to closers and no
        // OnClose.
        if (!opened.Remove(window))
            return;
        closers.Remove(window);
        if (!IsOpen && OnClose != null)
            OnClose();
    }

    internal void CloseLast()
    {
        if (!IsOpen)
            return;
        // Calls the close action that Show registered for the top window. Taking the window off
        // the stack is left to that action.
        closers[opened[opened.Count - 1]]();
    }

    private void ShowText(WindowText window, string text, string[] keys, Sprite[] sprites, Action onClose, Action onConform)
    {
        TextPic pic = window.text.GetComponent<TextPic>();
        // keys[i] is paired with sprites[i], so sprites needs at least as many entries as keys.
        // Null keys give an empty icon list.
        if (pic != null)
            pic.Initialize((keys ?? new string[0]).Select((k, i) => new TextPic.IconName { name = k, sprite = sprites[i] }).ToArray());
        window.text.text = text;
        // Both callbacks are rebuilt on every call, which drops those of the previous text. Hide
        // runs before the caller's action, so that action sees the window already gone.
        window.OnClose = () =>
        {
            Hide(window.gameObject);
            if (onClose != null) onClose();
        };
        window.OnConform = () =>
        {
            Hide(window.gameObject);
            if (onConform != null) onConform();
        };
        Show(window.gameObject, window.Close);
    }

    internal void ShowMessageWindow(string text, string[] keys = null, Sprite[] sprites = null, Action onClose = null)
    {
        // The message window uses onClose for both its close and confirm actions.
        ShowText(MessageWindow, text, keys, sprites, onClose, onClose);
    }

    internal void ShowConformWindow(string text, Action onClose, Action onConform)
    {
        ShowText(ConformWindow, text, null, null, onClose, onConform);
    }

    internal void ShowConformWindow(string text, string[] keys, Sprite[] sprites, Action onClose, Action onConform)
    {
        ShowText(ConformWindow, text, keys, sprites, onClose, onConform);
    }

    internal void ShowAdventureExitWin(Action onExit)
    {
        AdventureExitWindow.OnClose = () => Hide(AdventureExitWindow.gameObject);
        AdventureExitWindow.OnConform = () =>
        {
            Hide(AdventureExitWindow.gameObject);
            onExit();
        };
        Show(AdventureExitWindow.gameObject, AdventureExitWindow.Close);
    }

    internal void EnterPassword(Action<string> onEnter)
    {
        foreach (var input in PasswordWindow.inputs)
            input.text = string.Empty;
        PasswordWindow.OnClose = () => Hide(PasswordWindow.gameObject);
        PasswordWindow.OnConform = () =>
        {
            // The inputs' texts are joined in order with no separator. They were cleared when the
            // window opened, so any left untouched add nothing.
            string password = string.Concat(PasswordWindow.inputs.Select(i => i.text));
            Hide(PasswordWindow.gameObject);
            onEnter(password);
        };
        Show(PasswordWindow.gameObject, PasswordWindow.Close);
    }

    internal void SHOW_AGAIN()
    {
        // A repeat call returns here, so the window keeps its place on the stack.
        if (opened.Contains(AGAIN.gameObject))
            return;
        Show(AGAIN.gameObject, () =>
        {
            Hide(AGAIN.gameObject);
            // Closing AGAIN, including through CloseLast, also leaves the levels through the
            // session manager.
            SessionManager.get.EscapeCloseLevels();
        });
    }

    internal void SHOW_PREWIN()
    {
        // The event is raised before the windows appear. PREWIN and WIN are activated directly,
        // off the stack, so they neither count in IsOpen nor fire OnOpen.
        if (EventsManager.get.OtherEvents.OnShowPREWIN != null)
            EventsManager.get.OtherEvents.OnShowPREWIN(this, null);
        PREWIN.gameObject.SetActive(true);
        WIN.gameObject.SetActive(true);
    }
}
