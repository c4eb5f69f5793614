/*
 * Typed list of MailAddress built on CollectionBase. Add, AddRange and the setter write to
 * InnerList directly, which bypasses CollectionBase's On-hooks, and the getter casts each element
 * on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VALRELIO.Runtime.Messaging {
    [Serializable]
    public class MailAddressCollection : CollectionBase {
        public void Add(MailAddress address) {
            InnerList.Add(address);
        }
        public MailAddress this[int index] {
            get {
                return (MailAddress)InnerList[index];
            }
            set {
                InnerList[index] = value;
            }
        }
        public void AddRange(MailAddress[] addressList) {
            InnerList.AddRange(addressList);
        }
    }
}
