using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GTA5ModInstaller.Models
{
    /// <summary>
    /// Bindable handling record. Every setter goes through SetField, so PropertyChanged fires only
    /// when a value really changes.
    /// </summary>
    public class HandlingItemModel : INotifyPropertyChanged
    {
        private string _handlingName = "CUSTOM_VEHICLE";
        private float _mass = 1500.0f;
        private float _initialDriveForce = 0.35f;
        private float _initialDriveMaxFlatVel = 180.0f;
        private int _initialDriveGears = 6;

        private float _brakeForce = 0.8f;
        private float _brakeBiasFront = 0.55f;

        private float _tractionCurveMax = 2.4f;
        private float _tractionCurveMin = 2.1f;
        private float _tractionBiasFront = 0.48f;

        private float _steeringLock = 38.0f;
        private float _suspensionForce = 2.5f;

        private float _collisionDamageMult = 0.7f;
        private float _deformationDamageMult = 0.7f;

        private float _driveBiasFront = 0.0f; // 0.0 = RWD, 1.0 = FWD, 0.5 = AWD

        private string _rawXmlBlock = string.Empty;

        // --- Core ---
        public string HandlingName
        {
            get => _handlingName;
            set => SetField(ref _handlingName, value);
        }

        public float Mass
        {
            get => _mass;
            set => SetField(ref _mass, value);
        }

        public float InitialDriveForce
        {
            get => _initialDriveForce;
            set => SetField(ref _initialDriveForce, value);
        }

        public float InitialDriveMaxFlatVel
        {
            get => _initialDriveMaxFlatVel;
            set => SetField(ref _initialDriveMaxFlatVel, value);
        }

        public float DriveBiasFront
        {
            get => _driveBiasFront;
            set
            {
                // DriveModeText has no setter and is computed from DriveBiasFront, so it must be
                // announced here. This happens only when the bias actually changes.
                if (SetField(ref _driveBiasFront, value))
                {
                    OnPropertyChanged(nameof(DriveModeText));
                }
            }
        }

        public string DriveModeText
        {
            get
            {
                // Both bounds are inclusive. For example, 0.15 or lower reads as rear drive, 0.85
                // or higher as front drive, and 0.5 falls between as all-wheel.
                if (DriveBiasFront <= 0.15f) return "Cầu sau (RWD - Drift)";
                if (DriveBiasFront >= 0.85f) return "Cầu trước (FWD)";
                return "4 Bánh (AWD - Bám đường)";
            }
        }

        public int InitialDriveGears
        {
            get => _initialDriveGears;
            set => SetField(ref _initialDriveGears, value);
        }

        // --- Tires & Braking ---
        public float BrakeForce
        {
            get => _brakeForce;
            set => SetField(ref _brakeForce, value);
        }

        public float BrakeBiasFront
        {
            get => _brakeBiasFront;
            set => SetField(ref _brakeBiasFront, value);
        }

        public float TractionCurveMax
        {
            get => _tractionCurveMax;
            set => SetField(ref _tractionCurveMax, value);
        }

        public float TractionCurveMin
        {
            get => _tractionCurveMin;
            set => SetField(ref _tractionCurveMin, value);
        }

        public float TractionBiasFront
        {
            get => _tractionBiasFront;
            set => SetField(ref _tractionBiasFront, value);
        }

        // --- Suspension & Handling ---
        public float SteeringLock
        {
            get => _steeringLock;
            set => SetField(ref _steeringLock, value);
        }

        public float SuspensionForce
        {
            get => _suspensionForce;
            set => SetField(ref _suspensionForce, value);
        }

        public float CollisionDamageMult
        {
            get => _collisionDamageMult;
            set => SetField(ref _collisionDamageMult, value);
        }

        public float DeformationDamageMult
        {
            get => _deformationDamageMult;
            set => SetField(ref _deformationDamageMult, value);
        }

        // Lưu trữ toàn bộ thẻ XML thô của chiếc xe này để đảm bảo an toàn khi build lại XML
        public string RawXmlBlock
        {
            get => _rawXmlBlock;
            set => SetField(ref _rawXmlBlock, value);
        }

        // --- INotifyPropertyChanged ---
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. Callers outside the property,
        /// such as the DriveBiasFront setter, pass the name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the value changed. Callers use that result to chain notifications
        /// for dependent properties.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Uses the default comparer, so floats must match exactly and strings are compared by
            // value. An equal value raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // The field is assigned before the event, so handlers already read the new value.
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// Đại diện cho container lớn chứa tất cả bản ghi handling
    /// </summary>
    public class HandlingContainerResult
    {
        // Đường dẫn gốc file nguồn (.rpf, .meta, .xml, hoặc vùng nhớ tạm)
        public string SourceFilePath { get; set; } = string.Empty;
        
        // Định dạng nguồn tìm thấy (meta, xml, rpf_archive)
        public string ContainerType { get; set; } = "meta";

        // Đối với ContainerType là "rpf_archive", đây là đường dẫn file gốc trong kho RPF
        public string? InnerRpfPath { get; set; }

        // Đường dẫn nội bộ của handling.meta hoặc handling.xml tương ứng bên trong RPF hoặc đĩa
        public string InternalHandlingPathInRpf { get; set; } = "common/data/handling.meta";

        // Nguyên bản XML thô của handling.meta chứa toàn bộ các xe
        public string RawXmlContent { get; set; } = string.Empty;

        // Danh sách tất cả xe tìm thấy bên trong gói
        public List<HandlingItemModel> Vehicles { get; set; } = new List<HandlingItemModel>();
    }
}
