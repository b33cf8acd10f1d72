/*
 * Holds a recipient's email address and display name. Equality and hashing use only the
 * lower-cased address, so entries that differ only in letter case or display name match in
 * Contains and in hashed collections.
 */
using System;

namespace ActOutlookAddIn {
    public class RecipientInfo {
        #region ctors...
        public RecipientInfo() { }
        public RecipientInfo(string emailAddress, string name) {
            // The address must not be null here, because ToLower is called on it directly.
            EmailAddress = emailAddress.ToLower();
            DisplayName = name;
        }
        #endregion
        #region Properties...
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        #endregion
        #region Compare Operators For Contains, etc...
        public override bool Equals(object obj) {
            var rhs = obj as RecipientInfo;
            return this.EmailAddress.ToLower() == rhs?.EmailAddress.ToLower();
        }
        public  bool Equals(RecipientInfo rhs) {
            return this.EmailAddress.ToLower() == rhs?.EmailAddress.ToLower();
        }

        public override int GetHashCode() {
            return EmailAddress?.ToLower().GetHashCode() ?? 0;
        }
        #endregion

    }
}
