/*
 * Holds color settings as hex strings, one class per named part of the interface, with every
 * property starting at a usable default. With System.Text.Json, keys missing from a theme file
 * leave those initializer values in place, so a partial file overrides only the colors it names.
 * Each JsonPropertyName attribute pins the JSON key to the property's own spelling, so a naming
 * policy such as camelCase on the serializer options does not change which key is read. None of
 * the classes refers to another or has behavior, and this code does no parsing of the values.
 * Eight-digit values put the alpha byte first, as the 70% note on BackdropOverlay shows.
 */
using System.Text.Json.Serialization;

namespace GTA5ModInstaller.Models
{
    /// <summary>
    /// The defaults come from one gray ramp, with each border one step lighter than its fill, e.g.
    /// IconBadgeBg #27272A with IconBadgeBorder #3F3F46, and NoteBoxBg #222226 with NoteBoxBorder
    /// #3F3F46.
    /// </summary>
    public class ModalThemes
    {
        /// <summary>
        /// The leading B3 is the alpha byte: 0xB3 = 179, and 179 / 255 ≈ 0.70, which gives the 70%
        /// in the note, over zero color channels.
        /// </summary>
        [JsonPropertyName("BackdropOverlay")]
        public string BackdropOverlay { get; set; } = "#B3000000"; // 70% Black

        /// <summary>
        /// Same value as BackgroundColors.Card, but a separate property, so the two match only
        /// until a theme file sets one of them.
        /// </summary>
        [JsonPropertyName("CardBackground")]
        public string CardBackground { get; set; } = "#18181B"; // Zinc-900

        /// <summary>
        /// #2E2E33 is also the default of BorderColors.Subtle and DashboardTheme.HeroBannerBorder,
        /// and changing any one of them in JSON leaves the others as they are.
        /// </summary>
        [JsonPropertyName("CardBorder")]
        public string CardBorder { get; set; } = "#2E2E33";

        [JsonPropertyName("IconBadgeBg")]
        public string IconBadgeBg { get; set; } = "#27272A"; // Zinc-800

        [JsonPropertyName("IconBadgeBorder")]
        public string IconBadgeBorder { get; set; } = "#3F3F46"; // Zinc-700

        [JsonPropertyName("SubtitleColor")]
        public string SubtitleColor { get; set; } = "#A1A1AA"; // Zinc-400

        /// <summary>
        /// PrimaryBoxBg and FeatureCardBg both default to #121215, the same as
        /// BackgroundColors.Header.
        /// </summary>
        [JsonPropertyName("PrimaryBoxBg")]
        public string PrimaryBoxBg { get; set; } = "#121215";

        [JsonPropertyName("PrimaryBoxBorder")]
        public string PrimaryBoxBorder { get; set; } = "#27272A";

        [JsonPropertyName("FeatureCardBg")]
        public string FeatureCardBg { get; set; } = "#121215";

        [JsonPropertyName("FeatureCardBorder")]
        public string FeatureCardBorder { get; set; } = "#27272A";

        [JsonPropertyName("FeatureCardFg")]
        public string FeatureCardFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("NoteBoxBg")]
        public string NoteBoxBg { get; set; } = "#222226";

        [JsonPropertyName("NoteBoxBorder")]
        public string NoteBoxBorder { get; set; } = "#3F3F46";

        [JsonPropertyName("NoteBoxFg")]
        public string NoteBoxFg { get; set; } = "#E4E4E7";

        /// <summary>
        /// The track and fill defaults sit at opposite ends of the ramp, #27272A against #FFFFFF.
        /// </summary>
        [JsonPropertyName("ProgressBarTrack")]
        public string ProgressBarTrack { get; set; } = "#27272A";

        [JsonPropertyName("ProgressBarFill")]
        public string ProgressBarFill { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// Background defaults to #0A0A0C, equal to BackgroundColors.Root and BackgroundColors.Console.
    /// </summary>
    public class ConsoleLogTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#0A0A0C";

        [JsonPropertyName("Foreground")]
        public string Foreground { get; set; } = "#FFFFFF";

        [JsonPropertyName("TimestampColor")]
        public string TimestampColor { get; set; } = "#71717A";

        /// <summary>
        /// With the defaults, InfoColor and ErrorColor are both #FFFFFF and WarningColor is
        /// #E4E4E7, so any difference between log levels by color has to come from values in the
        /// theme JSON.
        /// </summary>
        [JsonPropertyName("InfoColor")]
        public string InfoColor { get; set; } = "#FFFFFF";

        [JsonPropertyName("WarningColor")]
        public string WarningColor { get; set; } = "#E4E4E7";

        [JsonPropertyName("ErrorColor")]
        public string ErrorColor { get; set; } = "#FFFFFF";
    }

    /// <summary>
    /// Mixes opaque colors with translucent black overlays. Apart from LogoBorder and
    /// DoctorSummaryFg, every default is a gray, white or black.
    /// </summary>
    public class DashboardTheme
    {
        [JsonPropertyName("HeroBannerBorder")]
        public string HeroBannerBorder { get; set; } = "#2E2E33";

        /// <summary>
        /// Alpha 0x80 = 128, and 128 / 255 ≈ 0.50, so the default is about half-opaque black.
        /// </summary>
        [JsonPropertyName("HeroBannerOverlay")]
        public string HeroBannerOverlay { get; set; } = "#80000000";

        /// <summary>
        /// #007AFF is also the default of SplashScreenTheme.ProgressBarFillStart and of several
        /// LoginDialogTheme properties, all set separately.
        /// </summary>
        [JsonPropertyName("LogoBorder")]
        public string LogoBorder { get; set; } = "#007AFF";

        [JsonPropertyName("VerifiedBadgeBg")]
        public string VerifiedBadgeBg { get; set; } = "#27272A";

        [JsonPropertyName("VerifiedBadgeFg")]
        public string VerifiedBadgeFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("HotlineBadgeBg")]
        public string HotlineBadgeBg { get; set; } = "#18181B";

        [JsonPropertyName("HotlineBadgeFg")]
        public string HotlineBadgeFg { get; set; } = "#E4E4E7";

        [JsonPropertyName("ShopNameFg")]
        public string ShopNameFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("ShopSloganFg")]
        public string ShopSloganFg { get; set; } = "#FFFFFF";

        /// <summary>
        /// Alpha 0x40 = 64, and 64 / 255 ≈ 0.25, so this default is about quarter-opaque black.
        /// </summary>
        [JsonPropertyName("GamePathBadgeBg")]
        public string GamePathBadgeBg { get; set; } = "#40000000";

        [JsonPropertyName("GamePathBadgeLabel")]
        public string GamePathBadgeLabel { get; set; } = "#A1A1AA";

        [JsonPropertyName("GamePathBadgeFg")]
        public string GamePathBadgeFg { get; set; } = "#FFFFFF";

        /// <summary>
        /// The Legacy and Enhanced sets each have Bg, Border and Fg. Their defaults differ only in
        /// Bg and Border, with Enhanced one gray step lighter (#3F3F46/#52525B against
        /// #27272A/#3F3F46). Both sets default to #FFFFFF text.
        /// </summary>
        [JsonPropertyName("EditionLegacyBg")]
        public string EditionLegacyBg { get; set; } = "#27272A";

        [JsonPropertyName("EditionLegacyBorder")]
        public string EditionLegacyBorder { get; set; } = "#3F3F46";

        [JsonPropertyName("EditionLegacyFg")]
        public string EditionLegacyFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("EditionEnhancedBg")]
        public string EditionEnhancedBg { get; set; } = "#3F3F46";

        [JsonPropertyName("EditionEnhancedBorder")]
        public string EditionEnhancedBorder { get; set; } = "#52525B";

        [JsonPropertyName("EditionEnhancedFg")]
        public string EditionEnhancedFg { get; set; } = "#FFFFFF";

        /// <summary>
        /// #16A34A is also the default of LoginDialogTheme.ShieldText.
        /// </summary>
        [JsonPropertyName("DoctorSummaryFg")]
        public string DoctorSummaryFg { get; set; } = "#16A34A";
    }

    /// <summary>
    /// Despite the hue names, every default here is white or gray. Blue and Green share #FFFFFF,
    /// and Purple and Red share #A1A1AA, so a theme file has to supply any actual hue.
    /// </summary>
    public class AccentColors
    {
        [JsonPropertyName("Blue")]
        public string Blue { get; set; } = "#FFFFFF";

        [JsonPropertyName("Cyan")]
        public string Cyan { get; set; } = "#E4E4E7";

        [JsonPropertyName("Purple")]
        public string Purple { get; set; } = "#A1A1AA";

        [JsonPropertyName("Green")]
        public string Green { get; set; } = "#FFFFFF";

        [JsonPropertyName("Orange")]
        public string Orange { get; set; } = "#D4D4D8";

        [JsonPropertyName("Red")]
        public string Red { get; set; } = "#A1A1AA";
    }

    /// <summary>
    /// The defaults step up one ramp from Root #0A0A0C through Sidebar, Header, Card and CardHover
    /// to CardSecondary #27272A. Console repeats Root's value.
    /// </summary>
    public class BackgroundColors
    {
        [JsonPropertyName("Root")]
        public string Root { get; set; } = "#0A0A0C";

        [JsonPropertyName("Sidebar")]
        public string Sidebar { get; set; } = "#0F0F12";

        [JsonPropertyName("Header")]
        public string Header { get; set; } = "#121215";

        [JsonPropertyName("Card")]
        public string Card { get; set; } = "#18181B";

        [JsonPropertyName("CardHover")]
        public string CardHover { get; set; } = "#222226";

        [JsonPropertyName("CardSecondary")]
        public string CardSecondary { get; set; } = "#27272A";

        /// <summary>
        /// Inside this class the simple name Console resolves to this string property. Any code
        /// added here that writes to the system console must therefore say System.Console.
        /// </summary>
        [JsonPropertyName("Console")]
        public string Console { get; set; } = "#0A0A0C";
    }

    /// <summary>
    /// Glow defaults to #52525B, the same value as DashboardTheme.EditionEnhancedBorder.
    /// </summary>
    public class BorderColors
    {
        [JsonPropertyName("Subtle")]
        public string Subtle { get; set; } = "#2E2E33";

        [JsonPropertyName("Glow")]
        public string Glow { get; set; } = "#52525B";
    }

    /// <summary>
    /// Unlike the neutral gray classes above, the defaults here use a slate and sky-blue set.
    /// CardBg and CardBorder equal CoreModsTheme's, so both card kinds match by default.
    /// </summary>
    public class GameconfigTheme
    {
        [JsonPropertyName("CardBg")]
        public string CardBg { get; set; } = "#121824";

        [JsonPropertyName("CardBorder")]
        public string CardBorder { get; set; } = "#1E293B";

        [JsonPropertyName("DropZoneBg")]
        public string DropZoneBg { get; set; } = "#0D1524";

        [JsonPropertyName("DropZoneBorder")]
        public string DropZoneBorder { get; set; } = "#0284C7";

        /// <summary>
        /// AccentColor and BadgeFg share #38BDF8, as does CoreModsTheme.CategoryBadgeFg.
        /// </summary>
        [JsonPropertyName("AccentColor")]
        public string AccentColor { get; set; } = "#38BDF8";

        [JsonPropertyName("InputBg")]
        public string InputBg { get; set; } = "#0F172A";

        [JsonPropertyName("InputBorder")]
        public string InputBorder { get; set; } = "#334155";

        [JsonPropertyName("BadgeBg")]
        public string BadgeBg { get; set; } = "#0E2338";

        [JsonPropertyName("BadgeFg")]
        public string BadgeFg { get; set; } = "#38BDF8";
    }

    /// <summary>
    /// Badges come as Bg and Fg pairs, and the two status sets add a Border. StatusInstalledBg and
    /// EnhancedBadgeBg share #064E3B, and #1E293B is reused for CardBorder, CategoryBadgeBg and
    /// BottomBarBorder.
    /// </summary>
    public class CoreModsTheme
    {
        [JsonPropertyName("CardBg")]
        public string CardBg { get; set; } = "#121824";

        [JsonPropertyName("CardBorder")]
        public string CardBorder { get; set; } = "#1E293B";

        [JsonPropertyName("CategoryBadgeBg")]
        public string CategoryBadgeBg { get; set; } = "#1E293B";

        [JsonPropertyName("CategoryBadgeFg")]
        public string CategoryBadgeFg { get; set; } = "#38BDF8";

        [JsonPropertyName("LegacyBadgeBg")]
        public string LegacyBadgeBg { get; set; } = "#1E3A8A";

        [JsonPropertyName("LegacyBadgeFg")]
        public string LegacyBadgeFg { get; set; } = "#93C5FD";

        [JsonPropertyName("EnhancedBadgeBg")]
        public string EnhancedBadgeBg { get; set; } = "#064E3B";

        [JsonPropertyName("EnhancedBadgeFg")]
        public string EnhancedBadgeFg { get; set; } = "#34D399";

        [JsonPropertyName("StatusNotInstalledBg")]
        public string StatusNotInstalledBg { get; set; } = "#1C1917";

        [JsonPropertyName("StatusNotInstalledBorder")]
        public string StatusNotInstalledBorder { get; set; } = "#44403C";

        [JsonPropertyName("StatusNotInstalledFg")]
        public string StatusNotInstalledFg { get; set; } = "#A8A29E";

        [JsonPropertyName("StatusInstalledBg")]
        public string StatusInstalledBg { get; set; } = "#064E3B";

        [JsonPropertyName("StatusInstalledBorder")]
        public string StatusInstalledBorder { get; set; } = "#059669";

        [JsonPropertyName("StatusInstalledFg")]
        public string StatusInstalledFg { get; set; } = "#6EE7B7";

        [JsonPropertyName("BottomBarBg")]
        public string BottomBarBg { get; set; } = "#0F1420";

        [JsonPropertyName("BottomBarBorder")]
        public string BottomBarBorder { get; set; } = "#1E293B";

        [JsonPropertyName("CardTarget")]
        public string CardTarget { get; set; } = "#94A3B8";

        [JsonPropertyName("CardSeparator")]
        public string CardSeparator { get; set; } = "#475569";
    }

    /// <summary>
    /// A light palette, unlike the dark classes above. Background #F5F6F8 and
    /// BackgroundGradientBottom #E8ECF1 are kept as two separate values, and neither is derived
    /// from the other.
    /// </summary>
    public class SplashScreenTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#F5F6F8";

        [JsonPropertyName("BackgroundGradientBottom")]
        public string BackgroundGradientBottom { get; set; } = "#E8ECF1";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#D1D5DB";

        /// <summary>
        /// Alpha 0x33 = 51, and 51 / 255 = 0.20, so the shadow defaults to 20% black.
        /// </summary>
        [JsonPropertyName("Shadow")]
        public string Shadow { get; set; } = "#33000000";

        [JsonPropertyName("AppIconBorder")]
        public string AppIconBorder { get; set; } = "#E5E7EB";

        [JsonPropertyName("Title")]
        public string Title { get; set; } = "#111827";

        [JsonPropertyName("Subtitle")]
        public string Subtitle { get; set; } = "#6B7280";

        [JsonPropertyName("BadgeProBg")]
        public string BadgeProBg { get; set; } = "#FEF3C7";

        [JsonPropertyName("BadgeProBorder")]
        public string BadgeProBorder { get; set; } = "#FCD34D";

        [JsonPropertyName("BadgeProFg")]
        public string BadgeProFg { get; set; } = "#D97706";

        [JsonPropertyName("TechCardBg")]
        public string TechCardBg { get; set; } = "#FFFFFF";

        [JsonPropertyName("TechCardBorder")]
        public string TechCardBorder { get; set; } = "#E5E7EB";

        [JsonPropertyName("TechCardTitle")]
        public string TechCardTitle { get; set; } = "#D97706";

        [JsonPropertyName("TechCardSubtitle")]
        public string TechCardSubtitle { get; set; } = "#6B7280";

        [JsonPropertyName("BadgeNativeBg")]
        public string BadgeNativeBg { get; set; } = "#F3F4F6";

        [JsonPropertyName("BadgeNativeBorder")]
        public string BadgeNativeBorder { get; set; } = "#E5E7EB";

        [JsonPropertyName("BadgeNativeFg")]
        public string BadgeNativeFg { get; set; } = "#374151";

        [JsonPropertyName("StatusText")]
        public string StatusText { get; set; } = "#111827";

        [JsonPropertyName("PercentText")]
        public string PercentText { get; set; } = "#111827";

        [JsonPropertyName("ProgressBarTrack")]
        public string ProgressBarTrack { get; set; } = "#E5E7EB";

        /// <summary>
        /// The start and end stops are independent properties with different defaults, #007AFF and
        /// #00C7BE.
        /// </summary>
        [JsonPropertyName("ProgressBarFillStart")]
        public string ProgressBarFillStart { get; set; } = "#007AFF";

        [JsonPropertyName("ProgressBarFillEnd")]
        public string ProgressBarFillEnd { get; set; } = "#00C7BE";

        [JsonPropertyName("FooterText")]
        public string FooterText { get; set; } = "#9CA3AF";
    }

    /// <summary>
    /// The first seven properties, Background through Subtitle, repeat SplashScreenTheme's keys and
    /// default values exactly. They are still separate objects, so a theme must set both classes to
    /// keep the two matching.
    /// </summary>
    public class LoginDialogTheme
    {
        [JsonPropertyName("Background")]
        public string Background { get; set; } = "#F5F6F8";

        [JsonPropertyName("BackgroundGradientBottom")]
        public string BackgroundGradientBottom { get; set; } = "#E8ECF1";

        [JsonPropertyName("Border")]
        public string Border { get; set; } = "#D1D5DB";

        [JsonPropertyName("Shadow")]
        public string Shadow { get; set; } = "#33000000";

        [JsonPropertyName("AppIconBorder")]
        public string AppIconBorder { get; set; } = "#E5E7EB";

        [JsonPropertyName("Title")]
        public string Title { get; set; } = "#111827";

        [JsonPropertyName("Subtitle")]
        public string Subtitle { get; set; } = "#6B7280";

        /// <summary>
        /// BadgeCloudBg and BadgeCloudBorder both default to #007AFF, so the two are the same color
        /// unless one is overridden.
        /// </summary>
        [JsonPropertyName("BadgeCloudBg")]
        public string BadgeCloudBg { get; set; } = "#007AFF";

        [JsonPropertyName("BadgeCloudBorder")]
        public string BadgeCloudBorder { get; set; } = "#007AFF";

        [JsonPropertyName("BadgeCloudFg")]
        public string BadgeCloudFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("CloseBtnBg")]
        public string CloseBtnBg { get; set; } = "#FF5F57";

        [JsonPropertyName("CloseBtnFg")]
        public string CloseBtnFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("LabelText")]
        public string LabelText { get; set; } = "#4B5563";

        [JsonPropertyName("ToolBtnBg")]
        public string ToolBtnBg { get; set; } = "#F3F4F6";

        [JsonPropertyName("ToolBtnBorder")]
        public string ToolBtnBorder { get; set; } = "#E5E7EB";

        [JsonPropertyName("ToolBtnFg")]
        public string ToolBtnFg { get; set; } = "#374151";

        [JsonPropertyName("ToolBtnHoverBg")]
        public string ToolBtnHoverBg { get; set; } = "#E5E7EB";

        /// <summary>
        /// InputBorder, InputBorderHover and InputBorderFocus are keyed by state name: #D1D5DB, the
        /// darker #9CA3AF, and #007AFF. The focus value matches InputCaret.
        /// </summary>
        [JsonPropertyName("InputBg")]
        public string InputBg { get; set; } = "#FFFFFF";

        [JsonPropertyName("InputBorder")]
        public string InputBorder { get; set; } = "#D1D5DB";

        [JsonPropertyName("InputBorderHover")]
        public string InputBorderHover { get; set; } = "#9CA3AF";

        [JsonPropertyName("InputBorderFocus")]
        public string InputBorderFocus { get; set; } = "#007AFF";

        [JsonPropertyName("InputFg")]
        public string InputFg { get; set; } = "#111827";

        [JsonPropertyName("InputCaret")]
        public string InputCaret { get; set; } = "#007AFF";

        [JsonPropertyName("CheckboxText")]
        public string CheckboxText { get; set; } = "#4B5563";

        [JsonPropertyName("ShieldText")]
        public string ShieldText { get; set; } = "#16A34A";

        [JsonPropertyName("SecurityNoteBg")]
        public string SecurityNoteBg { get; set; } = "#F3F4F6";

        [JsonPropertyName("SecurityNoteBorder")]
        public string SecurityNoteBorder { get; set; } = "#E5E7EB";

        [JsonPropertyName("SecurityNoteText")]
        public string SecurityNoteText { get; set; } = "#6B7280";

        [JsonPropertyName("ErrorBannerBg")]
        public string ErrorBannerBg { get; set; } = "#FEE2E2";

        [JsonPropertyName("ErrorBannerBorder")]
        public string ErrorBannerBorder { get; set; } = "#FCA5A5";

        [JsonPropertyName("ErrorBannerFg")]
        public string ErrorBannerFg { get; set; } = "#DC2626";

        [JsonPropertyName("ProgressText")]
        public string ProgressText { get; set; } = "#111827";

        [JsonPropertyName("ProgressBarTrack")]
        public string ProgressBarTrack { get; set; } = "#E5E7EB";

        [JsonPropertyName("ProgressBarFill")]
        public string ProgressBarFill { get; set; } = "#007AFF";

        /// <summary>
        /// The two primary button stops run from #007AFF to the darker #0051A8. ProgressBarFill and
        /// InputBorderFocus reuse the start value.
        /// </summary>
        [JsonPropertyName("PrimaryBtnBgStart")]
        public string PrimaryBtnBgStart { get; set; } = "#007AFF";

        [JsonPropertyName("PrimaryBtnBgEnd")]
        public string PrimaryBtnBgEnd { get; set; } = "#0051A8";

        [JsonPropertyName("PrimaryBtnFg")]
        public string PrimaryBtnFg { get; set; } = "#FFFFFF";

        [JsonPropertyName("CancelBtnBg")]
        public string CancelBtnBg { get; set; } = "#F3F4F6";

        [JsonPropertyName("CancelBtnBorder")]
        public string CancelBtnBorder { get; set; } = "#E5E7EB";

        [JsonPropertyName("CancelBtnFg")]
        public string CancelBtnFg { get; set; } = "#374151";

        [JsonPropertyName("FooterText")]
        public string FooterText { get; set; } = "#9CA3AF";
    }
}
