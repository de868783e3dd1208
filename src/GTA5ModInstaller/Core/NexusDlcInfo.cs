/*
 * Holds two data types for DLC updates. NexusDlcInfo is mapped by Newtonsoft.Json to camelCase
 * JSON names and records a package's name, edition, source file size, source write time and
 * install time. SmartUpdateDlcResult carries an update's flags, counts and text through getter and
 * setter methods. Only Message is a property, so Newtonsoft would serialize only that member.
 */
using System;
using Newtonsoft.Json;

namespace GTA5ModInstaller.Core
{
    public class NexusDlcInfo
    {
        [JsonProperty("packageName")] public string PackageName
        {
            get => packageName;
            set => packageName = value;
        } // DLC package name
        [JsonProperty("edition")] public string Edition
        {
            get => edition;
            set => edition = value;
        } // Edition name

        /// <summary>
        /// Stored exactly as the caller sets it; nothing here compares it with the file on disk.
        /// </summary>
        [JsonProperty("sourceFileSize")] public long SourceFileSize
        {
            get => sourceFileSize;
            set => sourceFileSize = value;
        } // Source file size (bytes)

        [JsonProperty("sourceLastWriteTimeUtc")] public DateTime SourceLastWriteTimeUtc
        {
            get => sourceLastWriteTimeUtc;
            set => sourceLastWriteTimeUtc = value;
        } // Source file last modified time (UTC)

        [JsonProperty("installedDateUtc")] public DateTime InstalledDateUtc
        {
            get => installedDateUtc;
            set => installedDateUtc = value;
        } // When this DLC version was installed

        /// <summary>
        /// A new instance, or a JSON object missing these keys, keeps these defaults. The name
        /// comes from a configured string and the edition is empty. Both DateTime fields are
        /// DateTime.MinValue with Kind Unspecified.
        /// </summary>
        private string packageName = BindingMetadata.Messages.ktw();
        private string edition = string.Empty;
        private long sourceFileSize;
        private DateTime sourceLastWriteTimeUtc;
        private DateTime installedDateUtc;
    }

    public class SmartUpdateDlcResult
    {
        public bool GetIsUpdated() => isUpdated;
        public void SetIsUpdated(bool value) => isUpdated = value;

        public bool GetIsRequired() => isRequired;
        public void SetIsRequired(bool value) => isRequired = value;

        public int GetInstalledCount() => installedCount;
        public void SetInstalledCount(int value) => installedCount = value;

        public int GetSkippedCount() => skippedCount;
        public void SetSkippedCount(int value) => skippedCount = value;

        public int GetFailedCount() => failedCount;
        public void SetFailedCount(int value) => failedCount = value;

        /// <summary>
        /// The total is stored separately, not computed from the other counts. For example, setting
        /// 3 installed, 1 skipped and 0 failed leaves the total at 0 until it is set.
        /// </summary>
        public int GetTotalCount() => totalCount;
        public void SetTotalCount(int value) => totalCount = value;

        public string GetSummary() => summary;
        public void SetSummary(string value) => summary = value;
        public string Message
        {
            get => message;
            set => message = value;
        }
        private bool isUpdated;
        private bool isRequired;
        private int installedCount;
        private int skippedCount;
        private int failedCount;
        private int totalCount;
        /// <summary>
        /// Summary starts as an empty string, but message starts as null, so callers reading
        /// Message must handle null.
        /// </summary>
        private string summary = string.Empty;
        private string message;
    }
}
