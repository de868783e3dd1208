/*
 * Holds one user's session, license and branding state. IsVip, IsStudio and IsExpired are derived
 * from Tier and the stored dates, and the daily feedback flag is persisted as a date string.
 */
using System;

namespace GTA5ModInstaller.Models
{
    public class UserSession
    {
        public bool IsAuthenticated { get; set; } = false;
        public string Email { get; set; } = string.Empty;
        public string Hwid { get; set; } = string.Empty;
        public string LicenseKey { get; set; } = string.Empty;
        public string SessionToken { get; set; } = string.Empty;
        public string Username { get; set; } = "Người Dùng";
        public UserRole Role { get; set; }
        public LicenseTier Tier { get; set; }
        public LicensePlanType PlanType { get; set; }
        public int TokensRemaining { get; set; } = 0;
        public int LastKnownCloudTokens { get; set; } = 0;
        public DateTime? LastResetDate { get; set; } = null;
        public bool IsAdminDev { get; set; } = false;
        public DateTime? ExpiryDate { get; set; } = null;
        
        /// <summary>
        /// IsExpired uses this value first and falls back to ExpiryDate only when this is null.
        /// </summary>
        public DateTime? ExpireTime { get; set; } = null;
        public string? CustomBannerImagePath { get; set; } = null;
        public string? CustomLogoImagePath { get; set; } = null;

        public string WorkshopBranding { get; set; } = string.Empty;

        public string ShopName { get; set; } = "NEXUS MODMASTER 2026";
        public string ShopSlogan { get; set; } = "HỆ THỐNG CÀI ĐẶT MOD GTA 5 TỰ ĐỘNG";
        public string ShopHotline { get; set; } = "Hotline / Zalo: 0988.xxx.xxx";

        // Computed/Helper properties
        public bool IsVip => Tier == LicenseTier.VipGamer || Tier == LicenseTier.ProShop;
        /// <summary>
        /// Only ProShop counts here, while IsVip also accepts VipGamer, so every studio session is
        /// also VIP.
        /// </summary>
        public bool IsStudio => Tier == LicenseTier.ProShop;
        public string LastFeedbackClaimDate { get; set; } = string.Empty;
        /// <summary>
        /// Reading compares the trimmed LastFeedbackClaimDate with today's local date in yyyy-MM-dd
        /// form. A value stamped on an earlier day therefore reads false without any reset. Setting
        /// true stamps today, and setting false clears the string.
        /// </summary>
        public bool HasClaimedTodayFeedback
        {
            get
            {
                if (string.IsNullOrWhiteSpace(LastFeedbackClaimDate))
                {
                    return false;
                }

                return string.Equals(
                    LastFeedbackClaimDate.Trim(),
                    DateTime.Today.ToString("yyyy-MM-dd"),
                    StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                if (value)
                {
                    LastFeedbackClaimDate = DateTime.Today.ToString("yyyy-MM-dd");
                }
                else
                {
                    LastFeedbackClaimDate = string.Empty;
                }
            }
        }

        public bool HasClaimedTodayShare { get; set; } = false;

        public string ClaimedReferralCodes { get; set; } = string.Empty;

        /// <summary>
        /// None, VipGamer and ProShop never expire here. Any other tier expires once ExpireTime, or
        /// else ExpiryDate, is at or before local now. With neither date set, the session counts as
        /// not expired.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                if (Tier == LicenseTier.None || Tier == LicenseTier.VipGamer || Tier == LicenseTier.ProShop) return false;
                DateTime? checkDate = ExpireTime ?? ExpiryDate;
                if (!checkDate.HasValue) return false;
                return checkDate.Value <= DateTime.Now;
            }
        }
    }
}
