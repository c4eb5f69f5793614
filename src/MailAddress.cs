/*
 * Pairs an address with an optional display name and serializes both fields by hand under fixed
 * keys.
 */
using System;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Messaging {
    [Serializable]
    public class MailAddress : ISerializable {
        private string _address;
        private string _displayName;

        public MailAddress(string address)
            : this(address, null) {
        }
        public MailAddress(string address, string displayName) {
            _address = address;
            _displayName = displayName;
        }

        public string Address {
            get {
                return _address;
            }
            set {
                _address = value;
            }
        }
        public string DisplayName {
            get {
                // This falls back to the address when no name is set. The field itself stays null,
                // so GetObjectData writes null and a round trip keeps the name unset.
                return _displayName ?? _address;
            }
            set {
                _displayName = value;
            }
        }

        private MailAddress(SerializationInfo info, StreamingContext context) {
            _address = info.GetString("Address");
            _displayName = info.GetString("DisplayName");
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Address", _address);
            info.AddValue("DisplayName", _displayName);
        }
    }
}
