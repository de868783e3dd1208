namespace App.Notifications
{
    /// <summary>The variant an .oiv package or its option targets.</summary>
    public enum ItemKind { Primary, Secondary, Legacy, Enhanced }

    public enum TimerMode { Background }

    public enum MessageResult { Ok, Cancel, Yes, No }

    /// <summary>OK and Ok are both written by the callers and mean the same button.</summary>
    public enum MessageButtons { OK, Ok = OK, OkCancel, YesNo, YesNoCancel }

    /// <summary>The icon of a message box.</summary>
    public enum MessageIcon { None, Information, Question, Warning, Error }

    public enum ContentSource { OnLoad }
}
