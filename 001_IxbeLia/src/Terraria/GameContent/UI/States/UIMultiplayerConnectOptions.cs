/*
 * Menu screen for typing a server address, port and password, used both to add a new server entry
 * and to edit a saved one. The values live in shared statics (Main.getIP, Main.getPort,
 * Netplay.ServerPassword) rather than in this class, and the three plates only display them, as
 * asterisks while Main.HidePassword is on unless that field's reveal toggle is set. Clicking a
 * plate swaps the menu to a virtual keyboard whose callbacks write the static, redraw the plate
 * and swap this state back in. SetEditEntry loads a saved entry's values over the typed ones and
 * restores the typed ones when editing ends. ConnectClick commits the values, and every exit path
 * runs through GoBack to the lobby.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria.Audio;
using Terraria.GameContent.UI.Elements;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.Localization;
using Terraria.UI;
using Terraria.UI.Gamepad;

namespace Terraria.GameContent.UI.States;

public class UIMultiplayerConnectOptions : UIState, IHaveBackButtonCommand
{
    /// <summary>
    /// Which layout is currently applied: true means narrowed plates with reveal toggles. It starts
    /// true because OnInitialize builds that layout, and Refresh rebuilds only when
    /// Main.HidePassword differs from it.
    /// </summary>
    private bool displayWithPassHidden = true;

    /// <summary>
    /// Null means the screen is adding a new server; non-null means it is editing this entry, which
    /// changes the labels and what ConnectClick does.
    /// </summary>
    private UIMultiplayerLobby.ServerInformation EditEntry;

    private UITextPanel<LocalizedText> _connectButton;

    private UITextPanel<LocalizedText> _backButton;

    private UICharacterNameButton _ipPlate;

    private UICharacterNameButton _portPlate;

    private UICharacterNameButton _passwordPlate;

    private UIColoredImageButton _ipvisButton;

    private UIColoredImageButton _portvisButton;

    private UIColoredImageButton _passwordvisButton;

    private UITextPanel<LocalizedText> _title;

    private UIPanel _container;

    private UIElement _outerContainer;

    public static bool RememberConnection = false;

    /// <summary>
    /// Per-field reveal flags; while false, MaskString hides the value whenever Main.HidePassword
    /// is on.
    /// </summary>
    private bool showIP = false;

    private bool showPort = false;

    private bool showPassword = false;

    /// <summary>
    /// Values typed before an edit began, captured on the first switch into edit mode and written
    /// back when SetEditEntry(null) ends editing.
    /// </summary>
    private string backupIP;

    private string backupPort;

    private string backupPassword;
    /// <summary>
    /// Set while the address keyboard was opened by ConnectClick because the address was empty, so
    /// that confirming it continues straight into the connect step.
    /// </summary>
    private bool forceServerinput;

    /// <summary>
    /// Gamepad link point IDs.
    /// </summary>
    private const int AddressButtonIndex = 3000;
    private const int PortButtonIndex = 3001;
    private const int PasswordButtonIndex = 3002;
    private const int BackButtonIndex = 3003;
    /// <summary>
    /// SetupGamepadPoints treats any current point outside AddressButtonIndex..AddButtonIndex (3000
    /// to 3004) as not belonging to this screen.
    /// </summary>
    private const int AddButtonIndex = 3004;


    public override void OnInitialize()
    {
        // Fixed 500 by 278 box, 220px from the top and centred horizontally; the bottom 110px is
        // left free of the inner panel for the Back and Add buttons, and the title hangs 40px
        // above the top edge.
        UIElement outerContainer = new UIElement();
        outerContainer.Width = StyleDimension.FromPixels(500f);
        outerContainer.Top.Set(220f, 0f);
        outerContainer.Height.Set(278f, 0f);
        outerContainer.HAlign = 0.5f;
        _outerContainer = outerContainer;
        UIPanel container = new UIPanel();
        container.Width.Set(0f, 1f);
        container.Height.Set(-110f, 1f);
        container.BackgroundColor = new Color(33, 43, 79) * 0.8f;
        container.SetPadding(8f);
        _container = container;
        outerContainer.Append(container);
        UITextPanel<LocalizedText> title = new UITextPanel<LocalizedText>(Language.GetText("Crossplay.AddServerTitle"), 0.8f, large: true);
        title.HAlign = 0.5f;
        title.Top.Set(-40f, 0f);
        title.SetPadding(15f);
        title.BackgroundColor = new Color(73, 94, 171);
        _title = title;
        outerContainer.Append(title);
        float top = 16f;
        _ipPlate = new UICharacterNameButton(Language.GetText("UI.ConnectionServerIP"), Language.GetText("UI.ConnectionEnterServerIP"));
        // The width is 42px short of the panel and shifted left by 21px from centre, so the
        // plate's left edge sits at 0 and its right edge 42px from the right edge. The 40px toggle
        // aligned right fills that gap with 2px to spare.
        _ipPlate.Width = StyleDimension.FromPixelsAndPercent(-42f, 1f);
        _ipPlate.Left = StyleDimension.FromPixelsAndPercent(-21f, 0f);
        _ipPlate.HAlign = 0.5f;
        _ipPlate.Top = StyleDimension.FromPixels(top);
        _ipPlate.OnLeftMouseDown += Click_IP;
        _ipPlate.TextValue.TextOriginX = 1f;
        // The value text is right-aligned and spans the plate minus its own left offset and a 12px
        // right margin.
        _ipPlate.TextValue.Width = StyleDimension.FromPixelsAndPercent(0f - _ipPlate.TextValue.Left.Pixels - 12f, 1f);
        _ipPlate.SetContents(MaskString(Main.getIP, showIP));
        _ipPlate.SetSnapPoint("IP", 0);
        // The starting icon follows showIP, which is false here, so the Tick_On image is loaded.
        _ipvisButton = new UIColoredImageButton(Main.Assets.Request<Texture2D>(!showIP ? "Images/Inventory_Tick_On" : "Images/Inventory_Tick_Off", AssetRequestMode.ImmediateLoad), bRounded: true)
        {
            HAlign = 1f
        };
        _ipvisButton.Width = StyleDimension.FromPixels(40f);
        _ipvisButton.Height = StyleDimension.FromPixels(40f);
        _ipvisButton.RescaleToSize = true;
        _ipvisButton.Left = StyleDimension.FromPixelsAndPercent(0f, 0f);
        _ipvisButton.Top = StyleDimension.FromPixels(top);
        _ipvisButton.OnLeftMouseDown += _ipvisButton_OnLeftMouseDown;
        // Each row starts 8px below the previous plate; the toggle beside it shares the same top
        // value.
        top += _ipPlate.Height.Pixels + 8f;
        _portPlate = new UICharacterNameButton(Language.GetText("UI.ConnectionServerPort"), Language.GetText("UI.ConnectionEnterServerPort"));
        _portPlate.Width = StyleDimension.FromPixelsAndPercent(-42f, 1f);
        _portPlate.Left = StyleDimension.FromPixelsAndPercent(-21f, 0f);
        _portPlate.HAlign = 0.5f;
        _portPlate.Top = StyleDimension.FromPixels(top);
        _portPlate.OnLeftMouseDown += Click_Port;
        _portPlate.TextValue.TextOriginX = 1f;
        _portPlate.TextValue.Width = StyleDimension.FromPixelsAndPercent(0f - _portPlate.TextValue.Left.Pixels - 12f, 1f);
        _portPlate.SetContents(MaskString(Main.getPort, showPort));
        _portPlate.SetSnapPoint("Port", 0);
        _portvisButton = new UIColoredImageButton(Main.Assets.Request<Texture2D>(!showPort ? "Images/Inventory_Tick_On" : "Images/Inventory_Tick_Off", AssetRequestMode.ImmediateLoad), bRounded: true)
        {
            HAlign = 1f
        };
        _portvisButton.Width = StyleDimension.FromPixels(40f);
        _portvisButton.Height = StyleDimension.FromPixels(40f);
        _portvisButton.RescaleToSize = true;
        _portvisButton.Left = StyleDimension.FromPixelsAndPercent(0f, 0f);
        _portvisButton.Top = StyleDimension.FromPixels(top);
        _portvisButton.OnLeftMouseDown += _portvisButton_OnLeftMouseDown;
        top += _portPlate.Height.Pixels + 8f;
        _passwordPlate = new UICharacterNameButton(Language.GetText("UI.ConnectionPassword"), Language.GetText("UI.ConnectionPasswordEmpty"));
        _passwordPlate.Width = StyleDimension.FromPixelsAndPercent(-42f, 1f);
        _passwordPlate.Left = StyleDimension.FromPixelsAndPercent(-21f, 0f);
        _passwordPlate.HAlign = 0.5f;
        _passwordPlate.Top = StyleDimension.FromPixels(top);
        _passwordPlate.OnLeftMouseDown += Click_Password;
        _passwordPlate.SetContents(MaskString(Netplay.ServerPassword, showPassword));
        _passwordPlate.TextValue.TextOriginX = 1f;
        _passwordPlate.TextValue.Width = StyleDimension.FromPixelsAndPercent(0f - _passwordPlate.TextValue.Left.Pixels - 12f, 1f);
        _passwordPlate.SetSnapPoint("Password", 0);
        _passwordvisButton = new UIColoredImageButton(Main.Assets.Request<Texture2D>(!showPassword ? "Images/Inventory_Tick_On" : "Images/Inventory_Tick_Off", AssetRequestMode.ImmediateLoad), bRounded: true)
        {
            HAlign = 1f
        };
        _passwordvisButton.Width = StyleDimension.FromPixels(40f);
        _passwordvisButton.Height = StyleDimension.FromPixels(40f);
        _passwordvisButton.RescaleToSize = true;
        _passwordvisButton.Left = StyleDimension.FromPixelsAndPercent(0f, 0f);
        _passwordvisButton.Top = StyleDimension.FromPixels(top);
        _passwordvisButton.OnLeftMouseDown += _passwordvisButton_OnLeftMouseDown;
        top += _passwordPlate.Height.Pixels + 8f;
        container.Append(_ipPlate);
        container.Append(_ipvisButton);
        container.Append(_portPlate);
        container.Append(_portvisButton);
        container.Append(_passwordPlate);
        container.Append(_passwordvisButton);
        // The Back and Add buttons go on the outer element, not the padded panel, so they sit
        // below the field area.
        MakeBackAndJoinbuttons(outerContainer);
        Append(outerContainer);
    }

    /// <summary>
    /// Flips this field's reveal flag, dims the toggle to half brightness while the value is
    /// hidden, and redraws the plate so the change shows at once.
    /// </summary>
    private void _ipvisButton_OnLeftMouseDown(UIMouseEvent evt, UIElement listeningElement)
    {
        showIP = !showIP;
        if (!showIP)
        {
            _ipvisButton.SetColor(Color.White * 0.5f);
        }
        else
        {
            _ipvisButton.SetColor(Color.White);
        }
        _ipPlate.SetContents(MaskString(Main.getIP, showIP));
    }

    private void _portvisButton_OnLeftMouseDown(UIMouseEvent evt, UIElement listeningElement)
    {
        showPort = !showPort;
        if (!showPort)
        {
            _portvisButton.SetColor(Color.White * 0.5f);
        }
        else
        {
            _portvisButton.SetColor(Color.White);
        }
        _portPlate.SetContents(MaskString(Main.getPort, showPort));
    }

    private void _passwordvisButton_OnLeftMouseDown(UIMouseEvent evt, UIElement listeningElement)
    {
        showPassword = !showPassword;
        if (!showPassword)
        {
            _passwordvisButton.SetColor(Color.White * 0.5f);
        }
        else
        {
            _passwordvisButton.SetColor(Color.White);
        }
        _passwordPlate.SetContents(MaskString(Netplay.ServerPassword, showPassword));
    }

    /// <summary>
    /// Resets all three fields to hidden and brings the layout in line with the current
    /// Main.HidePassword before redrawing the plates.
    /// </summary>
    public void Refresh()
    {
        showIP = false;
        showPort = false;
        showPassword = false;
        // Layout is rebuilt only when the setting changed since the last Refresh, so the toggles
        // are never appended twice or removed when absent.
        if (displayWithPassHidden != Main.HidePassword)
        {
            if (Main.HidePassword)
            {
                _ipPlate.Width = StyleDimension.FromPixelsAndPercent(-42f, 1f);
                _ipPlate.Left = StyleDimension.FromPixelsAndPercent(-21f, 0f);
                _portPlate.Width = StyleDimension.FromPixelsAndPercent(-42f, 1f);
                _portPlate.Left = StyleDimension.FromPixelsAndPercent(-21f, 0f);
                _passwordPlate.Width = StyleDimension.FromPixelsAndPercent(-42f, 1f);
                _passwordPlate.Left = StyleDimension.FromPixelsAndPercent(-21f, 0f);
                _container.Append(_ipvisButton);
                _container.Append(_portvisButton);
                _container.Append(_passwordvisButton);
            }
            else
            {
                // With hiding off nothing is masked, so the plates take the full width and the
                // reveal toggles are taken out of the panel.
                _ipPlate.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
                _ipPlate.Left = StyleDimension.FromPixelsAndPercent(0f, 0f);
                _portPlate.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
                _portPlate.Left = StyleDimension.FromPixelsAndPercent(0f, 0f);
                _passwordPlate.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
                _passwordPlate.Left = StyleDimension.FromPixelsAndPercent(0f, 0f);
                _container.RemoveChild(_ipvisButton);
                _container.RemoveChild(_portvisButton);
                _container.RemoveChild(_passwordvisButton);
            }
            displayWithPassHidden = Main.HidePassword;
        }
        // All toggles go dim to match the reset flags above.
        _ipvisButton.SetColor(Color.White * 0.5f);
        _portvisButton.SetColor(Color.White * 0.5f);
        _passwordvisButton.SetColor(Color.White * 0.5f);
        _ipPlate.SetContents(MaskString(Main.getIP, showIP));
        _portPlate.SetContents(MaskString(Main.getPort, showPort));
        _passwordPlate.SetContents(MaskString(Netplay.ServerPassword, showPassword));
    }

    /// <summary>
    /// Returns a string of asterisks of the same length, so "7777" becomes "****"; the real text is
    /// returned when hiding is off or forceShow is set.
    /// </summary>
    private string MaskString(string src, bool forceShow)
    {
        if (Main.HidePassword && !forceShow)
            return new string('*', src.Length);
        return src;
    }

    public override void OnActivate()
    {
        // With a gamepad, selection starts on the address plate.
        if (PlayerInput.UsingGamepadUI)
        {
            UILinkPointNavigator.ChangePoint(AddressButtonIndex);
        }
        base.OnActivate();
    }

    /// <summary>
    /// Switches between add and edit mode by loading or restoring the shared statics; passing the
    /// current entry again does nothing.
    /// </summary>
    public void SetEditEntry(UIMultiplayerLobby.ServerInformation editEntry)
    {
        if (EditEntry == editEntry)
        {
            return;
        }
        if (editEntry != null)
        {
            // The backup is taken only when entering edit mode from add mode, so moving from one
            // edited entry to another keeps the values typed before the first edit.
            if (EditEntry == null)
            {
                backupIP = Main.getIP;
                backupPort = Main.getPort;
                backupPassword = Netplay.ServerPassword;
            }
            Main.getIP = editEntry.ServerIPText;
            Main.getPort = editEntry.ServerPort.ToString();
            Netplay.ServerPassword = editEntry.SavedPassword;
        }
        else
        {
            Main.getIP = backupIP;
            Main.getPort = backupPort;
            Netplay.ServerPassword = backupPassword;
        }
        // The plates are redrawn without forcing reveal, so they are masked whenever
        // Main.HidePassword is on, whatever the reveal flags hold.
        _ipPlate.SetContents(MaskString(Main.getIP, false));
        _portPlate.SetContents(MaskString(Main.getPort, false));
        _passwordPlate.SetContents(MaskString(Netplay.ServerPassword, false));
        // Labels change only on a transition between add and edit mode; edit to edit keeps them.
        // The containers are recalculated so the layout follows the new text.
        if (editEntry == null && EditEntry != null)
        {
            _title.SetText(Language.GetText("Crossplay.AddServerTitle"));
            _connectButton.SetText(Language.GetText("Crossplay.AddServerButton"));
            _backButton.SetText(Language.GetText("UI.Back"));
            _container.Recalculate();
            _outerContainer.Recalculate();

        }
        else if (editEntry != null && EditEntry == null)
        {
            _title.SetText(Language.GetText("UI.EditRemoteTitle"));
            _connectButton.SetText(Language.GetText("UI.Apply"));
            _backButton.SetText(Language.GetText("Crossplay.DiscardButton"));
            _container.Recalculate();
            _outerContainer.Recalculate();
        }
        EditEntry = editEntry;
    }

    public override void PreUpdate()
    {
        base.PreUpdate();
    }

    private void Click_GoBack(UIMouseEvent evt, UIElement listeningElement)
    {
        GoBack();
    }

    /// <summary>
    /// Leaving by any route ends edit mode first, which restores the values typed before editing,
    /// then reopens the lobby.
    /// </summary>
    private void GoBack()
    {
        SoundEngine.PlaySound(SoundID.MenuClose);
        SetEditEntry(null);
        Main.OpenMPLobbyUI();
    }

    private void MakeBackAndJoinbuttons(UIElement outerContainer)
    {
        _backButton = new UITextPanel<LocalizedText>(Language.GetText("UI.Back"), 0.7f, large: true);
        // Half the outer width less 10px, 50px tall and anchored to the bottom left; the connect
        // button copies this style and only moves to the right.
        _backButton.Width.Set(-10f, 0.5f);
        _backButton.Height.Set(50f, 0f);
        _backButton.VAlign = 1f;
        _backButton.HAlign = 0f;
        _backButton.Top.Set(-45f, 0f);
        _backButton.OnMouseOver += FadedMouseOver;
        _backButton.OnMouseOut += FadedMouseOut;
        _backButton.OnLeftClick += Click_GoBack;
        outerContainer.Append(_backButton);
        _connectButton = new UITextPanel<LocalizedText>(Language.GetText("Crossplay.AddServerButton"), 0.7f, large: true);
        _connectButton.CopyStyle(_backButton);
        _connectButton.HAlign = 1f;
        _connectButton.OnMouseOver += FadedMouseOver;
        _connectButton.OnMouseOut += FadedMouseOut;
        _connectButton.OnLeftClick += ConnectClick;
        outerContainer.Append(_connectButton);
    }

    /// <summary>
    /// Hover styling is applied to the event target, so one handler serves both bottom buttons.
    /// </summary>
    private void FadedMouseOver(UIMouseEvent evt, UIElement listeningElement)
    {
        SoundEngine.PlaySound(SoundID.MenuTick);
        ((UIPanel)evt.Target).BackgroundColor = new Color(73, 94, 171);
        ((UIPanel)evt.Target).BorderColor = Colors.FancyUIFatButtonMouseOver;
    }

    private void FadedMouseOut(UIMouseEvent evt, UIElement listeningElement)
    {
        ((UIPanel)evt.Target).BackgroundColor = new Color(63, 82, 151) * 0.7f;
        ((UIPanel)evt.Target).BorderColor = Color.Black;
    }

    /// <summary>
    /// Three outcomes: an empty address opens the address keyboard in forced mode, edit mode writes
    /// the values back into the entry, and add mode fills the Netplay and Main statics and adds a
    /// new entry. The last two both end in GoBack.
    /// </summary>
    private void ConnectClick(UIMouseEvent evt, UIElement listeningElement)
    {
        // When reached from OnFinishedIP after forced input the flag is still set, so the open
        // sound is not played a second time.
        if (!forceServerinput)
        {
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }
        if (string.IsNullOrEmpty(Main.getIP))
        {
            ForceServerInput();
        }
        else if (EditEntry != null)
        {
            // The port text is parsed as an int here and as a ushort in the add branch;
            // OnFinishedPort only stores text that Main.IsGoodPortAddress accepts.
            EditEntry.UpdateSavedInfo(Main.getIP, int.Parse(Main.getPort), Netplay.ServerPassword);
            GoBack();
        }
        else
        {
            Netplay.ServerIPText = Main.getIP;
            Netplay.ListenPort = ushort.Parse(Main.getPort);
            // A non-empty password turns on autoPass; an empty one turns it off.
            Main.autoPass = !string.IsNullOrEmpty(Netplay.ServerPassword);
            Main.LocalModeServer = !RememberConnection;
            Main.ServerHasRemoteIP = false;
            Main.ServerHasPassword = false;
            // The statics above are set before this call, which is passed no arguments.
            Netplay.AddNewServerEntry();
            GoBack();
        }
    }

    /// <summary>
    /// Back from the input system behaves like the Back button, including leaving edit mode.
    /// </summary>
    public void HandleBackButtonUsage()
    {
        GoBack();
    }

    private void Click_IP(UIMouseEvent evt, UIElement listeningElement)
    {
        SoundEngine.PlaySound(SoundID.MenuOpen);
        Main.clrInput();
        // Any address is accepted, including an empty one; OnCanceledInput is shared with the port
        // and password keyboards.
        UIVirtualKeyboard keyboard = new UIVirtualKeyboard(Lang.menu[89].Value, Main.getIP, OnFinishedIP, OnCanceledInput, 0, allowEmpty: true, 200);
        // The keyboard masks its contents under the same setting that masks the plates.
        keyboard.HideContents = Main.HidePassword;
        Main.MenuUI.SetState(keyboard);
    }

    /// <summary>
    /// Stores the address and returns to this screen. If the keyboard was forced by ConnectClick
    /// and the address is now non-empty, the connect step runs again. The flag is cleared only
    /// afterwards so ConnectClick still sees it. An empty address just clears the flag and stays
    /// here.
    /// </summary>
    private void OnFinishedIP(string ip)
    {
        Main.getIP = ip;
        _ipPlate.SetContents(MaskString(Main.getIP, showIP));
        Main.MenuUI.SetState(this);
        if (forceServerinput)
        {
            if (!string.IsNullOrEmpty(Main.getIP))
            {
                ConnectClick(null, null);
            }
            forceServerinput = false;
        }
    }

    /// <summary>
    /// Cancelling any keyboard leaves the statics unchanged and drops forced mode, so the next
    /// successful address entry will not trigger a connect.
    /// </summary>
    private void OnCanceledInput()
    {
        forceServerinput = false;
        Main.MenuUI.SetState(this);
    }

    /// <summary>
    /// Same keyboard as Click_IP, but with the forced flag set and no open sound, because
    /// ConnectClick has already played it.
    /// </summary>
    private void ForceServerInput()
    {
        forceServerinput = true;
        Main.clrInput();
        UIVirtualKeyboard keyboard = new UIVirtualKeyboard(Lang.menu[89].Value, Main.getIP, OnFinishedIP, OnCanceledInput, 0, allowEmpty: true, 200);
        keyboard.HideContents = Main.HidePassword;
        Main.MenuUI.SetState(keyboard);
    }

    private void Click_Port(UIMouseEvent evt, UIElement listeningElement)
    {
        SoundEngine.PlaySound(SoundID.MenuOpen);
        Main.clrInput();
        UIVirtualKeyboard keyboard = new UIVirtualKeyboard(Lang.menu[90].Value, Main.getPort, OnFinishedPort, OnCanceledInput, 0, allowEmpty: true, 20);
        keyboard.HideContents = Main.HidePassword;
        Main.MenuUI.SetState(keyboard);
    }

    /// <summary>
    /// A rejected port leaves the previous value in place, but the plate is still redrawn and this
    /// screen restored.
    /// </summary>
    private void OnFinishedPort(string port)
    {
        if (Main.IsGoodPortAddress(port))
        {
            Main.getPort = port;
        }
        _portPlate.SetContents(MaskString(Main.getPort, showPort));
        Main.MenuUI.SetState(this);
    }

    private void Click_Password(UIMouseEvent evt, UIElement listeningElement)
    {
        SoundEngine.PlaySound(SoundID.MenuOpen);
        Main.clrInput();
        UIVirtualKeyboard keyboard = new UIVirtualKeyboard(Lang.menu[7].Value, Netplay.ServerPassword, OnFinishedPassword, OnCanceledInput, 0, allowEmpty: true, 20);
        keyboard.HideContents = Main.HidePassword;
        Main.MenuUI.SetState(keyboard);
    }

    /// <summary>
    /// Any password is stored, including an empty one, which ConnectClick later reads as no
    /// password.
    /// </summary>
    private void OnFinishedPassword(string password)
    {
        Netplay.ServerPassword = password;
        _passwordPlate.SetContents(MaskString(Netplay.ServerPassword, showPassword));
        Main.MenuUI.SetState(this);
    }

    /// <summary>
    /// Gamepad points are set after drawing so their positions come from the current layout.
    /// </summary>
    public override void Draw(SpriteBatch spriteBatch)
    {
        base.Draw(spriteBatch);
        SetupGamepadPoints(spriteBatch);
    }

    /// <summary>
    /// Runs every frame. It pulls the selection back to the address plate if it is outside this
    /// screen's point range, places each point at the centre of its element, and links them. In the
    /// last two slots the address, port and password points form a chain, with password leading on
    /// to Add. Back and Add point to each other in the first two slots, and both lead up to
    /// password.
    /// </summary>
    private void SetupGamepadPoints(SpriteBatch spriteBatch)
    {
        UILinkPointNavigator.Shortcuts.BackButtonCommand = 7;
        if (UILinkPointNavigator.CurrentPoint < AddressButtonIndex || UILinkPointNavigator.CurrentPoint > AddButtonIndex)
            UILinkPointNavigator.ChangePoint(AddressButtonIndex);
        UILinkPointNavigator.SetPosition(BackButtonIndex, _backButton.GetDimensions().ToRectangle().Center.ToVector2());
        UILinkPointNavigator.SetPosition(AddButtonIndex, _connectButton.GetDimensions().ToRectangle().Center.ToVector2());
        UILinkPointNavigator.SetPosition(AddressButtonIndex, _ipPlate.GetDimensions().ToRectangle().Center.ToVector2());
        UILinkPointNavigator.SetPosition(PortButtonIndex, _portPlate.GetDimensions().ToRectangle().Center.ToVector2());
        UILinkPointNavigator.SetPosition(PasswordButtonIndex, _passwordPlate.GetDimensions().ToRectangle().Center.ToVector2());
        UILinkPointNavigator.Points[BackButtonIndex].SetLinks(-3, AddButtonIndex, PasswordButtonIndex, -2);
        UILinkPointNavigator.Points[AddButtonIndex].SetLinks(BackButtonIndex, -4, PasswordButtonIndex, -2);
        UILinkPointNavigator.Points[PasswordButtonIndex].SetLinks(-3, -4, PortButtonIndex, AddButtonIndex);
        UILinkPointNavigator.Points[PortButtonIndex].SetLinks(-3, -4, AddressButtonIndex, PasswordButtonIndex);
        UILinkPointNavigator.Points[AddressButtonIndex].SetLinks(-3, -4, -1, PortButtonIndex);
    }
}
