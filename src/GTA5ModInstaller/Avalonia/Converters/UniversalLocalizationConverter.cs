/*
 * Turns bound values into display text for Avalonia bindings, choosing between Vietnamese and
 * English output by comparing L.Current with "vi-VN". Convert first handles a parameter-driven set
 * of label prefixes, then passes any other non-blank value to TranslateString. TranslateString
 * trims the text and looks for an exact match in one of two large switch tables, picked by that
 * comparison. Unmatched text falls to regex cascades: under "vi-VN",
 * HandleVietnameseReverseTranslation maps known English text back to Vietnamese before calling
 * HandlePatternTranslation; otherwise HandlePatternTranslation alone rewrites Vietnamese messages
 * carrying names, paths or counts into English. In every cascade the first hit wins, and text
 * nothing recognises comes back trimmed but otherwise unchanged.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia.Data.Converters;
using GTA5ModInstaller.Localization;

namespace GTA5ModInstaller.Avalonia.Converters
{
    /// <summary>
    /// Only Convert does real work. Every lookup table is a switch expression or regex inside a
    /// static method, so the result depends only on the value, the parameter text and what
    /// L.Current returns at the moment of the call.
    /// </summary>
    public class UniversalLocalizationConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance that bindings can reference instead of creating their own. The class
        /// has no other fields, so no per-binding data is held that sharing could mix up.
        /// </summary>
        public static readonly UniversalLocalizationConverter Instance = new UniversalLocalizationConverter();

        /// <summary>
        /// Result order: null in gives null out; an int with parameter "FilesCount" is formatted as
        /// a count; seven named parameters wrap the value in a fixed bilingual label; everything
        /// else becomes its ToString text and goes through TranslateString.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns before the parameter is read, so even a labelled binding such
            // as "Note" yields null rather than a label with an empty tail.
            if (value == null) return null;

            // Parameters are compared as ordinal, case-sensitive strings, so "filescount" or
            // "FileSize " with a trailing space match none of the branches below, and the value is
            // then translated as plain text.
            string param = parameter?.ToString() ?? "";

            // The int pattern guards only the "FilesCount" branch. An int bound with any other
            // listed parameter continues to the label checks. An int with no parameter is
            // stringified: 42 reaches TranslateString as "42", matches nothing, and comes back as
            // "42".
            if (value is int intVal)
            {
                if (param == "FilesCount")
                {
                    // Passing the int itself, not its text, lets a numeric format item in the
                    // pattern from L.T("CoreMods.FilesSelectedFormat") take effect. filesMatch in
                    // HandlePatternTranslation reuses the same key with captured digit text
                    // instead.
                    return string.Format(L.T("CoreMods.FilesSelectedFormat"), intVal);
                }
            }

            // The seven label branches below share one shape. The value's ToString text is
            // appended verbatim after a Vietnamese or English prefix, chosen only by whether
            // L.Current equals "vi-VN". The value is never passed through TranslateString, so
            // value "Đóng" with "DevelopedBy" under any other culture gives "Developed by: Đóng".
            if (param == "DevelopedBy")
            {
                return L.Current == "vi-VN" ? $"Phát triển bởi: {value}" : $"Developed by: {value}";
            }

            if (param == "Note")
            {
                return L.Current == "vi-VN" ? $"📝 Ghi chú: {value}" : $"📝 Note: {value}";
            }

            // Any value type is accepted. A long of 1048576 produces "Size: 1048576", because no
            // unit or digit grouping is added here. A binding that wants units has to supply an
            // already formatted size string.
            if (param == "FileSize")
            {
                return L.Current == "vi-VN" ? $"Dung lượng: {value}" : $"Size: {value}";
            }

            // Only the prefix follows L.Current. A Vietnamese value such as "Đang cài đặt..." is
            // inserted as it stands, even when the English prefix is chosen.
            if (param == "Processing")
            {
                return L.Current == "vi-VN" ? $"Đang xử lý: {value}" : $"Processing: {value}";
            }

            // The Vietnamese form built here, "Lỗi: X", has the same shape that errGenericMatch in
            // HandlePatternTranslation turns into "Error: X". The two stay consistent if this text
            // is later passed through TranslateString under another culture.
            if (param == "Error")
            {
                return L.Current == "vi-VN" ? $"Lỗi: {value}" : $"Error: {value}";
            }

            // Likewise, "Cài đặt lúc: X" is the shape installedMatch recognises, producing
            // "Installed at: X" outside "vi-VN".
            if (param == "InstalledAt")
            {
                return L.Current == "vi-VN" ? $"Cài đặt lúc: {value}" : $"Installed at: {value}";
            }

            if (param == "InstallingOiv")
            {
                return L.Current == "vi-VN" ? $"Đang cài đặt gói mod: {value}" : $"Installing mod package: {value}";
            }

            // ToString may itself return null for some types. The fallback to an empty string lets
            // the blank check below return it as it is.
            string str = value.ToString() ?? "";
            // Blank or whitespace-only text is returned untrimmed, so "   " stays three spaces.
            // Only text with visible characters is trimmed and translated.
            if (string.IsNullOrWhiteSpace(str)) return str;

            // Any parameter not listed above, including none, ends here. For example, the string
            // "Đóng" bound with no parameter becomes "Close" unless L.Current is "vi-VN".
            return TranslateString(str);
        }

        /// <summary>
        /// Public and static, so code outside bindings can translate a message the same way.
        /// Matching is exact after trimming, because switch arms use ordinal string equality. Case,
        /// punctuation, emoji and the precomposed form of each accented letter must therefore match
        /// the key character for character.
        /// </summary>
        public static string TranslateString(string str)
        {
            // Returns null for null and the original untrimmed whitespace for blank input,
            // matching Convert's own blank check.
            if (string.IsNullOrWhiteSpace(str)) return str;
            // Only the trimmed copy is looked up and passed on. "  Đóng  " maps to "Close", and
            // unmatched text comes back without its outer spaces.
            var clean = str.Trim();

            // Under "vi-VN" a short table handles texts whose display comes from L.T keys. Several
            // arms list both the Vietnamese and the English spelling, with or without a leading
            // bullet, so either source text gives the same L.T result.
            if (L.Current == "vi-VN")
            {
                // Keys absent from this table, which is most Vietnamese text, go to
                // HandleVietnameseReverseTranslation, and that may return them unchanged. "Đóng",
                // for example, passes every check there and comes back as "Đóng".
                return clean switch
                {
                    "BẢN FREE" => L.T("Token.PlanFree"),
                    "STUDIO ĐA MÁY" => L.T("Token.PlanStudio"),
                    "VIP GAMER" => L.T("Token.PlanVip"),
                    "Mở chế độ mods" or "• Mở chế độ mods" or "Mods Mode Active" or "• Mods Mode Active" => L.T("Status.ModsEnabled"),
                    "Bản gốc (Vanilla)" or "• Bản gốc (Vanilla)" or "Vanilla (Original)" or "• Vanilla (Original)" => L.T("Status.Vanilla"),
                    "Chế độ Online (Sạch 100%)" => L.T("Status.OnlineClean"),
                    "Chưa phát hiện" => L.T("Status.NotDetected"),
                    "VÔ HẠN" => L.T("Token.Unlimited"),
                    "Đang kiểm tra..." => L.T("Common.Loading"),
                    "📦 Gói Chuẩn OIV (OpenIV Package)" or "Gói Chuẩn OIV (OpenIV Package)" => L.T("Oiv.PackageTypeStandard"),
                    "✨ Gói Đa Năng OIVS (Super OIV)" or "Gói Đa Năng OIVS (Super OIV)" => L.T("Oiv.PackageTypeSuper"),
                    _ => HandleVietnameseReverseTranslation(clean)
                };
            }

            // Any culture other than "vi-VN" uses this hard-coded Vietnamese-to-English table. A
            // few keys such as "Script Mod", "Global Mode" and "VIP GAMER" map to themselves, so
            // they return directly instead of entering the regex cascade. Escapes like \\ and \n
            // in these regular string literals stand for one backslash and one line break, so
            // input text must contain those characters literally to match.
            return clean switch
            {
                "Tất Cả" => "All",
                "Xe Cộ" => "Vehicles",
                "Nhân Vật" => "Characters",
                "Bản Đồ" => "Maps",
                "Script" => "Scripts",
                "Đồ Họa" => "Graphics",
                "Khác" => "Other",
                "Mod Thay Thế" => "Replace Mod",
                "Gói Add-on DLC" => "Add-on DLC Pack",
                "Mod Nền Tảng" => "Core Framework Mod",
                "Gói OIV / OIVS" => "OIV / OIVS Package",
                "Script Mod" => "Script Mod",
                "Đồ Họa Reshade" => "Reshade Graphics",
                "Gói Cấu Hình" => "Preset Config",
                "Mod Khác" => "Other Mod",
                "Chưa Tải" or "Chưa tải" => "Not Downloaded",
                "Đã Tải" or "Đã tải" => "Downloaded",
                "Đang tải..." => "Downloading...",
                "Đang tải" => "Downloading",
                "Đang kết nối..." => "Connecting...",
                "Đang kết nối đến máy chủ..." => "Connecting to server...",
                "Tải xuống hoàn tất thành công!" => "Download completed successfully!",
                "Đã hủy tải." => "Download cancelled.",
                "Đang xử lý..." => "Processing...",
                "Đang cài đặt..." => "Installing...",
                "Đang sao lưu..." => "Backing up...",
                "Đang khôi phục..." => "Restoring...",
                "Thành công" => "Success",
                "Thất bại" => "Failed",
                "Ổn định" => "Stable",
                "Sẵn sàng (An toàn)" => "Ready (Safe)",
                "Chưa có sự cố gần đây" => "No recent incidents",
                "Chưa ghi nhận sự cố" => "No incidents recorded",
                "Bản quyền an toàn" => "License Secure",
                "Hệ thống an toàn 100%" => "System 100% Safe",
                "Sẵn sàng nạp các gói mod." => "Ready to install mod packages.",
                "Chẩn Đoán Tổng Thể" => "Overall Diagnostics",
                "Tiến trình game đang được theo dõi" => "Game process is actively monitored",
                "GTA 5 Sẵn Sàng" => "GTA 5 Ready",
                "Sẵn Sàng" => "Ready",
                "Hệ thống sẵn sàng." => "System ready.",
                "HỆ THỐNG XÁC THỰC CLOUDFLARE EDGE" => "CLOUDFLARE EDGE AUTHENTICATION SYSTEM",
                "5 lượt/ngày (Reset 00:00)" => "5 tokens/day (Resets 00:00)",
                "VÔ HẠN" => "UNLIMITED",
                "Chưa phát hiện" => "Not detected",
                "Chưa xác định" => "Undetermined",
                "Đang kiểm tra..." => "Checking...",
                "Đang hoạt động" => "Active",
                "Mặc định VN" => "Default VN",
                "Global Mode" => "Global Mode",
                "🔄 Đồng Bộ Cloud" => "🔄 Sync Cloud",
                "⏳ Đang Đồng Bộ..." => "⏳ Syncing...",
                "Nhấp để đồng bộ danh sách mod mới nhất từ Nexus ModMaster Cloud" => "Click to sync the latest mod list from Nexus ModMaster Cloud",
                "Chuột phải để Chỉnh sửa hoặc Xóa" => "Right click to Edit or Delete",
                "Mở liên kết trong trình duyệt" => "Open link in browser",
                "Chỉnh sửa mod" => "Edit mod",
                "Xóa mod khỏi danh sách" => "Delete mod from list",
                "⚠️ CẦN CẬP NHẬT GAME" => "⚠️ GAME UPDATE REQUIRED",
                "BẢN FREE" => "FREE EDITION",
                "STUDIO ĐA MÁY" => "STUDIO MULTI-PC",
                "VIP GAMER" => "VIP GAMER",
                "Bản Miễn Phí Trải Nghiệm (FREE)" => "Free Trial Edition (FREE)",
                "VIP Gamer Vĩnh Viễn 1 Máy (499.000đ)" => "Lifetime VIP Gamer - 1 PC (499,000 VND)",
                "Studio Đa Máy Vĩnh Viễn (1.499.000đ)" => "Lifetime Multi-PC Studio (1,499,000 VND)",
                "Bản Miễn Phí (FREE - 5 Lượt/Ngày)" => "Free Edition (FREE - 5 Tokens/Day)",
                "Tự do nhiều máy (Đổi HWID mượt mà)" => "Multi-PC Flexibility (Seamless HWID transfer)",
                "Khóa cứng 1 máy (HWID duy nhất)" => "Locked to 1 PC (Single HWID)",
                "1 máy (Reset 00:00 hằng ngày)" => "1 PC (Daily reset 00:00)",
                "Vĩnh viễn trọn đời ( Đa máy, Vô hạn mod )" => "Lifetime Permanent (Multi-PC, Unlimited mods)",
                "Vĩnh viễn trọn đời ( 1 máy, Vô hạn mod )" => "Lifetime Permanent (1 PC, Unlimited mods)",
                "5 lượt mod/ngày ( Làm mới 00:00 )" => "5 mod tokens/day (Refresh at 00:00)",
                "Bản quyền vĩnh viễn (1 Máy)" => "Lifetime License (1 PC)",
                "Bản quyền vĩnh viễn (Đa máy)" => "Lifetime License (Multi-PC)",
                "💡 Đóng Góp Ý Kiến" => "💡 Submit Feedback",
                "💡 Góp Ý / Nhận Lượt" => "💡 Feedback / Get Tokens",
                "Đóng Góp Ý Kiến" => "Submit Feedback",
                "Góp Ý / Nhận Lượt" => "Feedback / Get Tokens",
                "Gửi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi tới tác giả" => "Submit feedback, suggest new features, or report bugs to author",
                "Đóng góp ý kiến cải thiện tool (+2 lượt) hoặc nhập mã giới thiệu (+3 lượt)" => "Submit tool improvements (+2 tokens) or enter referral code (+3 tokens)",
                "Studio: Vô hạn lượt mod & Đổi thương hiệu" => "Studio: Unlimited mod tokens & Rebranding",
                "VIP Gamer: Vô hạn lượt mod & Full tính năng" => "VIP Gamer: Unlimited mod tokens & Full features",
                "Free: 5 lượt/ngày + Góp ý nhận thêm" => "Free: 5 tokens/day + Feedback for more",
                "Phiên làm việc đang hoạt động" => "Session is currently active",
                "ĐÓNG GÓP Ý KIẾN & PHÁT TRIỂN HỆ THỐNG" => "SUBMIT FEEDBACK & SYSTEM DEVELOPMENT",
                "Gửi phản hồi, đề xuất tính năng mới hoặc báo lỗi game tới tác giả:" => "Send feedback, suggest new features, or report game bugs to the author:",
                "👑 ĐẶC QUYỀN VIP" => "👑 VIP PRIVILEGE",
                "Mọi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi từ thành viên VIP & Studio luôn được tác giả ưu tiên xử lý hàng đầu và nhận quà tri ân độc quyền!" => "All feedback, feature suggestions, or bug reports from VIP & Studio members are prioritized and rewarded with exclusive perks!",
                "Mọi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi từ thành viên VIP & Studio luôn được tác giả ưu tiên xử lý hàng đầu và nhận quà tri ấn độc quyền!" => "All feedback, feature suggestions, or bug reports from VIP & Studio members are prioritized and rewarded with exclusive perks!",
                "💡 Gửi Đóng Góp Ý Kiến Tới Tác Giả ➔" => "💡 Submit Feedback To Author ➔",
                "👥 KẾT NỐI BẠN BÈ" => "👥 CONNECT WITH FRIENDS",
                "👥 MÃ GIỚI THIỆU CỦA BẠN" => "👥 YOUR REFERRAL CODE",
                "MÃ GIỚI THIỆU CỦA BẠN" => "YOUR REFERRAL CODE",
                "ĐÓNG GÓP Ý KIẾN & NHẬN THÊM LƯỢT MOD" => "SUBMIT FEEDBACK & GET EXTRA TOKENS",
                "Hạn mức Free: 5 lượt/ngày. Đóng góp ý kiến hoặc nhập mã bạn bè nhận thêm lượt:" => "Free tier: 5 tokens/day. Submit feedback or enter friend's code to get more:",
                "+2 LƯỢT / NGÀY" => "+2 TOKENS / DAY",
                "+3 LƯỢT MOD" => "+3 MOD TOKENS",
                "Mỗi ngày, hãy đóng góp 1 ý kiến cải thiện công cụ (tính năng mới, báo lỗi, đề xuất giao diện). Bạn được cộng ngay +2 lượt mod hôm nay. Nếu ý tưởng của bạn được áp dụng ở bản update tới, bạn sẽ nhận được Thẻ Giảm Giá hoặc Quà Tặng VIP từ tác giả!" => "Every day, submit 1 feedback to improve the tool (new features, bugs, UI suggestions) to claim +2 tokens today. If accepted, you will receive VIP discount gifts from author!",
                "✓ Đã nhận +2 lượt hôm nay (Gửi thêm ý kiến mới) ➔" => "✓ Claimed +2 tokens today (Submit another idea) ➔",
                "💡 Gửi Đóng Góp & Nhận +2 Lượt Mod Hôm Nay ➔" => "💡 Submit Feedback & Claim +2 Tokens Today ➔",
                "👥 CÁCH 2: NHẬP MÃ GIỚI THIỆU TỪ BẠN BÈ" => "👥 METHOD 2: ENTER FRIEND REFERRAL CODE",
                "Bản Legacy" => "Legacy Edition",
                "Bản Enhanced" => "Enhanced Edition",
                "=== KHỞI ĐỘNG NEXUS MODMASTER - GTA 5 PRO MOD INSTALLER ===" => "=== STARTING NEXUS MODMASTER - GTA 5 PRO MOD INSTALLER ===",
                "Bắt đầu quét tự động tìm các bản cài đặt GTA 5 trên máy tính..." => "Starting auto-scan for GTA 5 installations on computer...",
                "Đang thực hiện Chẩn đoán Hệ thống (Game Doctor)..." => "Performing System Diagnostics (Game Doctor)...",
                "Bắt đầu chẩn đoán sự cố và kiểm tra lỗi văng game GTA V..." => "Starting incident diagnostics and checking GTA V crash logs...",
                "Kết quả chẩn đoán: Game hoạt động hoàn toàn bình thường!" => "Diagnostics result: Game is running completely normal!",
                "[CodeWalker] Đã tải thành công bộ khóa GTA5Keys." => "[CodeWalker] Successfully loaded GTA5Keys encryption keys.",
                "[ScriptHookV] Đang kiểm tra phiên bản mới trên dev-c.com..." => "[ScriptHookV] Checking for updates on dev-c.com...",
                "[ScriptHookV] Đã cập nhật ScriptHookV lên bản mới nhất." => "[ScriptHookV] Successfully updated ScriptHookV to latest version.",
                "[ThemeService] Đã áp dụng giao diện tĩnh chuẩn macOS Big Sur (Zero Latency - Native XAML)." => "[ThemeService] Applied macOS Big Sur static theme (Zero Latency - Native XAML).",
                "[ThemeService] Đã áp dụng giao diện Fluent Windows 11." => "[ThemeService] Applied Windows 11 Fluent theme.",
                "Không tìm thấy bản cài đặt GTA 5 tự động. Vui lòng bấm '📁 Chọn Thư Mục' để trỏ đến file GTA5.exe." => "No GTA 5 installation found automatically. Please click '📁 Browse Folder' to locate GTA5.exe.",
                "[✓] ĐÃ CẬP NHẬT GÓI DATA_DLC ĐÈ TRỰC TIẾP THÀNH CÔNG!" => "[✓] DATA_DLC DIRECT UPDATE SUCCESSFUL!",
                "Tài khoản của bạn vừa đăng nhập trên một thiết bị khác. Theo quy định bản quyền, mỗi thời điểm chỉ có 1 thiết bị được phép hoạt động!" => "Your account has just signed in on another device. Per license terms, only 1 device is permitted to run simultaneously!",
                "Cấp phép 01 HWID/máy bởi tác giả. Nghiêm cấm sao chép, chia sẻ hoặc crack. Mọi vi phạm sẽ bị khóa bản quyền vĩnh viễn." => "Licensed for 01 HWID/PC by author. Copying, sharing, or cracking is strictly prohibited. Violators will have license revoked permanently.",
                "CÔNG CỤ NÀY ĐƯỢC THIẾT KẾ CHO MỤC ĐÍCH MOD GAME GTA 5 OFFLINE (STORY MODE). TUYỆT ĐỐI KHÔNG SỬ DỤNG MOD TRONG GTA ONLINE ĐỂ TRÁNH BỊ ROCKSTAR GAMES KHÓA TÀI KHOẢN." => "THIS TOOL IS DESIGNED EXCLUSIVELY FOR GTA 5 OFFLINE MODDING (STORY MODE). NEVER USE MODS IN GTA ONLINE TO PREVENT ROCKSTAR GAMES ACCOUNT SUSPENSION.",
                "✓ Đã Hiểu" => "✓ Understood",
                "✓ Tiếp Tục" => "✓ Continue",
                "✓ Hoàn Tất" => "✓ Done",
                "✓ Đóng" => "✓ Close",
                "✕ Hủy Bỏ" => "✕ Cancel",
                "✕ Để Sau" => "✕ Postpone",
                "✕ Ở Lại" => "✕ Stay",
                "🚪 Đăng Xuất Ngay" => "🚪 Sign Out Now",
                "⚡ Cập Nhật Ngay" => "⚡ Update Now",
                "📋 Chép HWID" => "📋 Copy HWID",
                "✕ Thoát Ứng Dụng" => "✕ Exit App",
                "Đóng" => "Close",
                "Thông Báo" => "Notice",
                "Lưu Thành Công" => "Saved Successfully",
                "Hệ thống tự động đã cập nhật thông số handling" => "System automatically updated handling data",
                "Bản sao lưu dự phòng (.bak) đã được tạo tự động để bảo đảm an toàn." => "Automatic safety backup (.bak) created safely.",
                "Bản sao lưu an toàn tự động (.bak) đã được tạo tại thư mục nguồn." => "Automatic safety backup (.bak) was created in the source folder.",
                "Chưa có xe hoặc file được nạp" => "No vehicle or file loaded",
                "Chưa có xe hoặc file nào được nạp vào trình biên tập!" => "No vehicle or file loaded into the editor!",
                "Không có" => "None",
                "✓ Đã tìm thấy cấu hình đèn ELS XML" => "✓ Found ELS XML lighting configuration",
                "Lỗi Lưu" => "Save Error",
                "Không thể ghi dữ liệu đè lên tệp nguồn" => "Cannot overwrite source file",
                "Không thể lưu đè vào file. Vui lòng kiểm tra quyền ghi hoặc thử xuất file mới." => "Cannot overwrite file. Please check write permissions or try exporting a new file.",
                "Xuất File Thành Công" => "Export Successful",
                "Đã xuất file handling.meta tùy chỉnh" => "Custom handling.meta exported successfully",
                "ĐÃ XUẤT FILE HANDLING.META THÀNH CÔNG!" => "HANDLING.META EXPORTED SUCCESSFULLY!",
                "Lỗi Xuất File" => "File Export Error",
                "Không thể ghi file handling.meta ra ổ đĩa" => "Cannot write handling.meta to disk",
                "Chỉ Hỗ Trợ RPF" => "RPF Archives Only",
                "Nguồn nạp không phải tệp RPF" => "Source is not an RPF archive",
                "Chức năng xuất file RPF mới chỉ khả dụng khi nguồn nạp ban đầu là một file dlc.rpf (hoặc gói mod có chứa dlc.rpf)!" => "Exporting new RPF is only available when the source is a dlc.rpf file (or a mod package containing dlc.rpf)!",
                "Xuất RPF Mới Thành Công" => "RPF Export Successful",
                "Đã đóng gói thành công file dlc.rpf mới" => "Successfully packaged new dlc.rpf file",
                "ĐÃ XUẤT FILE DLC.RPF MỚI THÀNH CÔNG!" => "NEW DLC.RPF FILE EXPORTED SUCCESSFULLY!",
                "File RPF này đã tích hợp đầy đủ thông số lái mới!" => "This RPF file has integrated all new handling parameters!",
                "Lỗi Xuất RPF" => "RPF Export Error",
                "Không thể đóng gói tệp archive RPF" => "Cannot package RPF archive",
                "Lưu Đè Trực Tiếp Thành Công" => "Direct Save Successful",
                "Đã cập nhật trực tiếp vào file nguồn" => "Updated directly into source file",
                "ĐÃ LƯU ĐÈ THÔNG SỐ HANDLING MỚI THÀNH CÔNG!" => "NEW HANDLING PARAMETERS SAVED DIRECTLY!",
                "Chưa Chọn Game" => "Game Not Selected",
                "Chưa phát hiện thư mục GTA 5" => "GTA 5 game folder not detected",
                "Chưa xác định thư mục cài đặt GTA 5" => "GTA 5 game installation folder not detected",
                "Vui lòng chọn thư mục GTA 5" => "Please select GTA 5 game folder",
                "Chưa tìm thấy hoặc chưa chọn thư mục cài đặt GTA 5! Vui lòng chọn đường dẫn game ở thanh trên cùng." => "GTA 5 folder not selected! Please specify your game path on the top navigation bar.",
                "Vui lòng chọn thư mục cài đặt GTA 5 trước khi đọc dữ liệu game gốc!" => "Please select GTA 5 installation folder before loading vanilla data!",
                "Vui lòng chọn thư mục cài đặt GTA 5 trước khi nạp gameconfig!" => "Please select GTA 5 installation folder before installing gameconfig!",
                "Đọc Game Gốc Thành Công" => "Vanilla Gameconfig Loaded",
                "Đã trích xuất cấu hình từ file gốc sạch" => "Extracted stock configuration from clean vanilla file",
                "ĐÃ ĐỌC THÀNH CÔNG GAMECONFIG TỪ GAME GỐC!" => "SUCCESSFULLY READ GAMECONFIG FROM VANILLA GAME!",
                "Nguồn trích xuất: [GTA V]\\update\\update.rpf\\common\\data\\gameconfig.xml" => "Extraction source: [GTA V]\\update\\update.rpf\\common\\data\\gameconfig.xml",
                "Trạng thái: File sạch ban đầu của game Rockstar Games" => "Status: Clean original file from Rockstar Games",
                "Bạn có thể chỉnh sửa các thông số theo ý muốn, sau đó nhấn 'Nạp Vào Game' để đưa vào mods\\update\\update.rpf." => "You can customize parameters as desired, then click 'Install To Game' to apply into mods\\update\\update.rpf.",
                "Không Tìm Thấy File Gốc" => "Stock File Not Found",
                "Không thể mở file update\\update.rpf gốc" => "Cannot open stock update\\update.rpf",
                "Không thể trích xuất gameconfig.xml từ [GamePath]\\update\\update.rpf." => "Cannot extract gameconfig.xml from [GamePath]\\update\\update.rpf.",
                "Vui lòng kiểm tra lại file update.rpf trong thư mục update của GTA 5 xem có bị khóa hay thiếu không." => "Please check if update.rpf in GTA 5 update folder is locked or missing.",
                "Gameconfig Không Hợp Lệ" => "Invalid Gameconfig",
                "Không tìm thấy cấu trúc gameconfig phù hợp" => "No matching gameconfig structure found",
                "Không tìm thấy file 'gameconfig.xml' hợp lệ trong tệp bạn vừa chọn." => "Valid 'gameconfig.xml' not found in selected file.",
                "Vui lòng kiểm tra lại gói mod hoặc giải nén thủ công trước khi nạp." => "Please check the mod archive or extract manually before loading.",
                "Lỗi Đọc File" => "File Read Error",
                "Không thể phân tích gói cấu hình" => "Cannot parse configuration package",
                "Thông Số Chưa Hợp Lệ" => "Invalid Parameters",
                "Phát hiện thông số đang bị để trống hoặc nhỏ hơn 1" => "Parameters cannot be empty or less than 1",
                "Vui lòng nhập đầy đủ các số nguyên dương hợp lệ (các ô viền đỏ) trước khi nạp vào game!" => "Please enter valid positive integers (red outlined boxes) before installing to game!",
                "Các thông số không được để trống hoặc mang giá trị không hợp lệ." => "Parameters cannot be blank or contain invalid values.",
                "Bạn có thể chọn một Preset ở trên hoặc chọn phiên bản để tự động khôi phục mức khuyên dùng." => "You can select a Preset above or choose an edition to automatically restore recommended values.",
                "Cài Đặt Thành Công" => "Installation Successful",
                "Hệ thống tự động đã nạp Gameconfig và tối ưu bộ nhớ" => "System has installed Gameconfig and optimized memory pools",
                "HỆ THỐNG ĐÃ NẠP GAMECONFIG THÀNH CÔNG VÀO GAME!" => "GAMECONFIG INSTALLED SUCCESSFULLY INTO GAME!",
                "Bản sao lưu dự phòng tự động đã được lưu trong thư mục Nexus_Backups/Gameconfig." => "Automatic safety backup has been saved in Nexus_Backups/Gameconfig folder.",
                "Lỗi Cài Đặt" => "Installation Error",
                "Không thể ghi dữ liệu vào archive update.rpf" => "Cannot write data to update.rpf archive",
                "Quá trình nạp gameconfig vào mods/update/update.rpf thất bại." => "Installing gameconfig to mods/update/update.rpf failed.",
                "Vui lòng kiểm tra tab Nhật Ký / Console Log để xem chi tiết lỗi kỹ thuật." => "Please check Console Log tab for technical error details.",
                "Phát sinh ngoại lệ trong quá trình nạp" => "Exception occurred during installation",
                "Phát sinh ngoại lệ trong quá trình lưu dữ liệu" => "Exception occurred while saving data",
                "Chưa có dữ liệu XML để xuất" => "No XML data to export",
                "Chưa có dữ liệu XML để xuất! Vui lòng nạp hoặc chọn cấu hình trước." => "No XML data to export! Please load or select a configuration first.",
                "Hết Lượt Sử Dụng Hôm Nay" => "Out of Mod Tokens Today",
                "Cần thêm lượt mod để thực hiện tác vụ" => "Additional mod tokens required for this task",
                "Bạn đã dùng hết lượt mod trong ngày hôm nay!" => "You have used all available mod tokens for today!",
                "Vui lòng gửi đóng góp ý kiến (+2 lượt) hoặc nâng cấp lên gói VIP Gamer / Studio Vĩnh Viễn để mod không giới hạn." => "Please submit feedback (+2 tokens) or upgrade to VIP Gamer / Studio Lifetime for unlimited modding.",
                "Bạn đã hết lượt sử dụng trong ngày hôm nay!\n\nVui lòng gửi đóng góp ý kiến (+2 lượt) hoặc nâng cấp gói VIP Gamer / Studio Vĩnh Viễn để mod không giới hạn!" => "You have run out of mod tokens today!\n\nPlease submit feedback (+2 tokens) or upgrade to VIP Gamer / Studio Lifetime for unlimited modding!",
                "Đặc quyền VIP: Vô hạn lượt sử dụng" => "VIP Privilege: Unlimited usage",
                "Thông Báo LSPDFR" => "LSPDFR Notice",
                "Không Tìm Thấy RAGEPluginHook" => "RAGEPluginHook Not Found",
                "XÁC NHẬN ĐĂNG XUẤT" => "CONFIRM LOGOUT",
                "Hủy phiên làm việc và đổi tài khoản" => "End current session and switch account",
                "Bạn có chắc chắn muốn đăng xuất khỏi tài khoản này không?" => "Are you sure you want to log out of this account?",
                "Xóa thông tin bản quyền và mã kích hoạt đang lưu trên máy này." => "Clears license and activation credentials stored on this PC.",
                "Ứng dụng sẽ khởi động lại và mở màn hình Đăng Nhập." => "Application will restart to the Sign In screen.",
                "Lượt thao tác trên máy chủ vẫn được bảo toàn theo tài khoản của bạn." => "Cloud token limits remain safely tied to your account.",
                "Sau khi đăng xuất, bạn có thể đăng nhập tài khoản khác hoặc dùng bản Free." => "After logging out, you can sign in to another account or use Free edition.",
                "TÀI KHOẢN ĐÃ BỊ KHÓA" => "ACCOUNT HAS BEEN LOCKED",
                "Thiết bị hoặc tài khoản này đã bị đình chỉ truy cập hệ thống" => "This device or account has been suspended from system access",
                "Thời gian:" => "Time:",
                "Lý do:" => "Reason:",
                "CẬP NHẬT PHIÊN BẢN MỚI" => "NEW VERSION UPDATE",
                "Đã tìm thấy bản cập nhật hệ thống mới" => "A new system update was found",
                "Kho tích hợp" => "Built-in Repo",
                "Tệp Bên Ngoài" => "External File",
                "Tệp Bên Ngoài (Biến thể)" => "External File (Variant)",
                "Game Gốc (Vanilla Clean)" => "Stock Game (Vanilla Clean)",
                "gameconfig.xml (Game Gốc Vanilla)" => "gameconfig.xml (Vanilla Stock Game)",
                "Đọc trực tiếp từ update\\update.rpf\\common\\data\\ (Không qua mods)" => "Read directly from update\\update.rpf\\common\\data\\ (Bypass mods)",
                "1.0x (Chuẩn GTA V - Khuyên dùng)" => "1.0x (Default GTA V - Recommended)",
                "0.5x (Xe thưa / Giảm lag máy yếu)" => "0.5x (Sparse Traffic / Boost FPS)",
                "0x (Không có xe / No Traffic)" => "0x (No Traffic)",
                "1.5x (Xe đông vừa / Nhộn nhịp)" => "1.5x (Moderate Traffic / Busy)",
                "2.0x (Xe rất đông / Cao điểm)" => "2.0x (Heavy Traffic / Rush Hour)",
                "3.0x (Tắc đường / Thử thách)" => "3.0x (Gridlock / Extreme)",
                "Tùy chỉnh (Nhập số tay)" => "Custom (Manual Input)",
                "0.5x (Người thưa / Tăng FPS)" => "0.5x (Sparse Peds / Boost FPS)",
                "0x (Không có người / No Peds)" => "0x (No Peds)",
                "1.5x (Người đông vừa / Tấp nập)" => "1.5x (Moderate Peds / Lively)",
                "2.0x (Người rất đông / Lễ hội)" => "2.0x (High Density / Festive)",
                "Mở rộng (~150 xe Add-on - Khuyên dùng chuẩn)" => "Expanded (~150 Add-on cars - Recommended)",
                "Tiêu chuẩn (~50 xe Add-on - Bản nhẹ)" => "Standard (~50 Add-on cars - Lite)",
                "Khổng lồ (~300+ xe Add-on - Dành cho Garage VIP)" => "Massive (~300+ Add-on cars - VIP Garage)",
                "Cực đại (~500+ xe Add-on - Unlimited Mod)" => "Extreme (~500+ Add-on cars - Unlimited Mod)",
                "-- Chọn Nhanh Preset Lái --" => "-- Quick Driving Preset --",
                "🏎️ Siêu Xe Đua (AWD Tốc Độ)" => "🏎️ Race Supercar (AWD Speed)",
                "💨 Vua Drift (RWD Đốt Lốp)" => "💨 Drift King (RWD Burnout)",
                "🚙 Cơ Bắp Mỹ (RWD Bốc)" => "🚙 American Muscle (RWD Torquey)",
                "🛡️ Cân Bằng (Đầm Chắc)" => "🛡️ Balanced (Stable Handling)",
                "🚚 Địa Hình (Offroad 4x4)" => "🚚 Offroad 4x4 (All-Terrain)",
                "📦 Gói Chuẩn OIV (OpenIV Package)" => "📦 Standard OIV Package",
                "Gói Chuẩn OIV (OpenIV Package)" => "Standard OIV Package",
                "✨ Gói Đa Năng OIVS (Super OIV)" => "✨ Super OIVS Package",
                "Gói Đa Năng OIVS (Super OIV)" => "Super OIVS Package",
                "Mở chế độ mods" => "Mods Active",
                "• Mở chế độ mods" => "• Mods Active",
                "Bản gốc (Vanilla)" => "Vanilla Stock Game",
                "• Bản gốc (Vanilla)" => "• Vanilla Stock Game",
                "Chế độ Online (Sạch 100%)" => "Online Mode (100% Clean)",
                "Chẩn đoán hoàn tất: Hệ thống đạt chuẩn an toàn, sẵn sàng hoạt động!" => "Diagnostics complete: System is safe and ready to operate!",
                "Đang phân tích & dựng mô hình 3D..." => "Loading and rendering 3D model...",
                "Vui lòng chọn hoặc trỏ đường dẫn game trước khi khởi động!" => "Please select or configure game path before launching!",
                "Vui lòng chọn hoặc trỏ đường dẫn game trước khi khởi động LSPDFR!" => "Please select or configure game path before launching LSPDFR!",
                "Đang khởi chạy GTA 5..." => "Launching GTA 5...",
                "Khởi chạy GTA 5 thành công." => "GTA 5 launched successfully.",
                "Đang khởi chạy LSPDFR..." => "Launching LSPDFR...",
                "Khởi chạy LSPDFR thành công." => "LSPDFR launched successfully.",
                "Đang đóng các tiến trình GTA 5..." => "Terminating GTA 5 processes...",
                "Đã đóng tiến trình GTA 5." => "GTA 5 processes terminated.",
                "[ONLINE] Đang tiến hành cách ly toàn bộ mod ra khỏi game để chơi Online an toàn..." => "[ONLINE] Isolating all mods from game folder for safe Online gameplay...",
                "🎉 ĐÃ CÁCH LY TOÀN BỘ MOD THÀNH CÔNG! Game đã sạch 100% nguyên bản, bạn có thể an tâm đăng nhập GTA Online!" => "🎉 MOD ISOLATION SUCCESSFUL! Game is 100% vanilla clean, safe to play GTA Online!",
                "[OFFLINE] Đang khôi phục toàn bộ mod và cấu hình game..." => "[OFFLINE] Restoring all mods and game configuration...",
                "🎉 ĐÃ KHÔI PHỤC TOÀN BỘ MOD NGUYÊN VẸN! Đã sẵn sàng trải nghiệm mod xe, bản đồ và đồ họa!" => "🎉 ALL MODS RESTORED! Ready to play with vehicle, map and graphics mods!",
                "Vui lòng đóng GTA 5 trước khi thao tác bật / tắt cách ly mod!" => "Please close GTA 5 before toggling mod isolation!",
                "Game đã được khôi phục về trạng thái Bản gốc (Vanilla) nguyên bản!" => "Game has been restored to clean Vanilla state!",
                "Có lỗi xảy ra trong quá trình khôi phục Game bản gốc!" => "An error occurred while restoring vanilla game!",
                "Kiểm tra tính toàn vẹn thư mục game..." => "Checking game folder integrity...",
                "=== BẮT ĐẦU QUY TRÌNH KHÔI PHỤC BẢN GỐC (CLEAN GAME / CÁCH LY FILE MOD) ===" => "=== STARTING VANILLA RESTORE (CLEAN GAME / ISOLATE MOD FILES) ===",
                _ => HandlePatternTranslation(clean)
            };
        }

        /// <summary>
        /// Runs a fixed sequence of regex checks over already trimmed text and returns on the first
        /// success, so an earlier, broader pattern takes any text a later one would also match. The
        /// checks before the L.Current gate apply in every culture and use L.T for some parts; the
        /// gated block builds English only. Static Regex.Match with RegexOptions.IgnoreCase ignores
        /// letter case but not accents or punctuation.
        /// </summary>
        private static string HandlePatternTranslation(string str)
        {
            // Accepts a number, at least one whitespace character, then "Lượt Mod" in any letter
            // case. "5 Lượt Mod" becomes "5 " followed by the L.T("Token.TokensSuffix") text. This
            // check sits outside the culture gate, so it also runs under "vi-VN" when
            // HandleVietnameseReverseTranslation falls through to this method.
            var tokenModMatch = System.Text.RegularExpressions.Regex.Match(str, @"^(\d+)\s+Lượt Mod$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (tokenModMatch.Success)
            {
                return tokenModMatch.Groups[1].Value + " " + L.T("Token.TokensSuffix");
            }

            // Accepts a bullet, a single drive root, then "khả dụng". Group 1 is the letter, colon
            // and backslash, so "• D:\ khả dụng" becomes "• D:\ " plus the
            // L.T("Dashboard.DiskFree") text. A drive written without the backslash does not
            // match.
            var tokenVanMatch = System.Text.RegularExpressions.Regex.Match(str, @"^•\s*([A-Za-z]:\\)\s*khả dụng$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (tokenVanMatch.Success)
            {
                return "• " + tokenVanMatch.Groups[1].Value + " " + L.T("Dashboard.DiskFree");
            }

            // A prefix test with OrdinalIgnoreCase rather than a regex. The mod name after the
            // prefix is free text.
            if (str.StartsWith("CHỈNH SỬA THÀNH PHẦN:", StringComparison.OrdinalIgnoreCase))
            {
                // Cutting by the literal prefix's length works because ordinal ignore-case
                // comparison goes character by character. "CHỈNH SỬA THÀNH PHẦN:  Car A" yields
                // "Car A" after Trim, and the result is L.T("CoreMods.ModalTitleEdit") + ": Car
                // A".
                var modName = str.Substring("CHỈNH SỬA THÀNH PHẦN:".Length).Trim();
                return L.T("CoreMods.ModalTitleEdit") + ": " + modName;
            }

            // Matches the Vietnamese count message for picked files: "Đã chọn 3 file từ máy tính"
            // supplies "3".
            var filesMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã chọn\s+(\d+)\s+file từ máy tính$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (filesMatch.Success)
            {
                // Uses the same format key as Convert's "FilesCount" branch, but the argument here
                // is the digit string, not an int. Any numeric format specifier in that pattern is
                // ignored, and the digits appear exactly as captured.
                return string.Format(L.T("CoreMods.FilesSelectedFormat"), filesMatch.Groups[1].Value);
            }

            // In "vi-VN" the count text is already in the wanted form and is returned untouched.
            // Elsewhere "3 Mod" becomes "3 Mod(s)". IgnoreCase means "3 mod" also matches and is
            // rewritten with a capital M.
            var modMatch = System.Text.RegularExpressions.Regex.Match(str, @"^(\d+)\s+Mod$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (modMatch.Success)
            {
                return L.Current == "vi-VN" ? str : modMatch.Groups[1].Value + " Mod(s)";
            }

            // Follows the same rule for file counts: "12 File" becomes "12 File(s)" outside
            // "vi-VN".
            var fileMatch = System.Text.RegularExpressions.Regex.Match(str, @"^(\d+)\s+File$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (fileMatch.Success)
            {
                return L.Current == "vi-VN" ? str : fileMatch.Groups[1].Value + " File(s)";
            }

            // Group 1 keeps everything after the colon and any spaces, so "Cài đặt lúc: X" becomes
            // "Installed at: X". Under "vi-VN" the text is returned as it came.
            var installedMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Cài đặt lúc:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (installedMatch.Success)
            {
                return L.Current == "vi-VN" ? str : "Installed at: " + installedMatch.Groups[1].Value;
            }

            // Group 1 is everything between "Build" and the final "]". "Kho Bản Quyền [Build 12]"
            // becomes "Official Repo [Build 12]".
            var repoMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Kho Bản Quyền\s*\[Build\s*(.*)\]$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (repoMatch.Success)
            {
                return L.Current == "vi-VN" ? str : "Official Repo [Build " + repoMatch.Groups[1].Value + "]";
            }

            // Matches a starred build line ending in the bracketed recommendation tag. Group 1,
            // the text after "Build" up to that tag, is reused verbatim before the English tag.
            var recBuildMatch = System.Text.RegularExpressions.Regex.Match(str, @"^⭐\s*Build\s*(.*)\s*\[Khuyên Dùng Cho Game Của Bạn\]$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (recBuildMatch.Success)
            {
                return L.Current == "vi-VN" ? str : "⭐ Build " + recBuildMatch.Groups[1].Value + " [Recommended For Your Game]";
            }

            // The input is fixed text apart from spacing and letter case, so the English output is
            // a constant.
            var latestBuildMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🚀\s*Build latest\s*\(Bản mới nhất\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (latestBuildMatch.Success)
            {
                return L.Current == "vi-VN" ? str : "🚀 Build latest (Latest Version)";
            }

            // Every check below produces English and is skipped entirely under "vi-VN". In that
            // case the method then returns its input.
            if (L.Current != "vi-VN")
            {
                // Group 1 is the quoted vehicle name. Because (.*) is greedy, a name that itself
                // contains an apostrophe is kept whole up to the final "'!". "...CHO XE 'car1'!"
                // gives "...FOR VEHICLE 'car1'!".
                var dataDlcSuccessMatch = System.Text.RegularExpressions.Regex.Match(str, @"^ĐÃ LƯU ĐÈ THÀNH CÔNG THÔNG SỐ HANDLING CHO XE '(.*)'!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (dataDlcSuccessMatch.Success)
                {
                    return "SUCCESSFULLY OVERWROTE HANDLING DATA FOR VEHICLE '" + dataDlcSuccessMatch.Groups[1].Value + "'!";
                }

                // The dot in handling\.meta is escaped, so it matches only a literal period. The
                // quoted name is copied into "Export handling.meta for vehicle '...'".
                var exportMetaMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Xuất handling\.meta cho xe '(.*)'$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (exportMetaMatch.Success)
                {
                    return "Export handling.meta for vehicle '" + exportMetaMatch.Groups[1].Value + "'";
                }

                // Uses the same quoted-name shape as the export line, here for the direct-save
                // action.
                var saveOverwriteMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lưu đè handling cho xe '(.*)'$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (saveOverwriteMatch.Success)
                {
                    return "Save handling directly for vehicle '" + saveOverwriteMatch.Groups[1].Value + "'";
                }

                // The "(HandlingName)" suffix is optional group 1 and is not echoed. Group 2 is
                // the code, so both "Mã xe: ABC" and "Mã xe (HandlingName): ABC" become "Vehicle
                // Code: ABC".
                var vehCodeMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Mã xe\s*(\(HandlingName\))?:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (vehCodeMatch.Success)
                {
                    return "Vehicle Code: " + vehCodeMatch.Groups[2].Value;
                }

                // Group 1 is any leading text. The doubled backslash in the verbatim pattern
                // matches one literal backslash, and the \\ in the regular output literal writes
                // one back.
                var elsPackMatch = System.Text.RegularExpressions.Regex.Match(str, @"^(.*)\s*\(Tự động nạp vào ELS\\pack_default\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (elsPackMatch.Success)
                {
                    return elsPackMatch.Groups[1].Value + " (Auto installed to ELS\\pack_default)";
                }

                // The captured crown-and-unlimited text only serves to recognise the line; the
                // English result is constant.
                var activeMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang hoạt động\s*\((👑\s*VÔ HẠN LƯỢT MOD)\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (activeMatch.Success)
                {
                    return "Active (👑 UNLIMITED MOD TOKENS)";
                }

                // Rewrites the daily token count: "Đang hoạt động (5 Lượt Mod Hôm Nay)" becomes
                // "Active (5 Mod Tokens Today)". Plain "Đang hoạt động" without the parenthesis is
                // handled earlier by the exact table as "Active".
                var activeTokenMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang hoạt động\s*\((\d+)\s*Lượt Mod Hôm Nay\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (activeTokenMatch.Success)
                {
                    return "Active (" + activeTokenMatch.Groups[1].Value + " Mod Tokens Today)";
                }

                // "Số lượt còn lại: 3 lượt" gives "Remaining tokens: 3 tokens". Only digits are
                // accepted for the count, so a word in that position does not match.
                var remainingTokenMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Số lượt còn lại:\s*(\d+)\s*lượt$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (remainingTokenMatch.Success)
                {
                    return "Remaining tokens: " + remainingTokenMatch.Groups[1].Value + " tokens";
                }

                // Captures two counts, required then remaining. Single literal spaces surround the
                // first number: "Cần 2 lượt, bạn còn: 0 lượt" matches and yields "Requires 2
                // tokens, you have: 0 tokens", but extra spaces around that first number prevent a
                // match.
                var requireMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Cần (\d+) lượt, bạn còn:\s*(\d+)\s*lượt$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (requireMatch.Success)
                {
                    return $"Requires {requireMatch.Groups[1].Value} tokens, you have: {requireMatch.Groups[2].Value} tokens";
                }

                // The ".*" between the file name and "update.rpf" swallows whatever path text
                // appears there. That text is discarded, and a fixed English sentence is returned.
                var readMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang đọc gameconfig\.xml.*update\.rpf\s*\(Vanilla\)\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (readMatch.Success)
                {
                    return "Reading gameconfig.xml from stock update\\update.rpf (Vanilla)...";
                }

                // As above, the middle of the message is not carried over, and the English path in
                // the result is constant.
                var tuningMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang tinh chỉnh thông số và nạp vào.*gameconfig\.xml\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (tuningMatch.Success)
                {
                    return "Tuning parameters and installing into mods\\update\\update.rpf\\common\\data\\gameconfig.xml...";
                }

                // TranslateString's table already translates the exact message with the full path.
                // This pattern catches other texts with the same start and end and answers them
                // with that same fixed English sentence.
                var readDirMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đọc trực tiếp từ update\\update\.rpf.*\(Không qua mods\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (readDirMatch.Success)
                {
                    return "Read directly from update\\update.rpf\\common\\data\\ (Bypass mods)";
                }

                // "Tìm thấy 2 bản config. Đang chọn: X" becomes "Found 2 configs. Selected: X".
                // The escaped dot after "config" must be a real period.
                var foundConfigsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Tìm thấy (\d+) bản config\. Đang chọn:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (foundConfigsMatch.Success)
                {
                    return "Found " + foundConfigsMatch.Groups[1].Value + " configs. Selected: " + foundConfigsMatch.Groups[2].Value;
                }

                // The variant name after the colon is passed through untranslated.
                var selectingVariantMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang chọn biến thể:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (selectingVariantMatch.Success)
                {
                    return "Selecting variant: " + selectingVariantMatch.Groups[1].Value;
                }

                // HandleVietnameseReverseTranslation has a pattern for "[✓] Working with game
                // folder:" that restores this Vietnamese wording.
                var workingWithGameMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[✓\]\s*Đang làm việc với bản game:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (workingWithGameMatch.Success)
                {
                    return "[✓] Working with game folder: " + workingWithGameMatch.Groups[1].Value;
                }

                // Captures the quoted source and the parenthesised detail before the final period.
                // "[✓] Đã nạp thành công Gameconfig từ 'repo' (B1)." becomes "[✓] Successfully
                // loaded Gameconfig from 'repo' (B1).".
                var loadConfigMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[✓\]\s*Đã nạp thành công Gameconfig từ '(.*)' \((.*)\)\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (loadConfigMatch.Success)
                {
                    return $"[✓] Successfully loaded Gameconfig from '{loadConfigMatch.Groups[1].Value}' ({loadConfigMatch.Groups[2].Value}).";
                }

                // The optional " mod" is group 1, so the path sits in group 2. Both "...thư mục:
                // X" and "...thư mục mod: X" give "[ONLINE] Safely isolated mod folder: X".
                var onlineIsolateDirMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[ONLINE\]\s*Đã cách ly an toàn thư mục(\s*mod)?:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (onlineIsolateDirMatch.Success)
                {
                    return "[ONLINE] Safely isolated mod folder: " + onlineIsolateDirMatch.Groups[2].Value;
                }

                // Group 1 is the word "file" or "tệp" and group 2 the optional " mod", which
                // pushes the name to group 3. Turning either of those groups into a non-capturing
                // one would shift the index the return line uses.
                var onlineIsolateFileMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[ONLINE\]\s*Đã cách ly an toàn (file|tệp)(\s*mod)?:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (onlineIsolateFileMatch.Success)
                {
                    return "[ONLINE] Safely isolated mod file: " + onlineIsolateFileMatch.Groups[3].Value;
                }

                // The DLC-pack line and the update-file line after it each carry one trailing name
                // or path in group 1. It is copied after a fixed English prefix.
                var onlineIsolateDlcMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[ONLINE\]\s*Đã cách ly DLC Pack Add-on lạ:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (onlineIsolateDlcMatch.Success)
                {
                    return "[ONLINE] Safely isolated non-vanilla DLC Pack: " + onlineIsolateDlcMatch.Groups[1].Value;
                }

                var onlineIsolateUpdMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[ONLINE\]\s*Đã cách ly tệp lạ trong update:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (onlineIsolateUpdMatch.Success)
                {
                    return "[ONLINE] Safely isolated non-vanilla file in update: " + onlineIsolateUpdMatch.Groups[1].Value;
                }

                // Captures four values: quoted file, parenthesised edition, item count and pack
                // count. "...chuẩn từ 'a.json' (Legacy): 120 mục chuẩn, 40 DLC Packs gốc." becomes
                // "...vanilla manifest from 'a.json' (Legacy): 120 clean items, 40 stock DLC
                // Packs.".
                var loadManifestMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[ONLINE\]\s*Đã nạp thành công công thức game chuẩn từ '(.*)' \((.*)\):\s*(\d+)\s*mục chuẩn,\s*(\d+)\s*DLC Packs gốc\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (loadManifestMatch.Success)
                {
                    return $"[ONLINE] Successfully loaded vanilla manifest from '{loadManifestMatch.Groups[1].Value}' ({loadManifestMatch.Groups[2].Value}): {loadManifestMatch.Groups[3].Value} clean items, {loadManifestMatch.Groups[4].Value} stock DLC Packs.";
                }

                // The quoted manifest name is reused, and the rest of the English sentence is
                // fixed. The closing period is required for a match.
                var missingManifestMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[ONLINE\]\s*Không tìm thấy file danh mục '(.*)', chuyển sang chế độ nhận diện mod tích hợp\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (missingManifestMatch.Success)
                {
                    return "[ONLINE] Clean manifest '" + missingManifestMatch.Groups[1].Value + "' not found, falling back to built-in mod detection.";
                }

                // Offline restore lines mirror the online isolation ones, including the optional "
                // mod" group that puts the folder path in group 2.
                var offlineRestoreDirMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[OFFLINE\]\s*Đã khôi phục thư mục(\s*mod)?:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (offlineRestoreDirMatch.Success)
                {
                    return "[OFFLINE] Restored mod folder: " + offlineRestoreDirMatch.Groups[2].Value;
                }

                // The alternation plus the optional " mod" again move the file name to group 3.
                var offlineRestoreFileMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[OFFLINE\]\s*Đã khôi phục (file|tệp)(\s*mod)?:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (offlineRestoreFileMatch.Success)
                {
                    return "[OFFLINE] Restored mod file: " + offlineRestoreFileMatch.Groups[3].Value;
                }

                var offlineRestoreDlcMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[OFFLINE\]\s*Đã khôi phục DLC Pack Add-on:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (offlineRestoreDlcMatch.Success)
                {
                    return "[OFFLINE] Restored DLC Pack: " + offlineRestoreDlcMatch.Groups[1].Value;
                }

                // The \s+ on both sides of the count requires at least one space. Group 2 is any
                // trailing text, appended after "vanilla items ", so "[CLEAN] Đã nạp thành công
                // 500 mục chuẩn (Legacy)" becomes "[CLEAN] Successfully loaded 500 vanilla items
                // (Legacy)".
                var cleanLoadMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[CLEAN\]\s*Đã nạp thành công\s+(\d+)\s+mục chuẩn\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cleanLoadMatch.Success)
                {
                    return "[CLEAN] Successfully loaded " + cleanLoadMatch.Groups[1].Value + " vanilla items " + cleanLoadMatch.Groups[2].Value;
                }

                // The detected edition text after the colon is copied verbatim.
                var cleanDetectMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[CLEAN\]\s*Nhận diện phiên bản Game:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cleanDetectMatch.Success)
                {
                    return "[CLEAN] Detected Game Edition: " + cleanDetectMatch.Groups[1].Value;
                }

                // No capture is needed, so the Match result is tested inline. The closing period
                // is required.
                if (System.Text.RegularExpressions.Regex.Match(str, @"^\[FANPAGE\]\s*Đã mở trình duyệt tới Fanpage hỗ trợ\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                {
                    return "[FANPAGE] Opened browser to support Fanpage.";
                }

                // The page text after the colon is passed through verbatim.
                var openAccountMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[SETTINGS\]\s*Đã mở trang web Đăng ký tài khoản & Bản quyền:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (openAccountMatch.Success)
                {
                    return "[SETTINGS] Opened Account & License registration page: " + openAccountMatch.Groups[1].Value;
                }

                // The account name after the colon is copied unchanged. The restart-error detail
                // in the next pattern is handled the same way.
                var authSuccessMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[AUTH\]\s*Đăng nhập thành công với tài khoản:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (authSuccessMatch.Success)
                {
                    return "[AUTH] Successfully signed in with account: " + authSuccessMatch.Groups[1].Value;
                }

                var restartAppMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[AUTH\]\s*Lỗi khi khởi động lại ứng dụng:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (restartAppMatch.Success)
                {
                    return "[AUTH] Error restarting application: " + restartAppMatch.Groups[1].Value;
                }

                // Two quoted groups hold the inserted item and the target file. "</Paths>" is
                // matched literally, since angle brackets and the slash have no special meaning in
                // .NET regex.
                var cwInsertMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[CodeWalker\]\s*ĐÃ CHÈN '(.*)' THÀNH CÔNG VÀO TRƯỚC </Paths> TRONG '(.*)'!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cwInsertMatch.Success)
                {
                    return $"🎉 [CodeWalker] SUCCESSFULLY INSERTED '{cwInsertMatch.Groups[1].Value}' BEFORE </Paths> IN '{cwInsertMatch.Groups[2].Value}'!";
                }

                // Only the destination is captured here; the quoted file name in the pattern is
                // fixed.
                var cwOverwriteMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[CodeWalker\]\s*ĐÃ GHI ĐÈ THÀNH CÔNG 'handling\.meta' VÀO TRỰC TIẾP '(.*)'!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cwOverwriteMatch.Success)
                {
                    return "🎉 [CodeWalker] SUCCESSFULLY OVERWROTE 'handling.meta' DIRECTLY INTO '" + cwOverwriteMatch.Groups[1].Value + "'!";
                }

                // This differs from the overwrite line by the missing "ĐÈ", so the two patterns
                // never match the same text.
                var cwWriteMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[CodeWalker\]\s*ĐÃ GHI THÀNH CÔNG '(.*)' VÀO BÊN TRONG '(.*)'!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cwWriteMatch.Success)
                {
                    return $"🎉 [CodeWalker] SUCCESSFULLY WROTE '{cwWriteMatch.Groups[1].Value}' INTO '{cwWriteMatch.Groups[2].Value}'!";
                }

                var cwDlcListMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[CodeWalker\]\s*Đã lưu thành công dlclist\.xml vào bên trong '(.*)'!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cwDlcListMatch.Success)
                {
                    return "🎉 [CodeWalker] Successfully saved dlclist.xml inside '" + cwDlcListMatch.Groups[1].Value + "'!";
                }

                // The quoted name and the destination before the closing "!" are carried into the
                // English sentence.
                var cwLoadMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[CodeWalker\]\s*Đã nạp thành công '(.*)' vào (.*)!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cwLoadMatch.Success)
                {
                    return $"🎉 [CodeWalker] Successfully loaded '{cwLoadMatch.Groups[1].Value}' into {cwLoadMatch.Groups[2].Value}!";
                }

                // The output location after the colon is copied unchanged.
                var cwExportMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[CodeWalker\]\s*ĐÃ XUẤT THÀNH CÔNG RPF MỚI TẠI:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cwExportMatch.Success)
                {
                    return "🎉 [CodeWalker] NEW RPF EXPORTED SUCCESSFULLY AT: " + cwExportMatch.Groups[1].Value;
                }

                // Captures a quoted file name, then a parenthesised detail. "...Đã tải xong thành
                // công: 'a.zip' (12 MB)" becomes "...Download completed successfully: 'a.zip' (12
                // MB)".
                var dlDoneMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[Downloader\]\s*Đã tải xong thành công:\s*'(.*)'\s*\((.*)\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (dlDoneMatch.Success)
                {
                    return $"🎉 [Downloader] Download completed successfully: '{dlDoneMatch.Groups[1].Value}' ({dlDoneMatch.Groups[2].Value})";
                }

                // The quoted mod name and the destination after the colon are both reused.
                var dlDone2Match = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[✓\]\s*Đã tải xong mod '(.*)' về:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (dlDone2Match.Success)
                {
                    return "🎉 [✓] Successfully downloaded mod '" + dlDone2Match.Groups[1].Value + "' to: " + dlDone2Match.Groups[2].Value;
                }

                // The pattern has no end anchor, so whatever follows the colon in the same string
                // is accepted and dropped. The result is only the English heading.
                if (System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[CÁCH 1 HOÀN TẤT\]\s*ĐÃ CẬP NHẬT GÓI DATA_DLC VÀ BẢO TỒN NGUYỆN VẸN:", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                {
                    return "🎉 [METHOD 1 COMPLETE] DATA_DLC UPDATED AND 100% PRESERVED:";
                }

                // The trailing \s*$ allows spaces after the colon. The count becomes part of
                // "AUTOMATICALLY CATEGORIZED 4 MAP(S):".
                var vmAddedMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*\[THÀNH CÔNG\]\s*ĐÃ TỰ ĐỘNG PHÂN LOẠI (\d+) BẢN ĐỒ:\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (vmAddedMatch.Success)
                {
                    return "🎉 [SUCCESS] AUTOMATICALLY CATEGORIZED " + vmAddedMatch.Groups[1].Value + " MAP(S):";
                }

                // The quoted mod name and the method named after "qua" fill the two slots of the
                // English sentence.
                var replaceInstalledMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Cài đặt Replace Mod '(.*)' thành công qua (.*)!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (replaceInstalledMatch.Success)
                {
                    return $"🎉 Installed Replace Mod '{replaceInstalledMatch.Groups[1].Value}' successfully via {replaceInstalledMatch.Groups[2].Value}!";
                }

                // The ".*$" ignores everything after the quoted name and "!", and a fixed English
                // explanation replaces it.
                var dlcAddonSuccessMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*CÀI ĐẶT THÀNH CÔNG DLC ADD-ON:\s*'(.*)'!.*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (dlcAddonSuccessMatch.Success)
                {
                    return "🎉 SUCCESSFULLY INSTALLED DLC ADD-ON: '" + dlcAddonSuccessMatch.Groups[1].Value + "'! Inserted into dlclist.xml and F8 Menu.";
                }

                // The English text keeps the installed and total counts from groups 2 and 3.
                // "...Đã cài 3/4 thành phần vào game." gives "...Installed 3/4 components into
                // game.".
                var bundleDoneMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*CÀI ĐẶT TRỌN GÓI (.*) HOÀN TẤT! Đã cài (\d+)/(\d+) thành phần vào game\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (bundleDoneMatch.Success)
                {
                    return $"🎉 BUNDLE INSTALLATION COMPLETED! Installed {bundleDoneMatch.Groups[2].Value}/{bundleDoneMatch.Groups[3].Value} components into game.";
                }

                // The quoted modpack name is reused inside the upper-case English line.
                var bundle1ClickSuccessMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*CÀI ĐẶT TRỌN GÓI MODPACK '(.*)' THÀNH CÔNG 1-CLICK!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (bundle1ClickSuccessMatch.Success)
                {
                    return "🎉 1-CLICK MODPACK '" + bundle1ClickSuccessMatch.Groups[1].Value + "' INSTALLED SUCCESSFULLY!";
                }

                // Only the component count is carried over.
                var bundle1ClickDoneMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã cài đặt hoàn tất (\d+) thành phần đã chọn!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (bundle1ClickDoneMatch.Success)
                {
                    return "🎉 Successfully installed all " + bundle1ClickDoneMatch.Groups[1].Value + " selected component(s)!";
                }

                // This pattern and the next four read the done and total counts from groups 1 and
                // 2, and differ only in the noun. For example, "🎉 Đã hoàn tất cài đặt 3/5 xe!"
                // becomes "🎉 Successfully installed 3/5 vehicle(s)!".
                var carsInstallMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã hoàn tất cài đặt (\d+)/(\d+) xe!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (carsInstallMatch.Success)
                {
                    return $"🎉 Successfully installed {carsInstallMatch.Groups[1].Value}/{carsInstallMatch.Groups[2].Value} vehicle(s)!";
                }

                var mapsInstallMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã hoàn tất cài đặt (\d+)/(\d+) Bản Đồ Add-on!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (mapsInstallMatch.Success)
                {
                    return $"🎉 Successfully installed {mapsInstallMatch.Groups[1].Value}/{mapsInstallMatch.Groups[2].Value} Add-on Map(s)!";
                }

                var menyooInstallMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã hoàn tất cài đặt (\d+)/(\d+) Bản Đồ Menyoo!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (menyooInstallMatch.Success)
                {
                    return $"🎉 Successfully installed {menyooInstallMatch.Groups[1].Value}/{menyooInstallMatch.Groups[2].Value} Menyoo Map(s)!";
                }

                var ymapInstallMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã hoàn tất cài đặt (\d+)/(\d+) Bản Đồ YMAP!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (ymapInstallMatch.Success)
                {
                    return $"🎉 Successfully installed {ymapInstallMatch.Groups[1].Value}/{ymapInstallMatch.Groups[2].Value} YMAP Map(s)!";
                }

                var pedInstallMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã hoàn tất cài đặt (\d+)/(\d+) Nhân Vật Ped!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (pedInstallMatch.Success)
                {
                    return $"🎉 Successfully installed {pedInstallMatch.Groups[1].Value}/{pedInstallMatch.Groups[2].Value} Character Ped(s)!";
                }

                // The upper-case wording is matched regardless of case. The escaped dot in
                // WEAPONS\.RPF keeps it a literal period.
                var wpnInstallMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*ĐÃ HOÀN TẤT CÀI ĐẶT (\d+)/(\d+) VŨ KHÍ VÀO WEAPONS\.RPF THÀNH CÔNG!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (wpnInstallMatch.Success)
                {
                    return $"🎉 SUCCESSFULLY INSTALLED {wpnInstallMatch.Groups[1].Value}/{wpnInstallMatch.Groups[2].Value} WEAPONS INTO WEAPONS.RPF!";
                }

                // The base pack name between the fixed words is copied into the English line.
                var enhancedActMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*ĐÃ KÍCH HOẠT THÀNH CÔNG GÓI NỀN TẢNG (.*) VÀO DLCLIST\.XML!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (enhancedActMatch.Success)
                {
                    return "🎉 SUCCESSFULLY ACTIVATED BASE PACK " + enhancedActMatch.Groups[1].Value + " INTO DLCLIST.XML!";
                }

                // The quoted component name is reused for the "added" message; the update message
                // below uses the same shape.
                var extAddedMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã thêm thành công thành phần '(.*)' vào kho!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (extAddedMatch.Success)
                {
                    return "🎉 Successfully added component '" + extAddedMatch.Groups[1].Value + "' to repository!";
                }

                var extUpdatedMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã cập nhật thành phần '(.*)' thành công!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (extUpdatedMatch.Success)
                {
                    return "🎉 Successfully updated component '" + extUpdatedMatch.Groups[1].Value + "'!";
                }

                // The exported modpack location after the colon is copied verbatim.
                var exportBackup3Match = System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*Đã xuất thành công gói Modpack:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (exportBackup3Match.Success)
                {
                    return "🎉 Successfully exported Modpack: " + exportBackup3Match.Groups[1].Value;
                }

                // Any text after the "!" is accepted and discarded, and the English result is
                // constant.
                if (System.Text.RegularExpressions.Regex.Match(str, @"^🎉\s*KHÔI PHỤC BẢN GỐC THÀNH CÔNG!.*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                {
                    return "🎉 VANILLA RESTORE SUCCESSFUL! Mod files were safely quarantined.";
                }

                // The folder after the colon is passed through unchanged.
                var cleanLoc2Match = System.Text.RegularExpressions.Regex.Match(str, @"^📁\s*Toàn bộ file mod được lưu giữ an toàn tại:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (cleanLoc2Match.Success)
                {
                    return "📁 All mod files are safely preserved at: " + cleanLoc2Match.Groups[1].Value;
                }

                // The quoted preview name is kept; the rest of the English line is fixed.
                var previewSavedMatch = System.Text.RegularExpressions.Regex.Match(str, @"^📸\s*Đã lưu thành công ảnh xem trước '(.*)' vào Menyoo Vehicle Previews!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (previewSavedMatch.Success)
                {
                    return "📸 Preview image '" + previewSavedMatch.Groups[1].Value + "' saved to Menyoo Vehicle Previews!";
                }

                // The launched target's name is copied verbatim between fixed English words.
                var launchSentMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🚀\s*Đã gửi lệnh khởi động (.*) thành công!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (launchSentMatch.Success)
                {
                    return "🚀 Successfully sent launch command for " + launchSentMatch.Groups[1].Value + "!";
                }

                // Only the weapon count is reused.
                var wpnInstallingMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🚀\s*Đang tiến hành nạp (\d+) vũ khí vào weapons\.rpf\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (wpnInstallingMatch.Success)
                {
                    return "🚀 Installing " + wpnInstallingMatch.Groups[1].Value + " weapon(s) into weapons.rpf...";
                }

                // The edition alternation is group 1 and is written back as matched. With
                // IgnoreCase, a lower-case "legacy" stays lower-case in the English result. Group
                // 2 is the path.
                var gameDetectMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Phát hiện GTA 5 \[(Enhanced|Legacy)\]:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (gameDetectMatch.Success)
                {
                    return "Detected GTA 5 [" + gameDetectMatch.Groups[1].Value + "]: " + gameDetectMatch.Groups[2].Value;
                }

                // Only the digit count is reused. HandleVietnameseReverseTranslation has the
                // inverse pattern, which rebuilds this exact Vietnamese sentence.
                var scanDoneMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Quét hoàn tất: Tìm thấy (\d+) bản cài đặt/phiên bản GTA 5 trên hệ thống\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scanDoneMatch.Success)
                {
                    return "Scan complete: Found " + scanDoneMatch.Groups[1].Value + " GTA 5 installation(s) on system.";
                }

                // The hardware identifier after the colon is copied unchanged.
                var hwidMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Mã phần cứng \(HWID\):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (hwidMatch.Success)
                {
                    return "Hardware ID (HWID): " + hwidMatch.Groups[1].Value;
                }

                // The quoted folder name is reused. The closing period is required.
                var dlcMissMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Thư mục '(.*)' không chứa file 'dlc\.rpf'\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (dlcMissMatch.Success)
                {
                    return "Folder '" + dlcMissMatch.Groups[1].Value + "' does not contain 'dlc.rpf'.";
                }

                // This pattern and the source-folder pattern below each copy the trailing path
                // behind a fixed English prefix.
                var gtaMissMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Thư mục được chọn không chứa file GTA5\.exe hợp lệ:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (gtaMissMatch.Success)
                {
                    return "Selected folder does not contain a valid GTA5.exe: " + gtaMissMatch.Groups[1].Value;
                }

                var srcMissMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Thư mục nguồn không tồn tại:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (srcMissMatch.Success)
                {
                    return "Source folder does not exist: " + srcMissMatch.Groups[1].Value;
                }

                // A broad error pattern for any text beginning "Lỗi khi " that contains a colon.
                // The greedy first group ends at the last colon, so "Lỗi khi A: B: C" gives group
                // 1 "A: B" and group 2 "C", producing "Error while A: B: C". The Vietnamese words
                // inside group 1 are not translated.
                var whileErrMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi khi (.*):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (whileErrMatch.Success)
                {
                    return "Error while " + whileErrMatch.Groups[1].Value + ": " + whileErrMatch.Groups[2].Value;
                }

                // Group 1 is the file/tệp alternation, so the path is Groups[2]. The backed-up
                // pattern below uses the same layout.
                var restoredMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã khôi phục (file|tệp):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (restoredMatch.Success)
                {
                    return "Restored file: " + restoredMatch.Groups[2].Value;
                }

                var backedUpMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã sao lưu (file|tệp):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (backedUpMatch.Success)
                {
                    return "Backed up file: " + backedUpMatch.Groups[2].Value;
                }

                // The detail after the colon is copied verbatim.
                var backOkMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Sao lưu thành công:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (backOkMatch.Success)
                {
                    return "Backup successful: " + backOkMatch.Groups[1].Value;
                }

                // The table translates the exact extraction-source message earlier. This pattern
                // catches any other source path.
                var srcLocMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Nguồn trích xuất:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (srcLocMatch.Success)
                {
                    return "Extraction source: " + srcLocMatch.Groups[1].Value;
                }

                // Captures three values: car count, pedestrian count, and the handling value after
                // "Handling=".
                var curParamsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Thông số hiện tại:\s*(\d+)\s*xe,\s*(\d+)\s*người đi bộ,\s*Handling=(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (curParamsMatch.Success)
                {
                    return $"Current parameters: {curParamsMatch.Groups[1].Value} cars, {curParamsMatch.Groups[2].Value} pedestrians, Handling={curParamsMatch.Groups[3].Value}";
                }

                // The target and memory lines here copy their trailing text behind fixed English
                // labels.
                var dstLocMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Vị trí nạp:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (dstLocMatch.Success)
                {
                    return "Target path: " + dstLocMatch.Groups[1].Value;
                }

                var addonMemMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Bộ nhớ xe Add-on:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (addonMemMatch.Success)
                {
                    return "Add-on car memory: " + addonMemMatch.Groups[1].Value;
                }

                // Captures two counts, with flexible spacing around each, placed into "Traffic
                // density: N cars, M pedestrians".
                var traffDensMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Mật độ giao thông:\s*(\d+)\s*xe,\s*(\d+)\s*người đi bộ$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (traffDensMatch.Success)
                {
                    return $"Traffic density: {traffDensMatch.Groups[1].Value} cars, {traffDensMatch.Groups[2].Value} pedestrians";
                }

                // Only digits are accepted for the remaining count.
                var modLeftMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lượt mod còn lại hôm nay:\s*(\d+)\s*lượt$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (modLeftMatch.Success)
                {
                    return "Remaining mod tokens today: " + modLeftMatch.Groups[1].Value + " tokens";
                }

                var saveLocMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Vị trí lưu:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (saveLocMatch.Success)
                {
                    return "Save location: " + saveLocMatch.Groups[1].Value;
                }

                // This runs before the generic "Lỗi:" pattern. These lines start with "Lỗi xuất",
                // so they would not match that one anyway, since it needs a colon directly after
                // "Lỗi".
                var exportRpfErrMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi xuất RPF:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (exportRpfErrMatch.Success)
                {
                    return "RPF export error: " + exportRpfErrMatch.Groups[1].Value;
                }

                var exportFileErrMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi xuất file:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (exportFileErrMatch.Success)
                {
                    return "File export error: " + exportFileErrMatch.Groups[1].Value;
                }

                // Matches the "Lỗi: X" form that Convert builds for parameter "Error" under
                // "vi-VN", giving "Error: X".
                var errGenericMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (errGenericMatch.Success)
                {
                    return "Error: " + errGenericMatch.Groups[1].Value;
                }

                // "Đang cài đặt X..." becomes "Installing X...". The bare "Đang cài đặt..." has no
                // space after "đặt", so it would not match here; the exact table handles it.
                var installingMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang cài đặt (.*)\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (installingMatch.Success)
                {
                    return "Installing " + installingMatch.Groups[1].Value + "...";
                }

                // The downloading and backing-up patterns follow the same "verb, object, three
                // dots" shape, and the object is copied untranslated.
                var downloadingMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang tải (.*)\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (downloadingMatch.Success)
                {
                    return "Downloading " + downloadingMatch.Groups[1].Value + "...";
                }

                var backingUpMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đang sao lưu (.*)\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (backingUpMatch.Success)
                {
                    return "Backing up " + backingUpMatch.Groups[1].Value + "...";
                }

                // Matches a bracketed tag followed by an edition word: "[X] Bản Legacy" becomes
                // "[X] Legacy Edition". The matching pattern in HandleVietnameseReverseTranslation
                // converts that result back.
                var editionMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[(.*)\]\s*Bản\s*(Legacy|Enhanced)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (editionMatch.Success)
                {
                    return $"[{editionMatch.Groups[1].Value}] {editionMatch.Groups[2].Value} Edition";
                }

                // The \s* allows zero spaces, so "BảnLegacy" and case variants also match. The
                // exact "Bản Legacy" is already handled by the table.
                var editionOnlyMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Bản\s*(Legacy|Enhanced)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (editionOnlyMatch.Success)
                {
                    return editionOnlyMatch.Groups[1].Value + " Edition";
                }

                // The lazy group stops at the first ".bat" followed by a colon, so a description
                // that contains another colon stays whole in group 2. "...từ a.bat: Name: X" gives
                // group 1 "a.bat" and group 2 "Name: X".
                var brandMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[BRANDING\]\s*Đã xác thực & áp dụng thương hiệu từ\s*(.*?\.bat):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (brandMatch.Success)
                {
                    return "[BRANDING] Verified & applied branding from " + brandMatch.Groups[1].Value + ": " + brandMatch.Groups[2].Value;
                }

                // The version must be all digits. HandleVietnameseReverseTranslation inverts this
                // line and the three that follow.
                var gameCfgRepoMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[Gameconfig\]\s*Đã nạp Gameconfig phiên bản\s*(\d+)\s*từ kho tích hợp\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (gameCfgRepoMatch.Success)
                {
                    return "[Gameconfig] Loaded Gameconfig version " + gameCfgRepoMatch.Groups[1].Value + " from integrated repository.";
                }

                // Only the numeric build is reused; the trailing period is required.
                var gameCfgReadyMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[✓\]\s*Đã sẵn sàng cấu hình Gameconfig Build\s*(\d+)\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (gameCfgReadyMatch.Success)
                {
                    return "[✓] Ready with Gameconfig Build " + gameCfgReadyMatch.Groups[1].Value + ".";
                }

                // The saved path after the colon is copied unchanged.
                var onlineVerifyMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[✓\]\s*Đã kiểm tra đường dẫn game đã lưu trước đó:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (onlineVerifyMatch.Success)
                {
                    return "[✓] Verified previously saved game path: " + onlineVerifyMatch.Groups[1].Value;
                }

                // The request target after the colon passes through verbatim.
                var authReqMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[AUTH\]\s*Đang gửi yêu cầu xác thực tới Nexus ModMaster Cloud:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (authReqMatch.Success)
                {
                    return "[AUTH] Sending authentication request to Nexus ModMaster Cloud: " + authReqMatch.Groups[1].Value;
                }

                // The lazy package name stops at the first "!". "...gói VIP! Số lượt mod còn lại:
                // 7 lượt" gives "[AUTH] Successfully authenticated VIP package! Remaining mod
                // tokens: 7 tokens", which the reverse pattern can turn back into this Vietnamese
                // form.
                var authPkgSuccessMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[AUTH\]\s*Xác thực thành công gói\s*(.*?)!\s*Số lượt mod còn lại:\s*(\d+)\s*lượt$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (authPkgSuccessMatch.Success)
                {
                    return $"[AUTH] Successfully authenticated {authPkgSuccessMatch.Groups[1].Value} package! Remaining mod tokens: {authPkgSuccessMatch.Groups[2].Value} tokens";
                }

                // The lazy package name stops at the first colon, so the fixed unlimited-token
                // wording must follow it exactly.
                var vipPkgMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[VIP\]\s*Gói\s*(.*?):\s*Mở khóa VÔ HẠN \(Unlimited\) lượt mod!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (vipPkgMatch.Success)
                {
                    return "[VIP] " + vipPkgMatch.Groups[1].Value + " Package: Unlocked UNLIMITED mod tokens!";
                }

                // Captures three values: license name, package and token count. The lazy groups
                // stop at " (Gói:" and at the comma respectively.
                var autoLicenseMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[AUTH\]\s*Đã tự động nạp phiên bản quyền hợp lệ:\s*(.*?)\s*\(Gói:\s*(.*?),\s*Lượt mod:\s*(\d+)\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (autoLicenseMatch.Success)
                {
                    return $"[AUTH] Automatically loaded valid license: {autoLicenseMatch.Groups[1].Value} (Package: {autoLicenseMatch.Groups[2].Value}, Tokens: {autoLicenseMatch.Groups[3].Value})";
                }

                // Only the installation count is reused. The long Vietnamese sentence must match
                // word for word, apart from case and the spacing around the count.
                var multiGameMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[!\]\s*Phát hiện\s*(\d+)\s*phiên bản/bản cài GTA 5 trên máy tính\.\s*Đang mở giao diện để người dùng lựa chọn bản muốn sử dụng\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (multiGameMatch.Success)
                {
                    return "[!] Detected " + multiGameMatch.Groups[1].Value + " GTA 5 installations on computer. Opening selection dialog...";
                }

                // Only the edition words inside the captured text are swapped. Replace is ordinal
                // and case-sensitive, so "Bản Enhanced (D:\X)" becomes "Enhanced Edition (D:\X)",
                // while "bản enhanced" stays as written.
                var selectedGameMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[✓\]\s*Đã chọn làm việc với phiên bản:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (selectedGameMatch.Success)
                {
                    string versionStr = selectedGameMatch.Groups[1].Value.Replace("Bản Legacy", "Legacy Edition").Replace("Bản Enhanced", "Enhanced Edition");
                    return "[✓] Selected to work with version: " + versionStr;
                }

                // Captures three values: the version, the supported range in parentheses, and the
                // current repository text. Each lazy group stops at the next literal marker.
                var shvDetectMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[ScriptHookV\]\s*Phiên bản trên dev-c:\s*(.*?)\s*\(Hỗ trợ:\s*(.*?)\)\.\s*Kho Tool hiện tại:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (shvDetectMatch.Success)
                {
                    return $"[ScriptHookV] Dev-c version: {shvDetectMatch.Groups[1].Value} (Supported: {shvDetectMatch.Groups[2].Value}). Current tool repository: {shvDetectMatch.Groups[3].Value}";
                }

                // The known healthy result wording is replaced with English. Any other result text
                // after the colon is appended unchanged, so in that case only the prefix is
                // translated.
                var diagDoneMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Kết quả chẩn đoán:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (diagDoneMatch.Success)
                {
                    var text = diagDoneMatch.Groups[1].Value;
                    if (text.Contains("Game hoạt động hoàn toàn bình thường"))
                    {
                        text = "Game is running completely normal!";
                    }
                    return "Diagnostics result: " + text;
                }

                // The captured tail is not used; the output is a fixed description of the
                // three-step merge.
                if (System.Text.RegularExpressions.Regex.Match(str, @"^\[⚡\]\s*ĐANG ÁP DỤNG CÁCH 1 \(SMART MERGE\):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                {
                    return "[⚡] APPLYING METHOD 1 (SMART MERGE): Auto-extract backup -> Install new base pack -> Re-inject & preserve all mods!";
                }

                // The quoted source is reused. The lazy group stops at the first quote followed by
                // the three dots.
                var installDlPackMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[⚡\]\s*Đang nạp gói Data_dlc mới từ\s*'(.*?)'\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (installDlPackMatch.Success)
                {
                    return "[⚡] Installing new Data_dlc pack from '" + installDlPackMatch.Groups[1].Value + "'...";
                }

                // The ".*$" drops any text after the Vietnamese phrase; only the quoted package
                // name survives.
                var detectClientUnmodMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[⚡\]\s*Phát hiện gói\s*'(.*?)'\s*trong game chưa có dữ liệu mod của khách.*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (detectClientUnmodMatch.Success)
                {
                    return "[⚡] Detected package '" + detectClientUnmodMatch.Groups[1].Value + "' in game has no custom mod data (empty/default).";
                }

                if (System.Text.RegularExpressions.Regex.Match(str, @"^\[⚡\]\s*Tiến hành cập nhật đè trực tiếp toàn bộ gói Data_dlc mới\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                {
                    return "[⚡] Proceeding to directly overwrite entire new Data_dlc pack...";
                }

                // Captures the package name and file count. The trailing colon is required.
                var detectClientModMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[📦\]\s*Phát hiện gói\s*'(.*?)'\s*đang chứa\s*(\d+)\s*tệp mod của khách:$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (detectClientModMatch.Success)
                {
                    return $"[📦] Detected package '{detectClientModMatch.Groups[1].Value}' containing {detectClientModMatch.Groups[2].Value} client mod file(s):";
                }

                // Only the preserved file count is reused.
                var extractedPreservedMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[✓\]\s*Đã trích xuất và lưu giữ an toàn\s*(\d+)\s*tệp mod vào bộ nhớ tạm\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (extractedPreservedMatch.Success)
                {
                    return "[✓] Safely extracted and preserved " + extractedPreservedMatch.Groups[1].Value + " mod file(s) into temporary buffer.";
                }

                // The quoted source and the destination after "sang:" are both carried over.
                var copiedDlcPackMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[✓\]\s*Đã sao chép gói DLC từ\s*'(.*?)'\s*sang:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (copiedDlcPackMatch.Success)
                {
                    return "[✓] Copied DLC pack from '" + copiedDlcPackMatch.Groups[1].Value + "' to: " + copiedDlcPackMatch.Groups[2].Value;
                }

                // The backup location after the colon is copied verbatim.
                var safeBackupClientModMatch = System.Text.RegularExpressions.Regex.Match(str, @"^⚠️\s*TOÀN BỘ FILE MOD CỦA BẠN ĐÃ ĐƯỢC SAO LƯU AN TOÀN TẠI:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (safeBackupClientModMatch.Success)
                {
                    return "⚠️ ALL YOUR MOD FILES WERE SAFELY BACKED UP AT: " + safeBackupClientModMatch.Groups[1].Value;
                }

                // The package name is unquoted in the source text; the English result adds quotes
                // around it.
                var unmodDlPackFreshMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[\*\]\s*Gói\s*(.*?)\s*chưa từng được cài đặt trong game\.\s*Tiến hành nạp mới\.\.\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (unmodDlPackFreshMatch.Success)
                {
                    return "[*] Package '" + unmodDlPackFreshMatch.Groups[1].Value + "' has not been installed in game. Installing clean copy...";
                }

                // The greedy group runs up to the final period, so names containing dots stay
                // whole: "dlcpacks/my.pack." gives "my.pack".
                var templateLoadMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã nạp file mẫu dlc\.rpf sang dlcpacks/(.*)\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (templateLoadMatch.Success)
                {
                    return "Loaded template dlc.rpf to dlcpacks/" + templateLoadMatch.Groups[1].Value + ".";
                }

                // The target name before the final period is reused.
                var createRpfMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã tạo mới archive dlc\.rpf cho\s*(.*)\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (createRpfMatch.Success)
                {
                    return "Created new dlc.rpf archive for " + createRpfMatch.Groups[1].Value + ".";
                }

                // The non-capturing (?:custommap|ymap) accepts either archive name without adding
                // a group, so the count stays in Groups[1].
                var customMapsRpfMatch = System.Text.RegularExpressions.Regex.Match(str, @"^(\d+)\s*file bản đồ trong (?:custommap|ymap)\.rpf$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (customMapsRpfMatch.Success)
                {
                    return customMapsRpfMatch.Groups[1].Value + " map file(s) in custommap.rpf";
                }

                var commonPedsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^(\d+)\s*file nhân vật trong commonpeds\.rpf$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (commonPedsMatch.Success)
                {
                    return commonPedsMatch.Groups[1].Value + " character file(s) in commonpeds.rpf";
                }

                var customVehsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^(\d+)\s*file xe replace trong vehicles\.rpf$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (customVehsMatch.Success)
                {
                    return customVehsMatch.Groups[1].Value + " replace vehicle file(s) in vehicles.rpf";
                }

                // The four analysis bullets here and below share the form "• label (archive): N
                // file". Each is rewritten with an English label and "file(s)".
                var analyzeMapsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^•\s*Bản đồ \((?:custommap|ymap)\.rpf\):\s*(\d+)\s*file$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (analyzeMapsMatch.Success)
                {
                    return "• Maps (custommap.rpf): " + analyzeMapsMatch.Groups[1].Value + " file(s)";
                }

                var analyzePedsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^•\s*Nhân vật \(commonpeds\.rpf\):\s*(\d+)\s*file$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (analyzePedsMatch.Success)
                {
                    return "• Characters (commonpeds.rpf): " + analyzePedsMatch.Groups[1].Value + " file(s)";
                }

                var analyzeVehsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^•\s*Phương tiện \(vehicles\.rpf\):\s*(\d+)\s*file$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (analyzeVehsMatch.Success)
                {
                    return "• Vehicles (vehicles.rpf): " + analyzeVehsMatch.Groups[1].Value + " file(s)";
                }

                var analyzeTexturesMatch = System.Text.RegularExpressions.Regex.Match(str, @"^•\s*Texture mở rộng \(vehshare\.rpf\):\s*(\d+)\s*file$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (analyzeTexturesMatch.Success)
                {
                    return "• Extended textures (vehshare.rpf): " + analyzeTexturesMatch.Groups[1].Value + " file(s)";
                }

                // The quoted source folder is reused. The trailing quoted file name and period
                // must match exactly.
                var smartSrcMissMatch = System.Text.RegularExpressions.Regex.Match(str, @"^\[SmartUpdate\]\s*Thư mục nguồn\s*'(.*?)'\s*không chứa file 'dlc\.rpf'\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (smartSrcMissMatch.Success)
                {
                    return "[SmartUpdate] Source folder '" + smartSrcMissMatch.Groups[1].Value + "' does not contain 'dlc.rpf'.";
                }

                // The deleted directory path after the colon is copied unchanged.
                var dlcRmvDirMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã xóa thư mục DLC:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (dlcRmvDirMatch.Success)
                {
                    return "Deleted DLC directory: " + dlcRmvDirMatch.Groups[1].Value;
                }

                // The colon directly after "ELS" keeps this from matching "Đã xóa file ELS
                // Replace: X", which the next pattern handles.
                var elsRmvMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã xóa file ELS:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (elsRmvMatch.Success)
                {
                    return "Deleted ELS file: " + elsRmvMatch.Groups[1].Value;
                }

                var elsReplaceRmvMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã xóa file ELS Replace:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (elsReplaceRmvMatch.Success)
                {
                    return "Deleted ELS Replace file: " + elsReplaceRmvMatch.Groups[1].Value;
                }

                // The script configuration name after the colon passes through verbatim.
                var scrRmvMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Đã dọn file cấu hình script đi kèm:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scrRmvMatch.Success)
                {
                    return "Cleaned accompanying script configuration: " + scrRmvMatch.Groups[1].Value;
                }

                // The "RPF gốc" wording separates this from the shorter "Không tìm thấy file tại:"
                // pattern after it, and neither matches the other's text.
                var rpfSrcMissMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Không tìm thấy file RPF gốc tại:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (rpfSrcMissMatch.Success)
                {
                    return "Original RPF file not found at: " + rpfSrcMissMatch.Groups[1].Value;
                }

                var mdlMissMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Không tìm thấy file tại:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (mdlMissMatch.Success)
                {
                    return "File not found at: " + mdlMissMatch.Groups[1].Value;
                }

                var readCrashMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi khi đọc lịch sử sự cố:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (readCrashMatch.Success)
                {
                    return "Error reading crash history: " + readCrashMatch.Groups[1].Value;
                }

                var rmDlcListMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi khi gỡ\s*(.*?)\s*khỏi dlclist\.xml:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (rmDlcListMatch.Success)
                {
                    return "Error removing " + rmDlcListMatch.Groups[1].Value + " from dlclist.xml: " + rmDlcListMatch.Groups[2].Value;
                }

                var undoXmlMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi khi hoàn tác XML\s*(.*?):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (undoXmlMatch.Success)
                {
                    return "Error undoing XML " + undoXmlMatch.Groups[1].Value + ": " + undoXmlMatch.Groups[2].Value;
                }

                var logRagePhErrMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi khi phân tích RAGEPluginHook\.log:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (logRagePhErrMatch.Success)
                {
                    return "Error analyzing RAGEPluginHook.log: " + logRagePhErrMatch.Groups[1].Value;
                }

                var logShvErrMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi khi phân tích ScriptHookVDotNet\.log:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (logShvErrMatch.Success)
                {
                    return "Error analyzing ScriptHookVDotNet.log: " + logShvErrMatch.Groups[1].Value;
                }

                // The error lines from here down each copy the detail after the colon behind a
                // fixed English prefix.
                var monitorProcessMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi kiểm tra tiến trình game thời gian thực:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (monitorProcessMatch.Success)
                {
                    return "Error monitoring real-time game process: " + monitorProcessMatch.Groups[1].Value;
                }

                var loadAddonMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi nạp danh sách xe Addon từ game:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (loadAddonMatch.Success)
                {
                    return "Error loading Addon vehicle list from game: " + loadAddonMatch.Groups[1].Value;
                }

                var parseDlcListMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi phân tích dlclist\.xml:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (parseDlcListMatch.Success)
                {
                    return "Error parsing dlclist.xml: " + parseDlcListMatch.Groups[1].Value;
                }

                var scanEpicMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi quét Epic Games:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scanEpicMatch.Success)
                {
                    return "Error scanning Epic Games: " + scanEpicMatch.Groups[1].Value;
                }

                var scanSteamRegMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi quét Registry Steam:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scanSteamRegMatch.Success)
                {
                    return "Error scanning Steam Registry: " + scanSteamRegMatch.Groups[1].Value;
                }

                var scanRsRegMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi quét Rockstar Registry:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scanRsRegMatch.Success)
                {
                    return "Error scanning Rockstar Registry: " + scanRsRegMatch.Groups[1].Value;
                }

                var scanSteamVdfMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi quét Steam VDF:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scanSteamVdfMatch.Success)
                {
                    return "Error scanning Steam VDF: " + scanSteamVdfMatch.Groups[1].Value;
                }

                var scanStatsMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi quét thống kê mod:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scanStatsMatch.Success)
                {
                    return "Error scanning mod statistics: " + scanStatsMatch.Groups[1].Value;
                }

                var scanDriveDirMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi quét thư mục ổ đĩa:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (scanDriveDirMatch.Success)
                {
                    return "Error scanning drive directories: " + scanDriveDirMatch.Groups[1].Value;
                }

                // The lazy group ends at the first colon, unlike the greedy split in
                // whileErrMatch. "Lỗi trích xuất XML a.xml: bad: x" gives group 1 "a.xml" and
                // group 2 "bad: x".
                var extractXmlMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi trích xuất XML\s*(.*?):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (extractXmlMatch.Success)
                {
                    return "Error extracting XML " + extractXmlMatch.Groups[1].Value + ": " + extractXmlMatch.Groups[2].Value;
                }

                var auditGameMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Lỗi trong quá trình kiểm toán trạng thái game & DLC:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (auditGameMatch.Success)
                {
                    return "Error auditing game and DLC status: " + auditGameMatch.Groups[1].Value;
                }

                // The result keeps the quoted mod name and the final period.
                var modNoUrlMatch = System.Text.RegularExpressions.Regex.Match(str, @"^Mod\s*'(.*?)'\s*chưa có đường link tải về\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (modNoUrlMatch.Success)
                {
                    return "Mod '" + modNoUrlMatch.Groups[1].Value + "' does not have a download link.";
                }

                // The lazy group captures the flagged file name and stops before " bị can thiệp";
                // the rest of the English warning is fixed.
                var modTamperMatch = System.Text.RegularExpressions.Regex.Match(str, @"^🛡️\s*\[CẢNH BÁO BẢO MẬT\]\s*Phát hiện file\s*(.*?)\s*bị can thiệp trái phép!\s*Chữ ký số Master Dev không hợp lệ\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (modTamperMatch.Success)
                {
                    return "🛡️ [SECURITY ALERT] Unauthorized modification detected in file " + modTamperMatch.Groups[1].Value + "! Invalid Master Dev digital signature.";
                }
            }

            // Reached when no earlier check returns. The input, already trimmed by the caller, is
            // returned unchanged.
            return str;
        }

        /// <summary>
        /// Second stage of the "vi-VN" path in TranslateString. An exact table and then regexes map
        /// English display text back to Vietnamese, and only text neither recognises goes on to
        /// HandlePatternTranslation. Many entries invert rewrites found in TranslateString's
        /// English table or in HandlePatternTranslation.
        /// </summary>
        private static string HandleVietnameseReverseTranslation(string str)
        {
            var clean = str.Trim();

            // Exact English keys, where null from the default arm means no entry. The headings
            // ending in "DEVELOPMENT" and "SUGGESTIONS" map to the same Vietnamese, and "VIP
            // GAMER" and "Script Mod" map to themselves.
            var reverseFixed = clean switch
            {
                "FREE EDITION" => "BẢN FREE",
                "VIP GAMER" => "VIP GAMER",
                "STUDIO MULTI-PC" => "STUDIO ĐA MÁY",
                "UNLIMITED" => "VÔ HẠN",
                "Lifetime License (1 PC)" => "Bản quyền vĩnh viễn (1 Máy)",
                "Lifetime License (Multi-PC)" => "Bản quyền vĩnh viễn (Đa máy)",
                "5 tokens/day (Reset 00:00)" => "5 lượt/ngày (Reset 00:00)",
                "💡 Submit Feedback" => "💡 Đóng Góp Ý Kiến",
                "💡 Feedback / Get Tokens" => "💡 Góp Ý / Nhận Lượt",
                "Submit Feedback" => "Đóng Góp Ý Kiến",
                "Feedback / Get Tokens" => "Góp Ý / Nhận Lượt",
                "Submit feedback, suggest new features, or report bugs to author" => "Gửi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi tới tác giả",
                "Submit tool improvements (+2 tokens) or enter referral code (+3 tokens)" => "Đóng góp ý kiến cải thiện tool (+2 lượt) hoặc nhập mã giới thiệu (+3 lượt)",
                "Studio: Unlimited mod tokens & Rebranding" => "Studio: Vô hạn lượt mod & Đổi thương hiệu",
                "VIP Gamer: Unlimited mod tokens & Full features" => "VIP Gamer: Vô hạn lượt mod & Full tính năng",
                "Free: 5 tokens/day + Feedback for more" => "Free: 5 lượt/ngày + Góp ý nhận thêm",
                "Session is currently active" => "Phiên làm việc đang hoạt động",
                "All" => "Tất Cả",
                "Vehicles" => "Xe Cộ",
                "Characters" => "Nhân Vật",
                "Maps" => "Bản Đồ",
                "Scripts" => "Script",
                "Graphics" => "Đồ Họa",
                "Other" => "Khác",
                "Replace Mod" => "Mod Thay Thế",
                "Add-on DLC Pack" => "Gói Add-on DLC",
                "Core Framework Mod" => "Mod Nền Tảng",
                "OIV / OIVS Package" => "Gói OIV / OIVS",
                "Script Mod" => "Script Mod",
                "Reshade Graphics" => "Đồ Họa Reshade",
                "Preset Config" => "Gói Cấu Hình",
                "Other Mod" => "Mod Khác",
                "Not Downloaded" => "Chưa Tải",
                "Downloaded" => "Đã Tải",
                "Downloading..." => "Đang tải...",
                "Connecting..." => "Đang kết nối...",
                "Connecting to server..." => "Đang kết nối đến máy chủ...",
                "Processing..." => "Đang xử lý...",
                "Installing..." => "Đang cài đặt...",
                "Backing up..." => "Đang sao lưu...",
                "Restoring..." => "Đang khôi phục...",
                "Success" => "Thành công",
                "Failed" => "Thất bại",
                "Stable" => "Ổn định",
                "Ready (Safe)" => "Sẵn sàng (An toàn)",
                "No recent incidents" => "Chưa có sự cố gần đây",
                "License Secure" => "Bản quyền an toàn",
                "System 100% Safe" => "Hệ thống an toàn 100%",
                "Overall Diagnostics" => "Chẩn Đoán Tổng Thể",
                "Game process is actively monitored" => "Tiến trình game đang được theo dõi",
                "GTA 5 Ready" => "GTA 5 Sẵn Sàng",
                "Ready" => "Sẵn Sàng",
                "System ready." => "Hệ thống sẵn sàng.",
                "Active" => "Đang hoạt động",
                "SUBMIT FEEDBACK & SYSTEM DEVELOPMENT" => "ĐÓNG GÓP Ý KIẾN & PHÁT TRIỂN HỆ THỐNG",
                "SUBMIT FEEDBACK & SYSTEM SUGGESTIONS" => "ĐÓNG GÓP Ý KIẾN & PHÁT TRIỂN HỆ THỐNG",
                "SUBMIT FEEDBACK & GET EXTRA TOKENS" => "ĐÓNG GÓP Ý KIẾN & NHẬN THÊM LƯỢT MOD",
                "Send feedback, suggest new features, or report game bugs to the author:" => "Gửi phản hồi, đề xuất tính năng mới hoặc báo lỗi game tới tác giả:",
                "👑 VIP PRIVILEGE" => "👑 ĐẶC QUYỀN VIP",
                "All feedback, feature suggestions, or bug reports from VIP & Studio members are prioritized and rewarded with exclusive perks!" => "Mọi ý kiến đóng góp, đề xuất tính năng mới hoặc báo lỗi từ thành viên VIP & Studio luôn được tác giả ưu tiên xử lý hàng đầu và nhận quà tri ân độc quyền!",
                "💡 Submit Feedback To Author ➔" => "💡 Gửi Đóng Góp Ý Kiến Tới Tác Giả ➔",
                "👥 CONNECT WITH FRIENDS" => "👥 KẾT NỐI BẠN BÈ",
                "👥 YOUR REFERRAL CODE" => "👥 MÃ GIỚI THIỆU CỦA BẠN",
                "YOUR REFERRAL CODE" => "MÃ GIỚI THIỆU CỦA BẠN",
                "Free tier: 5 tokens/day. Submit feedback or enter friend's code to get more:" => "Hạn mức Free: 5 lượt/ngày. Đóng góp ý kiến hoặc nhập mã bạn bè nhận thêm lượt:",
                "+2 TOKENS / DAY" => "+2 LƯỢT / NGÀY",
                "+3 MOD TOKENS" => "+3 LƯỢT MOD",
                "✓ Claimed +2 tokens today (Submit another idea) ➔" => "✓ Đã nhận +2 lượt hôm nay (Gửi thêm ý kiến mới) ➔",
                "💡 Submit Feedback & Claim +2 Tokens Today ➔" => "💡 Gửi Đóng Góp & Nhận +2 Lượt Mod Hôm Nay ➔",
                "👥 METHOD 2: ENTER FRIEND REFERRAL CODE" => "👥 CÁCH 2: NHẬP MÃ GIỚI THIỆU TỪ BẠN BÈ",
                "Legacy Edition" => "Bản Legacy",
                "Enhanced Edition" => "Bản Enhanced",
                "=== STARTING NEXUS MODMASTER - GTA 5 PRO MOD INSTALLER ===" => "=== KHỞI ĐỘNG NEXUS MODMASTER - GTA 5 PRO MOD INSTALLER ===",
                "Starting auto-scan for GTA 5 installations on computer..." => "Bắt đầu quét tự động tìm các bản cài đặt GTA 5 trên máy tính...",
                "Performing System Diagnostics (Game Doctor)..." => "Đang thực hiện Chẩn đoán Hệ thống (Game Doctor)...",
                "Starting incident diagnostics and checking GTA V crash logs..." => "Bắt đầu chẩn đoán sự cố và kiểm tra lỗi văng game GTA V...",
                "Diagnostics result: Game is running completely normal!" => "Kết quả chẩn đoán: Game hoạt động hoàn toàn bình thường!",
                "[CodeWalker] Successfully loaded GTA5Keys encryption keys." => "[CodeWalker] Đã tải thành công bộ khóa GTA5Keys.",
                "[ScriptHookV] Checking for updates on dev-c.com..." => "[ScriptHookV] Đang kiểm tra phiên bản mới trên dev-c.com...",
                "[ScriptHookV] Successfully updated ScriptHookV to latest version." => "[ScriptHookV] Đã cập nhật ScriptHookV lên bản mới nhất.",
                "[ThemeService] Applied macOS Big Sur static theme (Zero Latency - Native XAML)." => "[ThemeService] Đã áp dụng giao diện tĩnh chuẩn macOS Big Sur (Zero Latency - Native XAML).",
                "[ThemeService] Applied Windows 11 Fluent theme." => "[ThemeService] Đã áp dụng giao diện Fluent Windows 11.",
                "No GTA 5 installation found automatically. Please click '📁 Browse Folder' to locate GTA5.exe." => "Không tìm thấy bản cài đặt GTA 5 tự động. Vui lòng bấm '📁 Chọn Thư Mục' để trỏ đến file GTA5.exe.",
                "[✓] DATA_DLC DIRECT UPDATE SUCCESSFUL!" => "[✓] ĐÃ CẬP NHẬT GÓI DATA_DLC ĐÈ TRỰC TIẾP THÀNH CÔNG!",
                "Diagnostics complete: System is safe and ready to operate!" => "Chẩn đoán hoàn tất: Hệ thống đạt chuẩn an toàn, sẵn sàng hoạt động!",
                _ => null
            };
            // A non-null hit ends the lookup; otherwise the English patterns below get the trimmed
            // text.
            if (reverseFixed != null) return reverseFixed;

            // Inverts editionMatch in HandlePatternTranslation: "[X] Legacy Edition" becomes "[X]
            // Bản Legacy". The edition word keeps the case it was matched with.
            var editionMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[(.*)\]\s*(Legacy|Enhanced)\s*Edition$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (editionMatch.Success)
            {
                return $"[{editionMatch.Groups[1].Value}] Bản {editionMatch.Groups[2].Value}";
            }

            // Inverts the branding rewrite, with the same lazy ".bat" boundary splitting file and
            // description.
            var brandMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[BRANDING\]\s*Verified & applied branding from\s*(.*?\.bat):\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (brandMatch.Success)
            {
                return $"[BRANDING] Đã xác thực & áp dụng thương hiệu từ {brandMatch.Groups[1].Value}: {brandMatch.Groups[2].Value}";
            }

            // This pattern and the next four each invert one English line produced by
            // HandlePatternTranslation. Each restores the exact Vietnamese wording the forward
            // pattern accepts, so the forward pattern would recognise the result again.
            var gameCfgRepoMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[Gameconfig\]\s*Loaded Gameconfig version\s*(\d+)\s*from integrated repository\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (gameCfgRepoMatch.Success)
            {
                return "[Gameconfig] Đã nạp Gameconfig phiên bản " + gameCfgRepoMatch.Groups[1].Value + " từ kho tích hợp.";
            }

            var gameCfgReadyMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[✓\]\s*Ready with Gameconfig Build\s*(\d+)\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (gameCfgReadyMatch.Success)
            {
                return "[✓] Đã sẵn sàng cấu hình Gameconfig Build " + gameCfgReadyMatch.Groups[1].Value + ".";
            }

            var onlineVerifyMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[✓\]\s*Verified previously saved game path:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (onlineVerifyMatch.Success)
            {
                return "[✓] Đã kiểm tra đường dẫn game đã lưu trước đó: " + onlineVerifyMatch.Groups[1].Value;
            }

            var scanDoneMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^Scan complete: Found\s*(\d+)\s*GTA 5 installation\(s\) on system\.$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (scanDoneMatch.Success)
            {
                return "Quét hoàn tất: Tìm thấy " + scanDoneMatch.Groups[1].Value + " bản cài đặt/phiên bản GTA 5 trên hệ thống.";
            }

            var authReqMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[AUTH\]\s*Sending authentication request to Nexus ModMaster Cloud:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (authReqMatch.Success)
            {
                return "[AUTH] Đang gửi yêu cầu xác thực tới Nexus ModMaster Cloud: " + authReqMatch.Groups[1].Value;
            }

            // The trailing ".*$" accepts the " tokens" word that the forward rewrite adds, and the
            // Vietnamese "lượt" is put back. "[AUTH] Successfully authenticated VIP package!
            // Remaining mod tokens: 7 tokens" becomes "[AUTH] Xác thực thành công gói VIP! Số lượt
            // mod còn lại: 7 lượt".
            var authPkgSuccessMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[AUTH\]\s*Successfully authenticated\s*(.*?)\s*package!\s*Remaining mod tokens:\s*(\d+).*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (authPkgSuccessMatch.Success)
            {
                return $"[AUTH] Xác thực thành công gói {authPkgSuccessMatch.Groups[1].Value}! Số lượt mod còn lại: {authPkgSuccessMatch.Groups[2].Value} lượt";
            }

            // "[VIP] X Package: Unlocked UNLIMITED mod tokens!" becomes "[VIP] Gói X: Mở khóa VÔ
            // HẠN (Unlimited) lượt mod!", the exact shape vipPkgMatch accepts.
            var vipPkgMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[VIP\]\s*(.*?)\s*Package:\s*Unlocked UNLIMITED mod tokens!$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (vipPkgMatch.Success)
            {
                return "[VIP] Gói " + vipPkgMatch.Groups[1].Value + ": Mở khóa VÔ HẠN (Unlimited) lượt mod!";
            }

            // Inverts autoLicenseMatch, keeping the license name, package and token count in the
            // same order.
            var autoLicenseMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[AUTH\]\s*Automatically loaded valid license:\s*(.*?)\s*\(Package:\s*(.*?),\s*Tokens:\s*(\d+)\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (autoLicenseMatch.Success)
            {
                return $"[AUTH] Đã tự động nạp phiên bản quyền hợp lệ: {autoLicenseMatch.Groups[1].Value} (Gói: {autoLicenseMatch.Groups[2].Value}, Lượt mod: {autoLicenseMatch.Groups[3].Value})";
            }

            // This pattern matches the working-folder line and inverts workingWithGameMatch in
            // HandlePatternTranslation.
            var selectedGameMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[✓\]\s*Working with game folder:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (selectedGameMatch.Success)
            {
                return "[✓] Đang làm việc với bản game: " + selectedGameMatch.Groups[1].Value;
            }

            // Inverts selectedGameMatch. The edition words inside the captured text are swapped
            // back with ordinal, case-sensitive Replace.
            var selectToWorkMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[✓\]\s*Selected to work with version:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (selectToWorkMatch.Success)
            {
                string versionStr = selectToWorkMatch.Groups[1].Value.Replace("Legacy Edition", "Bản Legacy").Replace("Enhanced Edition", "Bản Enhanced");
                return "[✓] Đã chọn làm việc với phiên bản: " + versionStr;
            }

            // Inverts shvDetectMatch, carrying the version, supported range and repository text
            // into the Vietnamese labels.
            var shvDetectMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^\[ScriptHookV\]\s*Dev-c version:\s*(.*?)\s*\(Supported:\s*(.*?)\)\.\s*Current tool repository:\s*(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (shvDetectMatch.Success)
            {
                return $"[ScriptHookV] Phiên bản trên dev-c: {shvDetectMatch.Groups[1].Value} (Hỗ trợ: {shvDetectMatch.Groups[2].Value}). Kho Tool hiện tại: {shvDetectMatch.Groups[3].Value}";
            }

            // "12 Tokens" or "12 tokens" becomes "12 Lượt Mod" and returns immediately. If "12
            // Lượt Mod" arrives instead, it goes on to HandlePatternTranslation, where
            // tokenModMatch appends the L.T("Token.TokensSuffix") text.
            var tokenEngMatch = System.Text.RegularExpressions.Regex.Match(clean, @"^(\d+)\s+Tokens$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (tokenEngMatch.Success)
            {
                return tokenEngMatch.Groups[1].Value + " Lượt Mod";
            }

            // Under "vi-VN" only HandlePatternTranslation's culture-neutral checks can still
            // rewrite the text. Its count and build patterns return the text as it is, and its
            // English block is skipped.
            return HandlePatternTranslation(clean);
        }

        /// <summary>
        /// A binding that pushes a value back through this converter gets NotSupportedException, so
        /// the converter suits one-way display bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
