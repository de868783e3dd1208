// The enums that the models, services and view models use; values as the code names them.
// Several files name these through GTA5ModInstaller.Models only, hence the global using.
global using GTA5ModInstaller.Models.Enums;

namespace GTA5ModInstaller.Models.Enums
{
    public enum ModType { AddonDlc, Core, GraphicReshade, Interior, OivPackage, PresetPackage, Replace, Script, VehicleAddon, VehicleReplace }

    public enum GamePlatform { Unknown, Steam, EpicGames, RockstarGames, CrackOrCustom }

    public enum VehicleInstallMode { Addon, Replace }

    public enum MapType { AddonDlc, Ymap, MenyooXml }

    /// <summary>Persisted as a number in the saved session, so the order is fixed.</summary>
    public enum LicenseTier { None, Free, VipGamer, ProShop }

    public enum LicensePlanType { Free, Monthly, Developer }

    public enum ModDestinationType { GameRoot, ScriptsFolder, CustomFolder, InsideRpf }

    public enum LogLevel { Info, Success, Warning, Error, RpfAction, BackupAction, RestoreAction }

    /// <summary>None is the value of a result in which no crash cause was found.</summary>
    public enum CrashIssueCategory { None, InvalidDlcListXml, MissingDlcFolder, MissingDlcRpf, CorruptDlcRpf, ScriptHookVDotNetCrash }

    public enum PanelVisibility { Visible, Collapsed }
}

namespace GTA5ModInstaller.Models
{
    /// <summary>Named as GTA5ModInstaller.Models.UserRole by the licence code.</summary>
    public enum UserRole { Technician, Boss }
}
