/*
 * Defines the application's colour scheme as a tree of plain objects that System.Text.Json can
 * read from and write to JSON. ThemeConfig is the root, each of its properties is one screen area
 * or control group, and the leaves are hex colour strings. Every property carries a
 * JsonPropertyName equal to its C# name, so the JSON keys stay exactly as written whatever naming
 * policy the serializer options set. Defaults come from two places: the property initializers on
 * each class, which new() and deserialization of missing keys use, and the full explicit set built
 * by ThemeConfig.CreateRawStoneAgeTheme. Nothing here checks that a string is a valid colour; that
 * is left to the code that reads these values.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GTA5ModInstaller.Models
{
    /// <summary>
    /// Root of the theme tree. A plain new ThemeConfig() gets every section from that section's own
    /// initializers, except Background and Borders, which have no initializer and stay null. Those
    /// two are filled only when the JSON supplies them or when the instance comes from
    /// CreateRawStoneAgeTheme, so reading for example Background.Root on any other instance meets
    /// null.
    /// </summary>
    public class ThemeConfig
    {
        /// <summary>
        /// In CreateRawStoneAgeTheme these seven colours repeat section values. Root and Console
        /// equal Window.Background and ConsoleLog.Background, Sidebar and Header equal the sidebar
        /// and header backgrounds, and Card, CardHover and CardSecondary equal Cards.Background,
        /// Hover and Secondary. Nothing links the copies after construction, so changing one leaves
        /// the other as it was.
        /// </summary>
        [JsonPropertyName("Background")]
        public BackgroundColors Background { get; set; }

        /// <summary>
        /// Same null rule as Background. In the factory, Subtle and Glow copy Cards.Border and
        /// Cards.BorderGlow (#2E2E33 and #52525B) as separate strings.
        /// </summary>
        [JsonPropertyName("Borders")]
        public BorderColors Borders { get; set; }

        /// <summary>
        /// Default name for a new instance, or for JSON without this key. It differs from the name
        /// the factory sets, even though the section colours defined in this file are the same dark
        /// set in both cases.
        /// </summary>
        [JsonPropertyName("ThemeName")]
        public string ThemeName { get; set; } = "macOS Light Custom";

        /// <summary>
        /// Free text only; nothing in this file reads it. The default text tells whoever edits the
        /// JSON to change the hex codes and save with Ctrl+S to reload.
        /// </summary>
        [JsonPropertyName("Description")]
        public string Description { get; set; } = "Cấu hình toàn bộ đối tượng giao diện của Nexus ModMaster. Chỉnh sửa mã màu HEX bên dưới và bấm Ctrl+S để Hot-Reload ngay lập tức!";

        /// <summary>
        /// From here on each section is created eagerly with new(). After deserialization, a
        /// section whose key is absent still exists with its class defaults. A key given as an
        /// explicit JSON null, however, sets the property to null.
        /// </summary>
        [JsonPropertyName("Window")]
        public WindowTheme Window { get; set; } = new();

        [JsonPropertyName("SplashScreen")]
        public SplashScreenTheme SplashScreen { get; set; } = new();

        [JsonPropertyName("LoginDialog")]
        public LoginDialogTheme LoginDialog { get; set; } = new();

        [JsonPropertyName("Header")]
        public HeaderTheme Header { get; set; } = new();

        [JsonPropertyName("Sidebar")]
        public SidebarTheme Sidebar { get; set; } = new();

        [JsonPropertyName("StatusBar")]
        public StatusBarTheme StatusBar { get; set; } = new();

        [JsonPropertyName("Cards")]
        public CardThemes Cards { get; set; } = new();

        [JsonPropertyName("Typography")]
        public TypographyColors Typography { get; set; } = new();

        /// <summary>
        /// Two levels deep: each button kind is its own object, so a partial JSON entry for one
        /// kind is filled from that kind's class defaults (see ButtonThemes).
        /// </summary>
        [JsonPropertyName("Buttons")]
        public ButtonThemes Buttons { get; set; } = new();

        [JsonPropertyName("Inputs")]
        public InputThemes Inputs { get; set; } = new();

        [JsonPropertyName("Tabs")]
        public TabThemes Tabs { get; set; } = new();

        [JsonPropertyName("Badges")]
        public BadgeThemes Badges { get; set; } = new();

        [JsonPropertyName("ContextMenu")]
        public ContextMenuTheme ContextMenu { get; set; } = new();

        [JsonPropertyName("ScrollBar")]
        public ScrollBarTheme ScrollBar { get; set; } = new();

        [JsonPropertyName("Modals")]
        public ModalThemes Modals { get; set; } = new();

        [JsonPropertyName("ConsoleLog")]
        public ConsoleLogTheme ConsoleLog { get; set; } = new();

        [JsonPropertyName("Dashboard")]
        public DashboardTheme Dashboard { get; set; } = new();

        /// <summary>
        /// The key is spelled with a lowercase c. Under the serializer's default case-sensitive
        /// matching, a JSON key "GameConfig" would not bind here and the section would keep its
        /// defaults.
        /// </summary>
        [JsonPropertyName("Gameconfig")]
        public GameconfigTheme Gameconfig { get; set; } = new();

        [JsonPropertyName("CoreMods")]
        public CoreModsTheme CoreMods { get; set; } = new();

        /// <summary>
        /// The factory maps the named hues to greys and white. For example, Blue and Green are both
        /// #FFFFFF and Purple and Red are both #A1A1AA, so anything that picks an accent by hue
        /// name gets a neutral tone.
        /// </summary>
        [JsonPropertyName("Accents")]
        public AccentColors Accents { get; set; } = new();

        /// <summary>
        /// Builds a complete theme with every section spelled out, including Background and
        /// Borders, which new() leaves null. Each call returns a new object graph, so a caller can
        /// change it without touching another copy. For WindowTheme and the other section classes
        /// declared below, the values set here equal those classes' initializers. Changing a
        /// default in one place therefore does not change the other.
        /// </summary>
        public static ThemeConfig CreateRawStoneAgeTheme()
        {
            // The object initializer runs after ThemeConfig's own property initializers, so the
            // section objects created by those initializers are built first and then replaced by
            // the ones below. The two strings describe this theme as the in-code default used
            // while no style.custom.json file exists; which caller loads it is not decided in this
            // method.
            return new ThemeConfig
            {
                ThemeName = "Mặc định cứng trong code (Nền đen chữ trắng và ngược lại)",
                Description = "Chế độ mặc định trong code khi chưa có file style.custom.json: Nền đen chữ trắng, và ngược lại cho các thành phần tương phản.",
                Window = new WindowTheme
                {
                    Background = "#0A0A0C",
                    BackgroundGradientBottom = "#121214",
                    Border = "#27272A",
                    Shadow = "#80000000"
                },
                SplashScreen = new SplashScreenTheme
                {
                    Background = "#0A0A0C",
                    BackgroundGradientBottom = "#121214",
                    Border = "#27272A",
                    Shadow = "#80000000",
                    TechCardBg = "#121215",
                    TechCardBorder = "#27272A",
                    ProgressBarTrack = "#27272A"
                },
                LoginDialog = new LoginDialogTheme
                {
                    Background = "#0A0A0C",
                    BackgroundGradientBottom = "#121214",
                    Border = "#27272A",
                    Shadow = "#80000000"
                },
                Header = new HeaderTheme
                {
                    Background = "#121215",
                    Border = "#27272A",
                    Title = "#FFFFFF",
                    Subtitle = "#A1A1AA",
                    VersionBadgeBg = "#27272A",
                    VersionBadgeFg = "#FFFFFF",
                    StatusBadgeBg = "#18181B",
                    StatusBadgeBorder = "#3F3F46",
                    StatusBadgeFg = "#E4E4E7",
                    StatusDot = "#FFFFFF"
                },
                Sidebar = new SidebarTheme
                {
                    Background = "#0F0F12",
                    Border = "#27272A",
                    ItemNormalFg = "#A1A1AA",
                    ItemHoverBg = "#27272A",
                    ItemHoverFg = "#FFFFFF",
                    ItemActiveBg = "#FFFFFF",
                    ItemActiveFg = "#000000",
                    ItemActiveIndicator = "#FFFFFF",
                    CountdownCardBg = "#18181B",
                    CountdownCardTitle = "#A1A1AA",
                    CountdownCardDigit = "#FFFFFF"
                },
                StatusBar = new StatusBarTheme
                {
                    Background = "#0F0F12",
                    Border = "#27272A",
                    Text = "#A1A1AA",
                    StatusDot = "#FFFFFF"
                },
                Cards = new CardThemes
                {
                    Background = "#18181B",
                    Border = "#2E2E33",
                    BorderGlow = "#52525B",
                    Hover = "#222226",
                    Secondary = "#27272A",
                    SubCardBg = "#121215",
                    SubCardBorder = "#27272A"
                },
                Typography = new TypographyColors
                {
                    TextPrimary = "#FFFFFF",
                    TextSecondary = "#A1A1AA",
                    TextMuted = "#71717A",
                    TextAccent = "#FFFFFF"
                },
                Buttons = new ButtonThemes
                {
                    Primary = new ButtonStateTheme { Background = "#FFFFFF", Foreground = "#000000", Hover = "#E4E4E7", Active = "#D4D4D8" },
                    Secondary = new ButtonSecondaryTheme { Background = "#27272A", Foreground = "#FFFFFF", Border = "#3F3F46", Hover = "#3F3F46", Active = "#52525B" },
                    Success = new ButtonStateTheme { Background = "#E4E4E7", Foreground = "#000000", Hover = "#FFFFFF", Active = "#D4D4D8" },
                    Danger = new ButtonStateTheme { Background = "#27272A", Foreground = "#FFFFFF", Hover = "#3F3F46", Active = "#52525B" },
                    PlayButton = new PlayButtonTheme { GradientStart = "#FFFFFF", GradientEnd = "#D4D4D8", Foreground = "#000000", ShadowColor = "#40FFFFFF" },
                    WindowMinimize = new WindowControlTheme { Background = "#27272A", Foreground = "#FFFFFF", HoverBackground = "#3F3F46", HoverForeground = "#FFFFFF" },
                    WindowClose = new WindowControlTheme { Background = "#27272A", Foreground = "#FFFFFF", HoverBackground = "#52525B", HoverForeground = "#FFFFFF" }
                },
                Inputs = new InputThemes
                {
                    TextBox = new TextBoxTheme { Background = "#121215", Foreground = "#FFFFFF", Border = "#2E2E33", BorderHover = "#52525B", BorderFocused = "#FFFFFF", CaretColor = "#FFFFFF" },
                    ComboBox = new ComboBoxTheme { Background = "#121215", Foreground = "#FFFFFF", Border = "#2E2E33", BorderHover = "#52525B", BorderActive = "#FFFFFF", ArrowColor = "#A1A1AA", DropdownBackground = "#18181B", DropdownBorder = "#3F3F46", ItemHoverBackground = "#27272A", ItemHoverForeground = "#FFFFFF", ItemSelectedBackground = "#FFFFFF", ItemSelectedForeground = "#000000" }
                },
                Tabs = new TabThemes
                {
                    ActiveBackground = "#FFFFFF",
                    ActiveForeground = "#000000",
                    ActiveBorder = "#FFFFFF",
                    InactiveBackground = "#18181B",
                    InactiveForeground = "#A1A1AA",
                    HoverBackground = "#27272A"
                },
                Badges = new BadgeThemes
                {
                    SuccessBg = "#27272A",
                    SuccessBorder = "#52525B",
                    SuccessFg = "#FFFFFF",
                    WarningBg = "#222226",
                    WarningBorder = "#3F3F46",
                    WarningFg = "#E4E4E7",
                    DangerBg = "#18181B",
                    DangerBorder = "#52525B",
                    DangerFg = "#FFFFFF",
                    InfoBg = "#27272A",
                    InfoBorder = "#3F3F46",
                    InfoFg = "#D4D4D8"
                },
                ContextMenu = new ContextMenuTheme
                {
                    Background = "#18181B",
                    Border = "#2E2E33",
                    Foreground = "#FFFFFF",
                    ItemHoverBackground = "#27272A",
                    DangerForeground = "#FFFFFF"
                },
                ScrollBar = new ScrollBarTheme
                {
                    ThumbColor = "#3F3F46",
                    ThumbHoverColor = "#52525B",
                    TrackColor = "#00000000"
                },
                Modals = new ModalThemes
                {
                    BackdropOverlay = "#B3000000",
                    CardBackground = "#18181B",
                    CardBorder = "#2E2E33",
                    IconBadgeBg = "#27272A",
                    IconBadgeBorder = "#3F3F46",
                    SubtitleColor = "#A1A1AA",
                    PrimaryBoxBg = "#121215",
                    PrimaryBoxBorder = "#27272A",
                    FeatureCardBg = "#121215",
                    FeatureCardBorder = "#27272A",
                    FeatureCardFg = "#FFFFFF",
                    NoteBoxBg = "#222226",
                    NoteBoxBorder = "#3F3F46",
                    NoteBoxFg = "#E4E4E7",
                    ProgressBarTrack = "#27272A",
                    ProgressBarFill = "#FFFFFF"
                },
                ConsoleLog = new ConsoleLogTheme
                {
                    Background = "#0A0A0C",
                    Foreground = "#FFFFFF",
                    TimestampColor = "#71717A",
                    InfoColor = "#FFFFFF",
                    WarningColor = "#E4E4E7",
                    ErrorColor = "#FFFFFF"
                },
                Dashboard = new DashboardTheme
                {
                    HeroBannerBorder = "#2E2E33",
                    HeroBannerOverlay = "#80000000",
                    VerifiedBadgeBg = "#27272A",
                    HotlineBadgeBg = "#18181B",
                    HotlineBadgeFg = "#E4E4E7",
                    GamePathBadgeBg = "#40000000",
                    GamePathBadgeLabel = "#A1A1AA",
                    GamePathBadgeFg = "#FFFFFF",
                    EditionLegacyBg = "#27272A",
                    EditionLegacyBorder = "#3F3F46",
                    EditionLegacyFg = "#FFFFFF",
                    EditionEnhancedBg = "#3F3F46",
                    EditionEnhancedBorder = "#52525B",
                    EditionEnhancedFg = "#FFFFFF"
                },
                Gameconfig = new GameconfigTheme
                {
                    CardBg = "#18181B",
                    CardBorder = "#2E2E33",
                    DropZoneBg = "#121215",
                    DropZoneBorder = "#3F3F46",
                    AccentColor = "#FFFFFF",
                    InputBg = "#0A0A0C",
                    InputBorder = "#27272A",
                    BadgeBg = "#27272A",
                    BadgeFg = "#E4E4E7"
                },
                CoreMods = new CoreModsTheme
                {
                    CardBg = "#18181B",
                    CardBorder = "#2E2E33",
                    CategoryBadgeBg = "#27272A",
                    CategoryBadgeFg = "#FFFFFF",
                    LegacyBadgeBg = "#27272A",
                    LegacyBadgeFg = "#FFFFFF",
                    EnhancedBadgeBg = "#3F3F46",
                    EnhancedBadgeFg = "#FFFFFF",
                    StatusNotInstalledBg = "#121215",
                    StatusNotInstalledBorder = "#27272A",
                    StatusNotInstalledFg = "#A1A1AA",
                    StatusInstalledBg = "#27272A",
                    StatusInstalledBorder = "#52525B",
                    StatusInstalledFg = "#FFFFFF",
                    BottomBarBg = "#121215",
                    BottomBarBorder = "#27272A",
                    CardTarget = "#A1A1AA",
                    CardSeparator = "#52525B"
                },
                Accents = new AccentColors
                {
                    Blue = "#FFFFFF",
                    Cyan = "#E4E4E7",
                    Purple = "#A1A1AA",
                    Green = "#FFFFFF",
                    Orange = "#D4D4D8",
                    Red = "#A1A1AA"
                },
                Background = new BackgroundColors
                {
                    Root = "#0A0A0C",
                    Sidebar = "#0F0F12",
                    Header = "#121215",
                    Card = "#18181B",
                    CardHover = "#222226",
                    CardSecondary = "#27272A",
                    Console = "#0A0A0C"
                },
                Borders = new BorderColors
                {
                    Subtle = "#2E2E33",
                    Glow = "#52525B"
                }
            };
        }
    }

    /// <summary>
    /// Shadow uses eight hex digits where the other three properties use six, so whatever parses
    /// these strings has to accept both lengths.
    /// </summary>
    public class WindowTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#0A0A0C";

        [JsonPropertyName("BackgroundGradientBottom")]
        public string BackgroundGradientBottom { get; set; } = "#121214";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#27272A";

        [JsonPropertyName("Shadow")]
        public string Shadow { get; set; } = "#80000000";
    }

    /// <summary>
    /// VersionBadge has only background and foreground keys, while StatusBadge adds
    /// StatusBadgeBorder. A border colour exists for the status badge alone.
    /// </summary>
    public class HeaderTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#121215";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#27272A";

        [JsonPropertyName("Title")]
        public string Title { get; set; } = "#FFFFFF";

        [JsonPropertyName("Subtitle")]
        public string Subtitle { get; set; } = "#A1A1AA";

        [JsonPropertyName("VersionBadgeBg")]
        public string VersionBadgeBg { get; set; } = "#27272A";

        [JsonPropertyName("VersionBadgeFg")]
        public string VersionBadgeFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("StatusBadgeBg")]
        public string StatusBadgeBg { get; set; } = "#18181B";

        [JsonPropertyName("StatusBadgeBorder")]
        public string StatusBadgeBorder { get; set; } = "#3F3F46";

        [JsonPropertyName("StatusBadgeFg")]
        public string StatusBadgeFg { get; set; } = "#E4E4E7";

        [JsonPropertyName("StatusDot")]
        public string StatusDot { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// The active item inverts the scheme: ItemActiveBg #FFFFFF under ItemActiveFg #000000, against
    /// ItemNormalFg #A1A1AA on the dark Background #0F0F12. Changing only one of the active pair
    /// can leave active text the same colour as its fill. ItemActiveIndicator defaults to the same
    /// #FFFFFF as ItemActiveBg.
    /// </summary>
    public class SidebarTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#0F0F12";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#27272A";

        [JsonPropertyName("ItemNormalFg")]
        public string ItemNormalFg { get; set; } = "#A1A1AA";

        [JsonPropertyName("ItemHoverBg")]
        public string ItemHoverBg { get; set; } = "#27272A";

        [JsonPropertyName("ItemHoverFg")]
        public string ItemHoverFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("ItemActiveBg")]
        public string ItemActiveBg { get; set; } = "#FFFFFF";

        [JsonPropertyName("ItemActiveFg")]
        public string ItemActiveFg { get; set; } = "#000000";

        [JsonPropertyName("ItemActiveIndicator")]
        public string ItemActiveIndicator { get; set; } = "#FFFFFF";

        [JsonPropertyName("CountdownCardBg")]
        public string CountdownCardBg { get; set; } = "#18181B";

        [JsonPropertyName("CountdownCardTitle")]
        public string CountdownCardTitle { get; set; } = "#A1A1AA";

        [JsonPropertyName("CountdownCardDigit")]
        public string CountdownCardDigit { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// Background and Border default to the same #0F0F12 and #27272A as SidebarTheme, but they are
    /// separate strings and can be set apart.
    /// </summary>
    public class StatusBarTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#0F0F12";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#27272A";

        [JsonPropertyName("Text")]
        public string Text { get; set; } = "#A1A1AA";

        [JsonPropertyName("StatusDot")]
        public string StatusDot { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// Background, Border, BorderGlow, Hover and Secondary are the values the factory also copies
    /// into BackgroundColors and BorderColors. SubCardBg and SubCardBorder are for nested cards and
    /// have no copy there.
    /// </summary>
    public class CardThemes
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#18181B";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#2E2E33";

        [JsonPropertyName("BorderGlow")]
        public string BorderGlow { get; set; } = "#52525B";

        [JsonPropertyName("Hover")]
        public string Hover { get; set; } = "#222226";

        [JsonPropertyName("Secondary")]
        public string Secondary { get; set; } = "#27272A";

        [JsonPropertyName("SubCardBg")]
        public string SubCardBg { get; set; } = "#121215";

        [JsonPropertyName("SubCardBorder")]
        public string SubCardBorder { get; set; } = "#27272A";
    }

    /// <summary>
    /// TextPrimary and TextAccent both default to #FFFFFF, so accent text looks the same as primary
    /// text until one of them is changed.
    /// </summary>
    public class TypographyColors
    {
        [JsonPropertyName("TextPrimary")]
        public string TextPrimary { get; set; } = "#FFFFFF";

        [JsonPropertyName("TextSecondary")]
        public string TextSecondary { get; set; } = "#A1A1AA";

        [JsonPropertyName("TextMuted")]
        public string TextMuted { get; set; } = "#71717A";

        [JsonPropertyName("TextAccent")]
        public string TextAccent { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// A JSON object for one button kind replaces the whole instance with a new one, built from
    /// that class's own defaults, not from the values in these initializers. Example:
    /// {"Success":{"Background":"#00FF00"}} gives Success.Hover "#E4E4E7" from ButtonStateTheme,
    /// not the "#FFFFFF" set for Success below.
    /// </summary>
    public class ButtonThemes
    {
        /// <summary>
        /// Repeats ButtonStateTheme's own defaults exactly, so for Primary a partial JSON entry
        /// falls back to the same colours this initializer shows.
        /// </summary>
        [JsonPropertyName("Primary")]
        public ButtonStateTheme Primary { get; set; } = new ButtonStateTheme { Background = "#FFFFFF", Foreground = "#000000", Hover = "#E4E4E7", Active = "#D4D4D8" };

        [JsonPropertyName("Secondary")]
        public ButtonSecondaryTheme Secondary { get; set; } = new ButtonSecondaryTheme { Background = "#27272A", Foreground = "#FFFFFF", Border = "#3F3F46", Hover = "#3F3F46", Active = "#52525B" };

        /// <summary>
        /// Success and Danger share the ButtonStateTheme shape with Primary. Their values here
        /// differ from that class's defaults, so only these initializers and the factory give them
        /// their own colours.
        /// </summary>
        [JsonPropertyName("Success")]
        public ButtonStateTheme Success { get; set; } = new ButtonStateTheme { Background = "#E4E4E7", Foreground = "#000000", Hover = "#FFFFFF", Active = "#D4D4D8" };

        [JsonPropertyName("Danger")]
        public ButtonStateTheme Danger { get; set; } = new ButtonStateTheme { Background = "#27272A", Foreground = "#FFFFFF", Hover = "#3F3F46", Active = "#52525B" };

        [JsonPropertyName("PlayButton")]
        public PlayButtonTheme PlayButton { get; set; } = new PlayButtonTheme();

        /// <summary>
        /// WindowMinimize equals the WindowControlTheme defaults. WindowClose differs only in
        /// HoverBackground (#52525B instead of #3F3F46), so a JSON WindowClose object without
        /// HoverBackground falls back to #3F3F46.
        /// </summary>
        [JsonPropertyName("WindowMinimize")]
        public WindowControlTheme WindowMinimize { get; set; } = new WindowControlTheme { Background = "#27272A", Foreground = "#FFFFFF", HoverBackground = "#3F3F46", HoverForeground = "#FFFFFF" };

        [JsonPropertyName("WindowClose")]
        public WindowControlTheme WindowClose { get; set; } = new WindowControlTheme { Background = "#27272A", Foreground = "#FFFFFF", HoverBackground = "#52525B", HoverForeground = "#FFFFFF" };
    }

    /// <summary>
    /// GradientStart and GradientEnd are two independent stops. ShadowColor is the one eight-digit
    /// value in this class.
    /// </summary>
    public class PlayButtonTheme
    {
        [JsonPropertyName("GradientStart")]
        public string GradientStart { get; set; } = "#FFFFFF";

        [JsonPropertyName("GradientEnd")]
        public string GradientEnd { get; set; } = "#D4D4D8";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#000000";

        [JsonPropertyName("ShadowColor")]
        public string ShadowColor { get; set; } = "#40FFFFFF";
    }

    /// <summary>
    /// Shared by the minimize and close controls; each has a resting pair and a hover pair of
    /// background and foreground.
    /// </summary>
    public class WindowControlTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#27272A";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#FFFFFF";

        [JsonPropertyName("HoverBackground")]
        public string HoverBackground { get; set; } = "#3F3F46";

        [JsonPropertyName("HoverForeground")]
        public string HoverForeground { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// Its defaults are Primary's colours. Success and Danger take them too whenever their JSON
    /// entries omit a field.
    /// </summary>
    public class ButtonStateTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#FFFFFF";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#000000";

        [JsonPropertyName("Hover")]
        public string Hover { get; set; } = "#E4E4E7";

        [JsonPropertyName("Active")]
        public string Active { get; set; } = "#D4D4D8";
    }

    /// <summary>
    /// Same four states as ButtonStateTheme plus Border. The default Hover (#3F3F46) equals Border,
    /// so on hover the fill matches the outline.
    /// </summary>
    public class ButtonSecondaryTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#27272A";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#FFFFFF";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#3F3F46";

        [JsonPropertyName("Hover")]
        public string Hover { get; set; } = "#3F3F46";

        [JsonPropertyName("Active")]
        public string Active { get; set; } = "#52525B";
    }

    /// <summary>
    /// Both inputs are created eagerly, so a missing TextBox or ComboBox key leaves the defaults of
    /// the classes below.
    /// </summary>
    public class InputThemes
    {
        [JsonPropertyName("TextBox")]
        public TextBoxTheme TextBox { get; set; } = new TextBoxTheme();

        [JsonPropertyName("ComboBox")]
        public ComboBoxTheme ComboBox { get; set; } = new ComboBoxTheme();
    }

    /// <summary>
    /// The border moves through three keys: Border at rest (#2E2E33), BorderHover (#52525B), then
    /// BorderFocused (#FFFFFF). CaretColor is set apart from Foreground, though both default to
    /// #FFFFFF.
    /// </summary>
    public class TextBoxTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#121215";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#FFFFFF";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#2E2E33";

        [JsonPropertyName("BorderHover")]
        public string BorderHover { get; set; } = "#52525B";

        [JsonPropertyName("BorderFocused")]
        public string BorderFocused { get; set; } = "#FFFFFF";

        [JsonPropertyName("CaretColor")]
        public string CaretColor { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// The focused or open border key is BorderActive here, while TextBoxTheme calls it
    /// BorderFocused, so JSON for each input must use that input's own name. Selected dropdown
    /// items invert like the sidebar: ItemSelectedBackground #FFFFFF with ItemSelectedForeground
    /// #000000.
    /// </summary>
    public class ComboBoxTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#121215";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#FFFFFF";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#2E2E33";

        [JsonPropertyName("BorderHover")]
        public string BorderHover { get; set; } = "#52525B";

        [JsonPropertyName("BorderActive")]
        public string BorderActive { get; set; } = "#FFFFFF";

        [JsonPropertyName("ArrowColor")]
        public string ArrowColor { get; set; } = "#A1A1AA";

        [JsonPropertyName("DropdownBackground")]
        public string DropdownBackground { get; set; } = "#18181B";

        [JsonPropertyName("DropdownBorder")]
        public string DropdownBorder { get; set; } = "#3F3F46";

        [JsonPropertyName("ItemHoverBackground")]
        public string ItemHoverBackground { get; set; } = "#27272A";

        [JsonPropertyName("ItemHoverForeground")]
        public string ItemHoverForeground { get; set; } = "#FFFFFF";

        [JsonPropertyName("ItemSelectedBackground")]
        public string ItemSelectedBackground { get; set; } = "#FFFFFF";

        [JsonPropertyName("ItemSelectedForeground")]
        public string ItemSelectedForeground { get; set; } = "#000000";
    }

    /// <summary>
    /// There is a HoverBackground but no hover foreground key, so no hover text colour can be set
    /// for tabs. The active tab inverts to #000000 on #FFFFFF.
    /// </summary>
    public class TabThemes
    {
        [JsonPropertyName("ActiveBackground")]
        public string ActiveBackground { get; set; } = "#FFFFFF";

        [JsonPropertyName("ActiveForeground")]
        public string ActiveForeground { get; set; } = "#000000";

        [JsonPropertyName("ActiveBorder")]
        public string ActiveBorder { get; set; } = "#FFFFFF";

        [JsonPropertyName("InactiveBackground")]
        public string InactiveBackground { get; set; } = "#18181B";

        [JsonPropertyName("InactiveForeground")]
        public string InactiveForeground { get; set; } = "#A1A1AA";

        [JsonPropertyName("HoverBackground")]
        public string HoverBackground { get; set; } = "#27272A";
    }

    /// <summary>
    /// Four badge kinds, each with Bg, Border and Fg, for twelve strings in all. By default Success
    /// and Info share the #27272A fill and differ only by border (#52525B vs #3F3F46) and text
    /// (#FFFFFF vs #D4D4D8).
    /// </summary>
    public class BadgeThemes
    {
        [JsonPropertyName("SuccessBg")]
        public string SuccessBg { get; set; } = "#27272A";

        [JsonPropertyName("SuccessBorder")]
        public string SuccessBorder { get; set; } = "#52525B";

        [JsonPropertyName("SuccessFg")]
        public string SuccessFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("WarningBg")]
        public string WarningBg { get; set; } = "#222226";

        [JsonPropertyName("WarningBorder")]
        public string WarningBorder { get; set; } = "#3F3F46";

        [JsonPropertyName("WarningFg")]
        public string WarningFg { get; set; } = "#E4E4E7";

        [JsonPropertyName("DangerBg")]
        public string DangerBg { get; set; } = "#18181B";

        [JsonPropertyName("DangerBorder")]
        public string DangerBorder { get; set; } = "#52525B";

        [JsonPropertyName("DangerFg")]
        public string DangerFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("InfoBg")]
        public string InfoBg { get; set; } = "#27272A";

        [JsonPropertyName("InfoBorder")]
        public string InfoBorder { get; set; } = "#3F3F46";

        [JsonPropertyName("InfoFg")]
        public string InfoFg { get; set; } = "#D4D4D8";
    }

    /// <summary>
    /// DangerForeground defaults to the same #FFFFFF as Foreground, so danger items only read
    /// differently once one of the two is changed.
    /// </summary>
    public class ContextMenuTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#18181B";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#2E2E33";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#FFFFFF";

        [JsonPropertyName("ItemHoverBackground")]
        public string ItemHoverBackground { get; set; } = "#27272A";

        [JsonPropertyName("DangerForeground")]
        public string DangerForeground { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// ThumbColor and ThumbHoverColor use six hex digits while TrackColor uses eight, so both
    /// lengths occur within this one section.
    /// </summary>
    public class ScrollBarTheme
    {
        [JsonPropertyName("ThumbColor")]
        public string ThumbColor { get; set; } = "#3F3F46";

        [JsonPropertyName("ThumbHoverColor")]
        public string ThumbHoverColor { get; set; } = "#52525B";

        [JsonPropertyName("TrackColor")]
        public string TrackColor { get; set; } = "#00000000";
    }
}
