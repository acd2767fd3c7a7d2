/*
 * The panel's scene, built in code in place of the engine's scene file: every script on its
 * GameObject, with the serialised fields a scene would hold and each button wired to the method
 * the scripts offer for it. Templates (device row, warning row, licence notification) sit under an
 * inactive root; art is blank placeholders.
 */
using System;
using System.Collections;
using System.Reflection;
using Leap.Unity;
using TMPro;
using Ultraleap.UI;
using UnityEngine;
using UnityEngine.UI;
using Notification = LicenseActivationUI.Notification;

/// <summary>
/// Every object is made through Ui, so each has a RectTransform and keeps its local layout when
/// parented. Serialised fields are set by name in name/value pairs, so the strings here must match
/// the scripts' field names exactly.
/// </summary>
public static class ControlPanelScene
{
    /// <summary>
    /// The root stays inactive until the last line, so scripts added under it do not run Awake
    /// until every field set below is in place. For example, CameraFeedControl.Awake subscribes to
    /// its dropdown and toggles at once.
    /// </summary>
    public static void Build()
    {
        var root = Ui("Panel", null);
        root.SetActive(false);
        // Templates is never activated, so the device row, warning row and notification built
        // under it stay inert; they reach scripts only through fields such as _warningPrefab and
        // _connectedDevicePrefab.
        var templates = Ui("Templates", null);
        templates.SetActive(false);

        var service = Ui("Service", root);
        // The provider is kept so it can be handed to the Visualizer as _serviceProvider further
        // down.
        var provider = service.AddComponent<LeapServiceProvider>();
        service.AddComponent<TrackingServiceConfig>();
        service.AddComponent<LeapDiagnosticAPI>();
        service.AddComponent<ServiceStatus>();

        var sidebar = Ui("Sidebar", root);
        var licence = Ui("Licence", sidebar);
        // Licensing receives the sidebar's Licence panel; that panel's own status script and
        // Manage button are attached in the licence section near the end.
        Add<Licensing>(Ui("Licensing", root), "_licensingUI", licence);

        // Status
        var status = Ui("Status", root);
        var deviceText = Text("Device", status, "Disconnected");
        var icons = Add<ActiveDeviceIcon>(Ui("Icons", status));
        // Adds one DeviceIcon per name, in this order, pairing the name as deviceType with an
        // Image on a child object of the same name.
        foreach (var name in new[] { "Unknown", "Leap Motion Controller", "Dragonfly", "Nightcrawler", "Stereo IR 170", "SIR170", "3Di", "Leap Motion Controller 2", "Disconnected" })
        {
            icons.deviceIcons.Add(new ActiveDeviceIcon.DeviceIcon { deviceType = name, image = Ui(name, icons.gameObject).AddComponent<Image>() });
        }
        var state = Text("State", status);
        var dot = Ui("Dot", state.gameObject);
        dot.AddComponent<Image>();
        // The Dot gets an Image before its UIGradient because UIGradient.uiGraphic looks up a
        // Graphic on its own object.
        var stateControl = Add<TrackingSoftwareStatus>(state.gameObject, "textMesh", state, "serviceStatusDot", dot.AddComponent<UIGradient>());
        // Each of the four gradient fields is built by reflection from its declared type, with a
        // lighter first colour and a darker second colour.
        Gradient(stateControl, "stoppedGradient", new Color(0.8f, 0.1f, 0.1f), new Color(0.5f, 0f, 0f));
        Gradient(stateControl, "pausedGradient", new Color(1f, 0.7f, 0f), new Color(0.8f, 0.5f, 0f));
        Gradient(stateControl, "trackingGradient", new Color(0.1f, 0.8f, 0.4f), new Color(0f, 0.5f, 0.3f));
        Gradient(stateControl, "idleGradient", new Color(0.6f, 0.6f, 0.6f), new Color(0.4f, 0.4f, 0.4f));
        // Info starts at alpha 1, so the frame rate and version details are visible at launch,
        // which matches the button's first label, Hide Info.
        var info = Fader(Ui("Info", status), 1f);
        var deviceFps = Text("DeviceFps", info.gameObject);
        var deviceMs = Text("DeviceMs", info.gameObject);
        var appFps = Text("AppFps", info.gameObject);
        var appMs = Text("AppMs", info.gameObject);
        // The string is parsed into VersionNumber's private enum, so it must match one of that
        // enum's member names exactly.
        Version(info.gameObject, "Version", "CONTROL_PANEL");
        Version(info.gameObject, "ServiceVersion", "TRACKING_SERVICE");
        var infoButton = Button("InfoButton", status, "Hide Info");
        // The label is found with includeInactive true because everything under the root is still
        // inactive here, and a plain search would skip it.
        var infoToggle = Add<SettingsToggleBtn>(infoButton.gameObject, "_fader", info, "_text", infoButton.GetComponentInChildren<TextMeshProUGUI>(true), "_btn", infoButton);
        infoButton.onClick.AddListener(infoToggle.ToggleUI);

        // Tracking mode, orientation and service settings
        var mode = Ui("Mode", root);
        // This TrackingModeControl is passed to the Visualizer below; XRSettingControl finds it on
        // its own with an inactive-inclusive search.
        var modeControl = Add<TrackingModeControl>(mode, "_dropdown", mode.AddComponent<TMP_Dropdown>());
        var loading = Ui("Loading", root);
        // The loading screen starts hidden, at alpha 0.
        loading.AddComponent<CanvasGroup>().alpha = 0f;
        loading.AddComponent<LoadingScreen>();
        var orientation = Ui("Orientation", root);
        Add<DeviceOrientationControl>(orientation, "_dropdown", orientation.AddComponent<TMP_Dropdown>());
        var handRender = Ui("HandRender", root);
        // The Images toggle's LeapDiagnosticControl receives the HandRender object, which holds
        // the camera feed renderers and hand views added below.
        Add<LeapDiagnosticControl>(Toggle("Images", root).gameObject, "command", LeapDiagnosticAPI.CommandMethod.GetAllowImages, "handRender", handRender);
        Add<LeapDiagnosticControl>(Toggle("Analytics", root).gameObject, "command", LeapDiagnosticAPI.CommandMethod.GetAnalyticsEnabled);

        // Head-mounted settings: a header that expands the tilt correction row
        var xr = Ui("XR", root);
        var header = Ui("Header", xr);
        header.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 40f);
        var arrow = Ui("Arrow", header).AddComponent<Image>();
        var divider = Ui("Divider", xr);
        var tilt = Ui("Tilt", xr);
        // With a 40 header, one 40 row and spacing 4, XRSettingControl works out a closed height
        // of 40 and an expanded height of 40 + 4 + 40 = 84.
        tilt.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 40f);
        var slide = Ui("Slide", tilt);
        // The slide's handle is its Handle child. The LegacyToggleControl added next uses the same
        // SlideToggle as its _toggle.
        var slideToggle = Add<SlideToggle>(slide, "_handle", Ui("Handle", slide).GetComponent<RectTransform>());
        Add<LegacyToggleControl>(slide, "_toggle", slideToggle);
        var layout = xr.AddComponent<VerticalLayoutGroup>();
        layout.spacing = 4f;
        var xrControl = Add<XRSettingControl>(xr, "_verticalLayoutGroup", layout, "_divider", divider, "_xrSettingsHeader", header.GetComponent<RectTransform>(), "_xrSettingsObjects", new System.Collections.Generic.List<RectTransform> { tilt.GetComponent<RectTransform>() }, "_dropdownArrow", arrow);
        // The header's Expand button is the only thing wired to ToggleExpansion.
        Button("Expand", header, "Tilt correction").onClick.AddListener(xrControl.ToggleExpansion);

        // Camera feed view and the hand render it draws
        var feedLeft = Ui("FeedLeft", handRender).AddComponent<Renderer>();
        // FeedRight and ControllerRight are the objects CameraFeedControl turns on only while the
        // feed index is 1.
        var feedRight = Ui("FeedRight", handRender);
        var controllerRight = Ui("ControllerRight", handRender);
        // Each hand gets its own object, Camera and RawImage, with the chirality telling the
        // LeapOffsetRenderer which hand it draws.
        foreach (var (name, chirality) in new[] { ("Left", Chirality.Left), ("Right", Chirality.Right) })
        {
            var hand = Ui(name, handRender);
            Add<LeapOffsetRenderer>(hand, "_camera", hand.AddComponent<Camera>(), "_rawImg", hand.AddComponent<RawImage>(), "_chirality", chirality);
        }
        var capsules = Ui("Capsules", handRender);
        var capsuleRight = Ui("CapsuleRight", capsules).AddComponent<CapsuleHand>();
        var capsuleLeft = Ui("CapsuleLeft", capsules);
        capsuleLeft.AddComponent<CapsuleHand>();
        // The left capsule hand is given the right one as _toSyncTo, so its colours follow that
        // hand.
        Add<SyncCapsuleColours>(capsuleLeft, "_toSyncTo", capsuleRight);
        var feed = Ui("Feed", root);
        var feedType = Ui("FeedType", feed);
        // _items lists Single before Dual, so Dual is the entry at index 1, the value
        // CameraFeedControl treats as the dual feed. The choice is saved under CameraFeed.
        var feedDropdown = Add<DropdownControl>(feedType, "_dropdown", feedType.AddComponent<TMP_Dropdown>(), "_items", new System.Collections.Generic.List<string> { "Single", "Dual" }, "_settingString", "CameraFeed");
        var distortion = Add<ToggleControl>(Toggle("Distortion", feed).gameObject, "_settingString", "CameraDistortion");
        var mirror = Add<ToggleControl>(Toggle("Mirror", feed).gameObject, "_settingString", "CameraMirrored");
        // Each ToggleControl is pointed at the Toggle made by the Toggle helper on the same
        // object.
        foreach (var control in new[] { distortion, mirror })
        {
            EngineHost.SetField(control, "_toggle", control.GetComponent<Toggle>());
        }
        // Materials gives two-entry lists, index 0 plain and index 1 distorted, which GetMaterial
        // needs. For example, Dual with distortion on selects the material named DualDistorted.
        Add<CameraFeedControl>(feed, "_singleMaterials", Materials("Single"), "_dualMaterials", Materials("Dual"), "_cameraFeedGroup", feedDropdown, "_distortionControl", distortion, "_cameraMirroredControl", mirror,
            "_renderers", new System.Collections.Generic.List<Renderer> { feedLeft, feedRight.AddComponent<Renderer>() }, "_desktopHandRender", handRender, "_handFeedRightRenderer", feedRight, "_handFeedRightController", controllerRight);
        // The ShowHands state is saved under its setting name, and each change switches the
        // Capsules object on or off directly through SetActive.
        var showHands = Toggle("ShowHands", feed);
        Add<ToggleSettingSaver>(showHands.gameObject, "_toggle", showHands, "_settingString", "ShowHands");
        showHands.onValueChanged.AddListener(capsules.SetActive);

        // Warnings, with a row for each warning the scripts raise
        var warnings = Fader(Ui("Warnings", root), 0f);
        // The warning row template holds a Text and an Image child.
        var warningRow = Ui("WarningRow", templates);
        Text("Text", warningRow);
        Ui("Image", warningRow).AddComponent<Image>();
        // WarningControl gets the template row, and the List child under Warnings as the parent
        // for the rows it makes.
        var warningControl = Add<WarningControl>(warnings.gameObject, "_warningPrefab", warningRow, "_warningLayout", Ui("List", warnings.gameObject).transform);
        foreach (var (type, colour) in new[] { (WarningControl.WarningType.Warning, new Color(1f, 0.7f, 0f)), (WarningControl.WarningType.Information, Color.white), (WarningControl.WarningType.Loading, Color.white) })
        {
            // One image entry per warning type: amber for Warning and white for Information and
            // Loading, each with a blank sprite named after its type.
            List(warningControl, "_warningTypeImages", new object[] { "warningType", type, "sprite", Blank<Sprite>(type.ToString()), "color", colour });
        }
        // Each warning ID is paired with its type and message and appended in this order to
        // WarningControl's _warnings list.
        foreach (var (id, type, message) in new[] {
            ("ultraleap_service", WarningControl.WarningType.Warning, "Tracking service not running"),
            ("ultraleap_device", WarningControl.WarningType.Warning, "No hand tracking device connected"),
            ("ultraleap_device_disconnected", WarningControl.WarningType.Warning, "Chosen device disconnected"),
            ("ultraleap_model_load", WarningControl.WarningType.Loading, "Loading tracking mode..."),
            ("ultraleap_model_changed", WarningControl.WarningType.Information, "Tracking mode changed by another application"),
            ("ultraleap_lmc2_usb2", WarningControl.WarningType.Warning, "Leap Motion Controller 2 connected over USB 2: use a USB 3 port"),
            ("ultraleap_usb_hub", WarningControl.WarningType.Warning, "Low device frame rate: connect the device directly, not through a USB hub") })
        {
            List(warningControl, "_warnings", new object[] { "warningID", id, "warningType", type, "warningMessage", message });
        }
        var visualizer = Ui("Visualizer", root);
        var devices = Fader(Ui("Devices", root), 0f);
        // The device list component is created here so the Visualizer can reference it; its own
        // fields are set later through the Add overload that takes a component.
        var deviceList = devices.gameObject.AddComponent<PopulateDeviceList>();
        // feed.GetComponent fetches the CameraFeedControl added above, since that Add call's
        // result was not kept.
        var visualizerControl = Add<Visualizer>(visualizer, "_trackingModeControl", modeControl, "_cameraFeedControl", feed.GetComponent<CameraFeedControl>(), "_serviceProvider", provider, "_activeDeviceIcon", icons,
            "_deviceText", deviceText, "_applicationFrameRateText", appFps, "_applicationMSText", appMs, "_deviceFrameRateText", deviceFps, "_deviceMSText", deviceMs, "_warningControl", warningControl, "deviceList", deviceList);
        Add<USBHubWarning>(visualizer, "_visualizer", visualizerControl, "_warningControl", warningControl);

        // Help pop-up and links
        var help = Fader(Ui("Help", root), 0f);
        // The Link button is added as a MultiImageButton through the type parameter, and it starts
        // inactive.
        var link = Button("Link", help.gameObject, "Open", typeof(MultiImageButton));
        link.gameObject.SetActive(false);
        var helpControl = Add<HelpControl>(help.gameObject, "_helpHeader", Text("Title", help.gameObject), "_helpBodyText", Text("Body", help.gameObject), "_fader", help, "_linkButton", link);
        foreach (var (id, title, message, url) in new[] {
            ("mode", "Tracking mode", "Desktop: the camera faces up from a desk. Head Mounted: the camera is fixed to a headset. Screentop: the camera faces down from the top of a screen.", "https://example.org/help/tracking-modes"),
            ("orientation", "Camera orientation", "Inverted turns the tracking round for a camera mounted upside down.", ""),
            ("logs", "Tracking logs", "The tracking service writes its logs to its log folder.", "TRACKING_LOG_LOCATION") })
        {
            // The button name is built from the ID, so mode gives HelpMode. Each lambda captures
            // that iteration's own id, so each button opens its own message.
            List(helpControl, "_helpMessages", new object[] { "ID", id, "title", title, "message", message, "link", url });
            Button("Help" + char.ToUpper(id[0]) + id.Substring(1), root, "?").onClick.AddListener(() => helpControl.ShowHelpMsg(id));
        }
        Button("Close", help.gameObject, "Close").onClick.AddListener(helpControl.CloseHelp);
        var links = Ui("Links", root).AddComponent<ControlPanelOpenURL>();
        // The Website button passes a fixed address to ControlPanelOpenURL.OpenURL.
        Button("Website", links.gameObject, "Website").onClick.AddListener(() => links.OpenURL("https://example.org/"));

        // Device list and the button that opens it
        var deviceButton = Button("DeviceButton", root, "Devices");
        // The Devices button toggles the devices fader through ControlPanelToggleButton, while the
        // list's Close button fades it out directly.
        var openDevices = Add<ControlPanelToggleButton>(deviceButton.gameObject, "_fader", devices);
        deviceButton.onClick.AddListener(openDevices.ToggleUI);
        Button("Close", devices.gameObject, "Close").onClick.AddListener(devices.FadeOut);
        var deviceRow = Ui("DeviceRow", templates);
        var select = Button("Select", deviceRow, "Select");
        // The device row template holds labels for type, serial and firmware and a Select button;
        // a click calls SetAsActiveDevice on this row's entry.
        var entry = Add<DeviceListEntry>(deviceRow, "_deviceType", Text("Type", deviceRow), "_deviceSerial", Text("Serial", deviceRow), "_deviceFirmware", Text("Firmware", deviceRow),
            "_selectDeviceButton", select, "_selectDeviceButtonText", select.GetComponentInChildren<TextMeshProUGUI>(true));
        select.onClick.AddListener(entry.SetAsActiveDevice);
        // This call configures the PopulateDeviceList created earlier rather than adding a second
        // one, because the component overload of Add is chosen.
        Add<PopulateDeviceList>(deviceList, "_connectedDevicePrefab", deviceRow, "_connectedDeviceList", Ui("List", devices.gameObject), "_buttonToShowDeviceList", deviceButton.gameObject);

        // OpenXR layer row (its toggle sits two levels under the row) and the Linux options
        var openXR = Toggle("Switch", Ui("Group", Ui("OpenXR", root)));
        openXR.gameObject.AddComponent<UltraleapOpenXRToggle>();
        Ui("Linux", root).AddComponent<DisableLinuxOptions>();

        // Licence agreement prompt: its toggle accepts the agreement
        var eula = Fader(Ui("Eula", root), 0f);
        eula.gameObject.AddComponent<EULAPrompt>();
        Text("Text", eula.gameObject, "Please accept the licence agreement to use hand tracking.");
        // The Accept toggle checks the agreement status and is given the prompt's fader as
        // eulaFader.
        Add<LeapDiagnosticControl>(Toggle("Accept", eula.gameObject).gameObject, "command", LeapDiagnosticAPI.CommandMethod.GetEulaStatus, "eulaFader", eula);

        // Licence status and management
        var licences = Fader(Ui("Licences", root), 0f);
        var manage = Button("Manage", licence, "Manage");
        // The Manage button's fader starts at alpha 1, so it is visible at launch.
        Add<LicenseStatusUI>(licence, "_licenseColourBand", Ui("Band", licence).AddComponent<Image>(), "_licenseText", Text("Tag", licence), "_licenseDesc", Text("Desc", licence), "_manageButton", Fader(manage.gameObject, 1f));
        // The gating panel starts hidden; its two entries give the text and icon for a missing
        // internet connection and a missing camera.
        var gating = Fader(Ui("Gating", licences.gameObject), 0f).gameObject;
        var gatingUI = Add<LicenseGatingUI>(gating, "_icon", Ui("Icon", gating).AddComponent<Image>(), "_text", Text("Text", gating));
        List(gatingUI, "_content", new object[] { "Type", BaseLicenseManagementUI.GatingType.INTERNET, "WarningText", "No internet connection: Pro activation needs one.", "Icon", Blank<Sprite>("Internet") });
        List(gatingUI, "_content", new object[] { "Type", BaseLicenseManagementUI.GatingType.DEVICE, "WarningText", "No camera connected: connect one to activate Pro.", "Icon", Blank<Sprite>("Device") });
        var activation = Fader(Ui("Activation", licences.gameObject), 0f).gameObject;
        var key = Ui("Key", activation).AddComponent<TMP_InputField>();
        // The input field's text component is a Text child made under the field's own object.
        key.textComponent = Text("Text", key.gameObject);
        var activate = Button("Activate", activation, "Activate");
        var notification = Fader(Ui("Notification", templates), 0f).gameObject;
        // The notification's fader is the FadeUI that Fader just put on the same object.
        var notificationUI = Add<LicenseNotificationUI>(notification, "_faderForNotifications", notification.GetComponent<FadeUI>(), "_notificationText", Text("Text", notification),
            "_errorIcon", Ui("Error", notification), "_successIcon", Ui("Success", notification), "_infoIcon", Ui("Info", notification));
        Button("Dismiss", notification, "x").onClick.AddListener(notificationUI.Remove);
        var activationUI = Add<LicenseActivationUI>(activation, "_descText", Text("Desc", activation), "_keyInput", key, "_buttonText", activate.GetComponentInChildren<TextMeshProUGUI>(true), "_button", activate,
            "_notificationUI", notificationUI, "_notificationContainer", Ui("Notifications", activation).GetComponent<RectTransform>(), "_forwardServiceNotifications", true);
        activate.onClick.AddListener(activationUI.ProManagementButtonPress);
        // For every NotificationType, the icon is chosen from the enum name: SUCCESS gives the
        // success icon, otherwise PROGRESS gives the info icon, and anything else the error icon.
        // The message is Notifications at the enum's numeric value.
        foreach (Notification.NotificationType type in Enum.GetValues(typeof(Notification.NotificationType)))
        {
            var icon = type.ToString().Contains("SUCCESS") ? Notification.IconType.SUCCESS : type.ToString().Contains("PROGRESS") ? Notification.IconType.INFO : Notification.IconType.ERROR;
            List(activationUI, "_notifications", new object[] { "Type", type, "Icon", icon, "IsSingleInstance", true, "Message", Notifications[(int)type] });
        }
        var activated = Fader(Ui("Activated", licences.gameObject), 0f).gameObject;
        Text("Text", activated, "Pro licence activated.");
        // LicenseManagementUI ties together the gating panel, the activation panel and an
        // activated panel whose script is added here.
        var management = Add<LicenseManagementUI>(licences.gameObject, "_gatingUI", gatingUI, "_activationUI", activationUI, "_activatedUI", activated.AddComponent<LicenseActivatedUI>());
        Button("Close", licences.gameObject, "Close").onClick.AddListener(management.Hide);
        // Manage opens the licence management panel, and its Close button hides it.
        manage.onClick.AddListener(management.Show);

        // Activating the root at the end runs the scripts' Awake and OnEnable with every field
        // already set.
        root.SetActive(true);
    }

    /// <summary>
    /// Indexed by each NotificationType's numeric value, so the entries must follow the enum's
    /// order. A value of 16 or more would throw IndexOutOfRangeException.
    /// </summary>
    static readonly string[] Notifications =
    {
        "The service did not accept the licence key.",
        "The service did not remove the licence key.",
        "Pro licence activated.",
        "Activating licence...",
        "Licence activation failed.",
        "Licence removed.",
        "Removing licence...",
        "Licence removal failed.",
        "This licence has expired.",
        "Connect a camera to activate the licence.",
        "Connect to the internet to activate the licence.",
        "Connect a camera and the internet to activate the licence.",
        "This is not a Pro licence key.",
        "This licence belongs to another camera.",
        "",
        "Please enter a licence key.",
    };

    /// <summary>
    /// A null parent leaves the object at the scene root. SetParent with false keeps its local
    /// position and scale rather than its world ones.
    /// </summary>
    static GameObject Ui(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    /// <summary>
    /// Adds the component first, then sets its fields through the component overload.
    /// </summary>
    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        return Add(go.AddComponent<T>(), fields);
    }

    /// <summary>
    /// fields alternates name and value, so ("_a", x, "_b", y) sets two fields. With an odd count,
    /// the last name has no value and fields[i + 1] throws.
    /// </summary>
    static T Add<T>(T component, params object[] fields) where T : Component
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            EngineHost.SetField(component, (string)fields[i], fields[i + 1]);
        }
        return component;
    }

    /// <summary>
    /// The label is empty unless text is given.
    /// </summary>
    static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        var label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// type lets a Button subclass such as MultiImageButton be added; it defaults to Button. The
    /// label is a Label child.
    /// </summary>
    static Button Button(string name, GameObject parent, string label, Type type = null)
    {
        var go = Ui(name, parent);
        var button = (Button)go.AddComponent(type ?? typeof(Button));
        Text("Label", go, label);
        return button;
    }

    /// <summary>
    /// A bare Toggle with no graphics of its own.
    /// </summary>
    static Toggle Toggle(string name, GameObject parent)
    {
        return Ui(name, parent).AddComponent<Toggle>();
    }

    /// <summary>
    /// The CanvasGroup is added before FadeUI so FadeUI's required group is this one. Its alpha is
    /// the start state: FadeUI.IsVisible reads alpha &gt; 0 until a fade is first asked for.
    /// </summary>
    static FadeUI Fader(GameObject go, float alpha)
    {
        go.AddComponent<CanvasGroup>().alpha = alpha;
        return go.AddComponent<FadeUI>();
    }

    static void Version(GameObject parent, string name, string app)
    {
        var version = Text(name, parent).gameObject.AddComponent<VersionNumber>();
        // The enum type is taken from the private field, because VersionNumber's enum is private.
        EngineHost.SetField(version, "_app", Enum.Parse(Field(typeof(VersionNumber), "_app").FieldType, app));
    }

    static void Gradient(TrackingSoftwareStatus status, string field, Color color1, Color color2)
    {
        // The gradient object is built from the field's declared type, then its two colours are
        // set and it is stored in the field.
        var gradient = Activator.CreateInstance(Field(typeof(TrackingSoftwareStatus), field).FieldType);
        EngineHost.SetField(gradient, "color1", color1);
        EngineHost.SetField(gradient, "color2", color2);
        EngineHost.SetField(status, field, gradient);
    }

    // Appends an entry, made from name/value pairs, to a serialised list whose element type may be private to the script.
    static void List(Component target, string field, object[] values)
    {
        // An existing list is kept and appended to; a null one is replaced with a new instance of
        // the field's type. Either way the list is written back to the field.
        var info = Field(target.GetType(), field);
        var list = (IList)info.GetValue(target) ?? (IList)Activator.CreateInstance(info.FieldType);
        EngineHost.SetField(target, field, list);
        // The element type is the list's first generic argument, so the field must be a generic
        // list. true allows a non-public parameterless constructor.
        var item = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
        for (int i = 0; i < values.Length; i += 2)
        {
            EngineHost.SetField(item, (string)values[i], values[i + 1]);
        }
        list.Add(item);
    }

    static FieldInfo Field(Type type, string name)
    {
        // Walks up base types because GetField with NonPublic does not return private fields
        // declared on a base class.
        for (; type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                return field;
            }
        }
        // No match in the whole chain throws with the field name as the message.
        throw new ArgumentException(name);
    }

    static System.Collections.Generic.List<Material> Materials(string name)
    {
        // Index 0 is the plain material and index 1 the distorted one, matching
        // CameraFeedControl's distortion index.
        return new System.Collections.Generic.List<Material> { Blank<Material>(name), Blank<Material>(name + "Distorted") };
    }

    // Blank placeholder for art the scene would hold.
    static T Blank<T>(string name) where T : UnityEngine.Object, new()
    {
        // new() needs a public parameterless constructor; only the name is set.
        return new T { name = name };
    }
}
