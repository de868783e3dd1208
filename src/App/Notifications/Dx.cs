/*
 * Declares the data shapes for license status and for the notice, contact and support details
 * shown with it. LicenseInfo is a positional record with init-only properties and can carry two
 * NoticeInfo objects. NoticeInfo, ContactInfo and SupportInfo are mutable classes with settable
 * properties whose strings start empty, except for two that take their starting value from
 * BindingMetadata.Messages.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using GTA5ModInstaller.Models;

namespace App.Notifications
{
    /// <summary>
    /// Only IsActive and PlanName must be given, and every other parameter has a default. Record
    /// equality compares BroadcastNotice and PersonalReward by reference, because NoticeInfo is a
    /// plain class.
    /// </summary>
    public record class LicenseInfo(
        bool IsActive,
        string PlanName,
        LicenseTier Tier = LicenseTier.Free,
        LicensePlanType PlanType = LicensePlanType.Free,
        int SeatCount = 0,
        DateTime? ExpiresAt = default,
        bool IsTrial = false,
        DateTime? RenewsAt = default,
        string DisplayName = "",
        string Description = "",
        string Notes = "",
        string ContactEmail = "",
        string Website = "",
        string SupportUrl = "",
        string BadgeText = "",
        bool HasBanner = false,
        string FooterText = "",
        bool IsHighlighted = false,
        NoticeInfo BroadcastNotice = null,
        NoticeInfo PersonalReward = null,
        bool AllowsUpgrade = false,
        bool AllowsRenewal = false);

    public class NoticeInfo
    {
        public string Title { get; set; } = string.Empty;
        public int Priority { get; set; }
        public string Message { get; set; } = string.Empty;
        public string LinkText { get; set; } = string.Empty;
        public string LinkUrl { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the other strings in this class, ImageUrl is not empty by default; its starting
        /// value comes from BindingMetadata.Messages.
        /// </summary>
        public string ImageUrl { get; set; } = BindingMetadata.Messages.lej();
        public string ActionText { get; set; } = string.Empty;
        public string ActionUrl { get; set; } = string.Empty;
        public bool IsVisible { get; set; }
    }

    public class ContactInfo
    {
        public string Key { get; set; } = string.Empty;
        public string PrimaryText { get; set; } = string.Empty;
        public string SecondaryText { get; set; } = string.Empty;
        /// <summary>
        /// DefaultLabel starts with a value from BindingMetadata.Messages, while the other strings
        /// start empty.
        /// </summary>
        public string DefaultLabel { get; set; } = BindingMetadata.Messages.lek();
        public string ExtraText { get; set; } = string.Empty;
    }

    public class SupportInfo
    {
        public string Headline { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public bool ShowContact { get; set; }
    }
}
