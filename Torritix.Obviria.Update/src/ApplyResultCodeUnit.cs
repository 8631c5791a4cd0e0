/*
 * Wraps one ApplyResultCode value and sorts it into installed, reboot-required and failed
 * categories through three properties. Equality, hashing and both explicit conversions all work on
 * that single wrapped value.
 */
namespace Torritix.Obviria.Update
{
    using System;

    /// <summary>
    /// This structure encapsulates the ApplyResultCode enumeration such
    /// that is supports opaque enumeration, i.e. the ability to handle
    /// enumeration values added on the server but not present in the client model.
    /// </summary>
    public struct ApplyResultCodeUnit
    {
        /// <summary>
        /// Stored exactly as given. A code that none of the three properties lists makes all three
        /// return false.
        /// </summary>
        private readonly ApplyResultCode _Value;

        public ApplyResultCodeUnit(ApplyResultCode value)
        {
            _Value = value;
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The nullable cast yields null for anything that is not a boxed ApplyResultCodeUnit,
            // including a bare ApplyResultCode. Comparing against the raw enum value therefore
            // returns false.
            ApplyResultCodeUnit? value = obj as ApplyResultCodeUnit?;

            return value.HasValue
                && _Value == value.Value._Value;
        }

        /// <summary>
        /// RequiresReboot and RebootingSystem count as installed as well as reboot-required, so a
        /// single result can report both.
        /// </summary>
        public bool IsPackageInstalled
        {
            get
            {
                return _Value == ApplyResultCode.InstallSucceeded
                    || _Value == ApplyResultCode.RequiresReboot
                    || _Value == ApplyResultCode.RebootingSystem;
            }
        }

        public bool IsRebootRequired
        {
            get
            {
                return _Value == ApplyResultCode.RequiresReboot
                    || _Value == ApplyResultCode.RebootingSystem;
            }
        }

        /// <summary>
        /// NotApplicable and MissingDependency are treated as failures, alongside the error,
        /// missing-file and checksum or signature codes.
        /// </summary>
        public bool IsFailed
        {
            get
            {
                return _Value == ApplyResultCode.ExitedWithErrors
                    || _Value == ApplyResultCode.Failed
                    || _Value == ApplyResultCode.FileNotFound
                    || _Value == ApplyResultCode.InvalidChecksum
                    || _Value == ApplyResultCode.InvalidDigitalSignature
                    || _Value == ApplyResultCode.MissingDependency
                    || _Value == ApplyResultCode.NotApplicable;
            }
        }

        /// <summary>
        /// Conversions are explicit in both directions, so callers must cast when moving between
        /// the wrapper and the raw enum.
        /// </summary>
        public static explicit operator ApplyResultCode(ApplyResultCodeUnit resultCodeUnit)
        {
            return resultCodeUnit._Value;
        }

        public static explicit operator ApplyResultCodeUnit(ApplyResultCode resultCode)
        {
            return new ApplyResultCodeUnit(resultCode);
        }

        /// <summary>
        /// Boxes right and calls Equals, which compares the two wrapped codes by value.
        /// </summary>
        public static bool operator ==(ApplyResultCodeUnit left, ApplyResultCodeUnit right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ApplyResultCodeUnit left, ApplyResultCodeUnit right)
        {
            return !left.Equals(right);
        }
    }
}
